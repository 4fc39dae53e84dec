using System.Runtime.InteropServices;

namespace Galtetec.Scanner
{
    /// <summary>
    /// The header that precedes the calibration record in the camera's memory: its version, its
    /// own length, the record's length, and SHA-1 hashes of the record and of the header before
    /// its own hash.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct CameraCalibrationHeaderStruct
    {
        public short Version;
        public short HeaderLength;
        public int DataLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] DataChecksum;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] HeaderChecksum;
    }
}
