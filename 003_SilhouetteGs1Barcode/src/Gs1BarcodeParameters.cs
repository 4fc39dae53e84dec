using System;

namespace Silhouette.Gs1Barcode
{
    /// <summary>
    /// Parameters for generating a GS1 barcode for an authenticated device.
    /// </summary>
    public class Gs1BarcodeParameters
    {
        /// <summary>
        /// The Global Trade Identification Number for the device.
        /// </summary>
        /// <remarks>
        /// Each device type has a different GTIN.
        /// </remarks>
        public SilhouetteGTIN GTIN { get; set; }

        /// <summary>
        /// The serial number of a specific device.
        /// </summary>
        /// <remarks>
        /// The serial number is stored in ASCII format and can only contain characters from the following character set:
        /// 
        /// ! - " %- / 0-9 : - ? A-Z _ a-z
        ///
        /// This character set is a subset of those in the
        /// <a href="https://www.gs1.org/docs/barcodes/GS1_General_Specifications.pdf">GS1 General Specifications</a>
        /// and the tilde (~) has been excluded intentionally to avoid possible confusion in barcode decoding.
        /// </remarks>
        public string SerialNumber { get; set; }

        /// <summary>
        /// The firmware version of an authenticated device.
        /// </summary>
        /// <remarks>
        /// This is a SemVer 2.0.0 version expressed as X.Y.Z. Firmware versions must always contain at least a major 
        /// and minor version number and may contain an optional patch number. I.e 1.0 or 1.0.10.
        /// </remarks>
        public Version Version { get; set; }

        /// <summary>
        /// The scale used to output the generated barcode.
        /// </summary>
        /// <remarks>
        /// The default is 4x. Values must be between 1 and 100.
        /// </remarks>
        public int PixelMultiplier { get; set; } = 4;
    }
}
