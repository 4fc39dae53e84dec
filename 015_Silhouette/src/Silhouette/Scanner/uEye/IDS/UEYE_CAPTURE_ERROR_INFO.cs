using System.Runtime.InteropServices;

namespace Silhouette.Scanner.uEye.IDS
{
    /// <summary>
    /// Capture error counters from is_GetCaptureErrorInfo: the total and one count per error code.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct UEYE_CAPTURE_ERROR_INFO
    {
        public uint dwCapErrCnt_Total;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
        public byte[] reserved;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public uint[] adwCapErrCnt_Detail;
    }
}
