using System.IO;
using Galtetec.Compression.SdrZip;

namespace Silhouette.Common.FileOpsUtils
{
    /// <summary>
    /// Small helpers for reading binary file headers.
    /// </summary>
    internal static class SharedUtilities
    {
        /// <summary>
        /// Reads a little-endian 32-bit integer; a stream that ends first throws BadReadException.
        /// </summary>
        internal static int ReadInt(Stream s)
        {
            var block = new byte[4];
            int n = 0;
            while (n < 4)
            {
                int read = s.Read(block, n, 4 - n);
                if (read <= 0)
                    throw new BadReadException($"Could not read block - no data!  (position 0x{s.Position:X8})");
                n += read;
            }
            return (block[3] << 24) | (block[2] << 16) | (block[1] << 8) | block[0];
        }
    }
}
