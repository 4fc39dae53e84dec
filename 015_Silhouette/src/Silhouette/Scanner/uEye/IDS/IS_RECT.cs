using System.Runtime.InteropServices;

namespace Silhouette.Scanner.uEye.IDS
{
    /// <summary>
    /// An area of interest on the sensor, in pixels, as passed to is_AOI.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct IS_RECT
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;
    }
}
