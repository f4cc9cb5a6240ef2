/*
 * The AM/PM half of a schedule, paired with a DayHour.
 */
namespace DSMon
{
    public enum DayRange
    {
        [System.ComponentModel.Description("AM")]
        AM,

        [System.ComponentModel.Description("PM")]
        PM
    }
}
