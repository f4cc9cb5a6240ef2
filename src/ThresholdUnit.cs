/*
 * Unit for DSMonSettings.Threshold: percent, MB or GB.
 */
namespace DSMon
{
    public enum ThresholdUnit
    {
        [System.ComponentModel.Description("%")]
        Percentage,

        [System.ComponentModel.Description("MB")]
        MB,

        [System.ComponentModel.Description("GB")]
        GB
    }
}
