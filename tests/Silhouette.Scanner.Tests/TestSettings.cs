using System.Collections.Generic;
using Galtetec.Scanner;

namespace Silhouette.Scanner.Tests
{
    internal sealed class TestSettings : IScannerSettings
    {
        public uint BasePixelClock5MP { get; set; } = 30;
        public uint DefaultPixelClock3MP { get; set; } = 30;
        /// <summary>
        /// The Star1 cable is off unless a test turns it on. The other flags also default to false.
        /// </summary>
        public bool EnableStar1Cable { get; set; }
        /// <summary>
        /// 3 is the only Star1 cable version accepted by default.
        /// </summary>
        public IReadOnlyList<uint> SupportedStar1CableVersions { get; set; } = new uint[] { 3 };
        public uint BaudRate { get; set; } = 115200;
        public int PowerFrequency { get; set; } = 50;
        public bool CorrectHotPixels { get; set; }
        public bool DummyScannerEnabled { get; set; }
        public bool CalibratingScanner { get; set; }
        public bool EnableLivePreview { get; set; }
    }
}
