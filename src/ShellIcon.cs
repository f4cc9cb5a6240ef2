/*
 * Interop declarations for the Win32 SHGetFileInfo call: the SHFILEINFO layout and the SHGFI flags
 * that choose which fields get filled.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace DSMon
{
    /*
     Shell icons and drive details
     */

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    struct SHFILEINFO
    {
        /// <summary>
        /// Sequential layout means the field order must match the native struct exactly.
        /// </summary>
        public IntPtr hIcon;
        /// <summary>
        /// Native iIcon is an int, 4 bytes in 32-bit and 64-bit processes alike.
        /// </summary>
        public int iIcon;
        public uint dwAttributes;
        /// <summary>
        /// ByValTStr embeds fixed 260- and 80-character buffers inline; CharSet.Auto sets whether
        /// those characters are wide or narrow.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    };

    [Flags]
    enum SHFILEINFOFlags : uint
    {
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        zero = 0,
        SHGFI_ADDOVERLAYS = 0x20,
        SHGFI_ATTR_SPECIFIED = 0x20000,
        SHGFI_ATTRIBUTES = 0x800,
        SHGFI_DISPLAYNAME = 0x200,
        SHGFI_EXETYPE = 0x2000,
        SHGFI_ICON = 0x100,
        SHGFI_ICONLOCATION = 0x1000,
        /// <summary>
        /// This flag is zero, so it cannot be tested as a set bit; it applies whenever
        /// SHGFI_SMALLICON is absent.
        /// </summary>
        SHGFI_LARGEICON = 0x0,
        SHGFI_LINKOVERLAY = 0x8000,
        SHGFI_OPENICON = 0x2,
        SHGFI_OVERLAYINDEX = 0x40,
        SHGFI_PIDL = 0x8,
        SHGFI_SELECTED = 0x10000,
        SHGFI_SHELLICONSIZE = 0x4,
        SHGFI_SMALLICON = 0x1,
        SHGFI_SYSICONINDEX = 0x4000,
        SHGFI_TYPENAME = 0x400,
        SHGFI_USEFILEATTRIBUTES = 0x10
    }

}
