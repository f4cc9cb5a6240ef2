/*
 * Units for the alert, report and HTML periods; EnumHelper converts each to milliseconds.
 */
namespace DSMon
{
    public enum PeriodUnit
    {
        [System.ComponentModel.Description("Minutes")]
        Minutes,

        [System.ComponentModel.Description("Hours")]
        Hours,

        [System.ComponentModel.Description("Days")]
        Days,

        [System.ComponentModel.Description("Weeks")]
        Weeks
    }
}
