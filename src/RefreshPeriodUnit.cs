/*
 * Units for the refresh interval, from Seconds to Hours, each mapped to milliseconds by
 * EnumHelper.
 */
namespace DSMon
{
    public enum RefreshPeriodUnit
    {
        [System.ComponentModel.Description("Seconds")]
        Seconds,

        [System.ComponentModel.Description("Minutes")]
        Minutes,

        [System.ComponentModel.Description("Hours")]
        Hours
    }
}
