/*
 * Twelve hour values whose descriptions run from 00 to 11. DSMonSettings stores each schedule as a
 * DayHour together with a DayRange.
 */
namespace DSMon
{
    public enum DayHour
    {
        /// <summary>
        /// Members have the implicit values 0 to 11 and are saved as DWORDs, so reordering them
        /// changes saved schedules.
        /// </summary>
        [System.ComponentModel.Description("00")]
        H00,

        [System.ComponentModel.Description("01")]
        H01,

        [System.ComponentModel.Description("02")]
        H02,

        [System.ComponentModel.Description("03")]
        H03,

        [System.ComponentModel.Description("04")]
        H04,

        [System.ComponentModel.Description("05")]
        H05,

        [System.ComponentModel.Description("06")]
        H06,

        [System.ComponentModel.Description("07")]
        H07,

        [System.ComponentModel.Description("08")]
        H08,

        [System.ComponentModel.Description("09")]
        H09,

        [System.ComponentModel.Description("10")]
        H10,

        [System.ComponentModel.Description("11")]
        H11
    }
}
