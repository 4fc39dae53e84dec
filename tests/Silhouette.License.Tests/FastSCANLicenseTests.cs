using System;
using System.Collections.Generic;
using Xunit;

namespace Silhouette.License.Tests
{
    public class FastSCANLicenseTests
    {
        [Fact]
        public void Typed_feature_getters_read_the_value_after_the_colon_and_null_when_absent()
        {
            // Each value holds the whole "name:value" text. The getters return only the part after
            // the colon.
            var license = new FastSCANLicense
            {
                Features = new Dictionary<string, string>
                {
                    { "LDAPSync", "LDAPSync:5" },
                    { "Protocols", "Protocols:2030/01/31" },
                    { "Company", "Company:Clinic" },
                    { "Off", "Off:0" }
                }
            };

            Assert.Equal(5, license.GetIntegerFeature("LDAPSync"));
            Assert.Equal(new DateTime(2030, 1, 31), license.GetDateTimeFeature("Protocols"));
            Assert.Equal("Clinic", license.GetTextFeature("Company"));
            // The value "0" still counts as true: a feature that is present reads as true, and
            // only an absent one reads as false.
            Assert.True(license.GetBooleanFeature("Off"));
            Assert.Null(license.GetIntegerFeature("Absent"));
            Assert.False(license.GetBooleanFeature("Absent"));
        }
    }
}
