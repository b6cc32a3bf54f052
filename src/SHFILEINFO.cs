/*
 * Managed layout of the Win32 SHFILEINFO structure, with display and type names as inline strings
 * of 260 and 80 characters.
 */
using System;
using System.Runtime.InteropServices;

namespace itask {
    public struct SHFILEINFO {
        public IntPtr hIcon;

        public IntPtr iIcon;

        public uint dwAttributes;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    };

}
