using System;
using System.Drawing;
using System.IO;
using Silhouette.Gs1Barcode;
using Xunit;
using ZXing;
using ZXing.Common;

namespace Silhouette.Gs1Barcode.Tests
{
    public class Gs1BarcodeGeneratorTests
    {
        /// <summary>
        /// The GTIN (01) is fixed-length, so no FNC1 follows it; the serial (21) is
        /// variable-length, so an FNC1 ends it before (8012). A leading FNC1 marks the symbol as
        /// GS1.
        /// </summary>
        [Fact]
        public void GenerateBarcode_returns_a_gs1_datamatrix_image_of_the_element_string_with_its_hri_and_fnc1_string()
        {
            var parameters = new Gs1BarcodeParameters
            {
                GTIN = SilhouetteGTIN.SilhouetteConnectV4,
                SerialNumber = "ABC123",
                Version = new Version(1, 0, 10),
            };

            Gs1BarcodeResult result = new Gs1BarcodeGenerator().GenerateBarcode(parameters);

            Assert.Equal("(01)09420071400034(21)ABC123(8012)1.0.10", result.ApplicationIdentifier);
            // EncodedString spells each FNC1 out as the literal text "FNC1". The decoded symbol
            // below shows the same markers as GS characters.
            Assert.Equal("FNC1010942007140003421ABC123FNC180121.0.10", result.EncodedString);
            Assert.Equal(new[] { "(01) 09420071400034", "(21) ABC123", "(8012) 1.0.10" }, result.HRI);

            using (var bitmap = new Bitmap(new MemoryStream(result.Image)))
            {
                var reader = new BarcodeReader
                {
                    Options = new DecodingOptions { PossibleFormats = new[] { BarcodeFormat.DATA_MATRIX }, PureBarcode = true },
                };
                Result decoded = reader.Decode(bitmap);
                Assert.NotNull(decoded);
                // ]d2: FNC1 in first position, i.e. a GS1 DataMatrix; later FNC1s read as GS.
                Assert.Equal("]d2", decoded.ResultMetadata[ResultMetadataType.SYMBOLOGY_IDENTIFIER]);
                // Only the leading GS is trimmed, because readers differ on whether they report
                // the first-position FNC1. The GS between the serial and (8012) must stay.
                Assert.Equal("010942007140003421ABC123\u001d80121.0.10", decoded.Text.TrimStart('\u001d'));
            }
        }

        /// <summary>
        /// Both the multiplier and the serial are invalid here. The error type shows which check
        /// ran first.
        /// </summary>
        [Fact]
        public void GenerateBarcode_checks_the_pixel_multiplier_before_the_serial()
        {
            var parameters = new Gs1BarcodeParameters
            {
                GTIN = SilhouetteGTIN.SilhouetteConnectV4,
                SerialNumber = "bad serial",
                Version = new Version(1, 0),
                PixelMultiplier = 101,
            };
            var generator = new Gs1BarcodeGenerator();

            // Both 101 and 0 are out of range. 1 is accepted, so the serial fails next.
            Assert.Throws<ArgumentOutOfRangeException>(() => generator.GenerateBarcode(parameters));
            parameters.PixelMultiplier = 0;
            Assert.Throws<ArgumentOutOfRangeException>(() => generator.GenerateBarcode(parameters));
            parameters.PixelMultiplier = 1;
            // Assert.Throws matches the exact type. This passing means the serial check throws a
            // plain ArgumentException, not the out-of-range subclass.
            Assert.Throws<ArgumentException>(() => generator.GenerateBarcode(parameters));
        }
    }
}
