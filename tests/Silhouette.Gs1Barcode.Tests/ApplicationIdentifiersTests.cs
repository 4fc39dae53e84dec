using System;
using Silhouette.Gs1Barcode;
using Xunit;

namespace Silhouette.Gs1Barcode.Tests
{
    public class ApplicationIdentifiersTests
    {
        /// <summary>
        /// A fixed version, so AI 8012 always renders as 1.0.10.
        /// </summary>
        private static Gs1BarcodeParameters Parameters(string serial, SilhouetteGTIN gtin = SilhouetteGTIN.SilhouetteConnectV4)
        {
            return new Gs1BarcodeParameters { GTIN = gtin, SerialNumber = serial, Version = new Version(1, 0, 10) };
        }

        [Fact]
        public void CreateAIString_builds_gtin_serial_and_version_elements()
        {
            // Each element is its AI in parentheses followed by the value. The serial keeps "-",
            // "_" and "?" as given.
            Assert.Equal("(01)09420071400034(21)ABC123(8012)1.0.10",
                ApplicationIdentifiers.CreateAIString(Parameters("ABC123")));
            Assert.Equal("(01)09420071400041(21)a-Z_9?(8012)1.0.10",
                ApplicationIdentifiers.CreateAIString(Parameters("a-Z_9?", SilhouetteGTIN.SilhouetteCentralV4)));
        }

        /// <summary>
        /// Space, "#" and "~" are outside the allowed set, and 21 characters is too long. Each is
        /// refused with the parameter name SerialNumber.
        /// </summary>
        [Theory]
        [InlineData("ABC 123")]
        [InlineData("ABC#123")]
        [InlineData("ABC~123")]
        [InlineData("123456789012345678901")]
        public void CreateAIString_refuses_a_serial_that_is_too_long_or_has_characters_outside_the_set(string serial)
        {
            var exception = Assert.Throws<ArgumentException>(() => ApplicationIdentifiers.CreateAIString(Parameters(serial)));
            Assert.Equal("SerialNumber", exception.ParamName);
        }

        [Fact]
        public void CreateAIString_refuses_missing_serial_missing_version_and_unknown_gtin()
        {
            // An empty serial counts as missing: ArgumentNullException, not the ArgumentException
            // used for bad characters.
            Assert.Throws<ArgumentNullException>(() => ApplicationIdentifiers.CreateAIString(Parameters("")));
            var noVersion = Parameters("ABC123");
            noVersion.Version = null;
            Assert.Equal("Version", Assert.Throws<ArgumentNullException>(() => ApplicationIdentifiers.CreateAIString(noVersion)).ParamName);
            // A value the GTIN enum does not name is out of range rather than passed through.
            Assert.Throws<ArgumentOutOfRangeException>(() => ApplicationIdentifiers.CreateAIString(Parameters("ABC123", (SilhouetteGTIN)99)));
        }
    }
}
