/*
 * Bit flags that group settings by category: AllSettings combines the first four, and All adds
 * Drives.
 */
using System;

namespace DSMon
{
    [Flags]
    public enum DSMonSettingTypes
    {
        None = 0,
        Notifications = 1,
        Options = 2,
        Email = 4,
        HTML = 8,
        Drives = 16,
        AllSettings = 15,
        All = 31
    }
}
