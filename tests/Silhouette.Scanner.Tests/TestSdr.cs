using System.IO;
using Silhouette.Processing.ScanDataRecord;

namespace Silhouette.Scanner.Tests
{
    internal static class TestSdr
    {
        /// <summary>
        /// An 8 by 8 texture keeps the record small.
        /// </summary>
        public static SDR Create() => new SDR_RawTexture { Texture = new Frame(8, 8) };

        public static byte[] Bytes(SDR sdr)
        {
            using (var stream = new MemoryStream())
            {
                // Bytes gives exactly what ToStream writes for the record.
                sdr.ToStream(stream);
                return stream.ToArray();
            }
        }
    }
}
