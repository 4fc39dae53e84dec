using System.Collections.Generic;

namespace Galtetec.Scanner
{
    /// <summary>
    /// Read-only settings for the scanner code; nothing can be set through this interface.
    /// </summary>
    public interface IScannerSettings
    {
        uint BasePixelClock5MP { get; }

        uint DefaultPixelClock3MP { get; }

        bool EnableStar1Cable { get; }

        IReadOnlyList<uint> SupportedStar1CableVersions { get; }

        uint BaudRate { get; }

        int PowerFrequency { get; }

        bool CorrectHotPixels { get; }

        bool DummyScannerEnabled { get; }

        bool CalibratingScanner { get; }

        bool EnableLivePreview { get; }
    }
}
