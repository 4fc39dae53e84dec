using System.Runtime.InteropServices;

namespace Silhouette.Scanner.uEye.IDS
{
    /// <summary>
    /// The sensor description the driver fills in is_GetSensorInfo.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct SENSORINFO
    {
        /// <summary>
        /// Pack = 1 leaves no padding, so each field follows the previous byte for byte. The order
        /// and sizes must match the driver's struct.
        /// </summary>
        public short SensorID;
        /// <summary>
        /// Marshalled as a fixed 32-byte ANSI buffer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string strSensorName;
        public byte nColorMode;
        public int nMaxWidth;
        public int nMaxHeight;
        /// <summary>
        /// UnmanagedType.Bool marshals each flag as a 4-byte int.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool bMasterGain;
        [MarshalAs(UnmanagedType.Bool)]
        public bool bRGain;
        [MarshalAs(UnmanagedType.Bool)]
        public bool bGGain;
        [MarshalAs(UnmanagedType.Bool)]
        public bool bBGain;
        [MarshalAs(UnmanagedType.Bool)]
        public bool bGlobShutter;
        /// <summary>
        /// Must be exactly 16 bytes so the struct has the driver's size.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] Reserved;
    }
}
