using System;
using System.Text.RegularExpressions;

namespace Silhouette.Gs1Barcode
{
    /// <summary>
    /// Helper class for generating application identifiers for barcode elements
    /// </summary>
    public static class ApplicationIdentifiers
    {
        /// <summary>
        /// Creates the application identifier string for the barcode contents.
        /// </summary>
        /// <param name="parameters">Barcode generation parameters.</param>
        /// <returns>Formatted application identifier string</returns>
        public static string CreateAIString(Gs1BarcodeParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }
            // Null and empty are both rejected here, so the later length and pattern checks only
            // ever see at least one character.
            if (string.IsNullOrEmpty(parameters.SerialNumber))
            {
                throw new ArgumentNullException(nameof(parameters.SerialNumber), "Serial number is required.");
            }
            if (parameters.SerialNumber.Length > 20)
            {
                throw new ArgumentException("Serial number must not exceed 20 characters", nameof(parameters.SerialNumber));
            }
            // The pattern spells out the allowed characters as ranges; letters, digits and the
            // listed punctuation pass, while space, '#', '$', '@' and '~' do not.
            if (!Regex.IsMatch(parameters.SerialNumber, @"^([!-""%-/0-9:-?A-Z_a-z]{0,20})$"))
            {
                throw new ArgumentException("Serial number contains invalid characters", nameof(parameters.SerialNumber));
            }
            if (parameters.Version == null)
            {
                throw new ArgumentNullException(nameof(parameters.Version), "Version is required");
            }
            var gtinString = GetGTIN(parameters.GTIN);
            // The element string reads GTIN (01), then serial (21), then version (8012), e.g.
            // "(01)09420071400034(21)ABC123(8012)1.0.10"; Version.ToString keeps only the parts
            // that were set.
            return string.Format($"({"01"}){gtinString}({"21"}){parameters.SerialNumber}({"8012"}){parameters.Version}");
        }

        /// <summary>
        /// Gets the GTIN string corresponding to the enum.
        /// </summary>
        /// <param name="gtin">GTIN identifier.</param>
        /// <returns>String representation of the GTIN.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Throws when an invalid enum member is specified.</exception>
        private static string GetGTIN(SilhouetteGTIN gtin)
        {
            switch (gtin)
            {
                case SilhouetteGTIN.SilhouetteConnectV4:
                    return "09420071400034";
                case SilhouetteGTIN.SilhouetteCentralV4:
                    return "09420071400041";
                default:
                    // A GTIN value without a case here stops generation rather than producing a
                    // barcode with no trade item number.
                    throw new ArgumentOutOfRangeException(nameof(gtin), gtin, null);
            }
        }
    }
}
