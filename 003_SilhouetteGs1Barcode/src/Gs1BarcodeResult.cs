using System;
using System.Collections.Generic;

namespace Silhouette.Gs1Barcode
{
    /// <summary>
    /// Represents the output from a GS1 barcode generation operation.
    /// </summary>
    public sealed class Gs1BarcodeResult
    {
        /// <summary>
        /// Construct a GS1 barcode result.
        /// </summary>
        /// <param name="imageData">The barcode image.</param>
        /// <param name="encodedString">The encoded string as a raw string.</param>
        /// <param name="hri">Human-readable interpretation of the barcode element string.</param>
        /// <param name="applicationIdentifier">Bar code element string, including Application Identifiers.</param>
        public Gs1BarcodeResult(byte[] imageData, string encodedString, IReadOnlyList<string> hri, 
            string applicationIdentifier)
        {
            // All four values must be non-null; a failed or partial encode throws here instead of
            // handing back an incomplete result.
            Image = imageData ?? throw new ArgumentNullException(nameof(imageData));
            EncodedString = encodedString ?? throw new ArgumentNullException(nameof(encodedString));
            // HRI holds the human-readable lines, one per encoded element, built from the
            // encoder's own output.
            HRI = hri ?? throw new ArgumentNullException(nameof(hri));
            ApplicationIdentifier = applicationIdentifier ?? throw new ArgumentNullException(nameof(applicationIdentifier));
        }
            
        /// <summary>
        /// The bitmapped GS1 barcode representation as an array of bytes.
        /// </summary>
        public byte[] Image { get; }

        /// <summary>
        /// The encoded string (with FNC1 as the character substitute).
        /// </summary>
        public string EncodedString { get; }

        /// <summary>
        /// The HRI for the encoder string as a set of strings representing the encoded values.
        /// </summary>
        public IReadOnlyList<string> HRI { get; }
        
        /// <summary>
        /// The full AI element string of the barcode.
        /// </summary>
        public string ApplicationIdentifier { get; }
    }
}
