// Stand-in for the uEye camera SDK (not on any registry): the camera information record that
// the driver reads from a camera's EEPROM, as the scanner code fills and reads it.
using System.Runtime.InteropServices;

namespace uEye
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct CAMINFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
        public string SerNo;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string id;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 10)]
        public string Version;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
        public string Date;
        public byte Select;
        public byte Type;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Reserved;
    }
}
