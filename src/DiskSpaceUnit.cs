/*
 * Units for showing disk space, with the label taken from Description.
 */
namespace DSMon
{
    public enum DiskSpaceUnit
    {
        [System.ComponentModel.Description("MB")]
        MB,

        [System.ComponentModel.Description("GB")]
        GB
    }
}
