using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace Silhouette.License.Tests
{
    public class SilhouetteLicenseTests
    {
        [Fact]
        public void Expired_other_device_and_altered_licences_are_each_refused_with_their_state_and_message()
        {
            using (var files = new LicenseFiles())
            {
                // Every file carries the unverifiable signature. The expired and other-device
                // files still report their own state, so expiry and device are checked before the
                // signature.
                var expired = new SilhouetteConnectLicense(files.Write("expired.lic", expires: DateTime.UtcNow.AddDays(-1)));
                var otherDevice = new SilhouetteConnectLicense(files.Write("other.lic", device: new[] { "001122334455", "OTHER-CPU", "OTHER-DISK" }));
                // The expiry is a year ahead and the file is for this device, so the signature is
                // the only check left to fail.
                var altered = new SilhouetteConnectLicense(files.Write("altered.lic", expires: DateTime.UtcNow.AddYears(1), customer: "Altered Clinic"));

                Assert.Equal(LicenseState.Expired, expired.Validity);
                Assert.Equal("The license has expired.", expired.LicenseStateDescription);
                Assert.Equal(LicenseState.NotForThisDevice, otherDevice.Validity);
                Assert.Equal("The license is not intended for this device.", otherDevice.LicenseStateDescription);
                Assert.Equal(LicenseState.TamperedWith, altered.Validity);
                Assert.Equal("The license has been tampered with.", altered.LicenseStateDescription);
            }
        }

        [Fact]
        public void Features_and_their_descriptions_are_read_but_a_refused_licence_grants_none()
        {
            using (var files = new LicenseFiles())
            {
                // The names cover a plain flag, an integer limit, a date, a name whose description
                // is empty, and a name that is not known.
                var license = new SilhouetteConnectLicense(files.Write("features.lic",
                    features: new[] { FeatureConstants.Integration, "LDAPSync:5", "Protocols:2000/01/01", "InternalSupportTools", "Made Up" }));

                // GetDescription formats dates with the delegate it is given, here "yyyy-MM-dd".
                var descriptions = license.GetRawFeatures().Select(f => FeatureConstants.GetDescription(f, d => d.ToString("yyyy-MM-dd"))).ToArray();

                Assert.Equal(new[] { "Silhouette Integration Interface", "LDAP Integration (limit: 5)", "Protocols (expired 2000-01-01)", "", "Unknown Feature" }, descriptions);
                Assert.Equal("Test Clinic", license.Customer);
                Assert.Equal("CLIENT-1", license.ClientCode);
                Assert.Equal(new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc), license.Created);
                // The refused signature makes the typed and raw getters return nothing.
                // GetRawFeatures, Customer, ClientCode and Created are still read from the file.
                Assert.False(license.GetBooleanFeature(FeatureConstants.Integration));
                Assert.Null(license.GetRawFeature("LDAPSync"));
            }
        }

        [Fact]
        public void A_missing_licence_file_gives_a_trial_with_no_days_left()
        {
            // The file name is a fresh GUID under the temp folder, so no such file exists.
            var license = new SilhouetteConnectLicense(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lic"));

            Assert.True(license.IsTrial);
            Assert.Equal(LicenseState.Expired, license.Validity);
            // A trial made without a file has zero days: Expires equals Created, so its state is
            // Expired.
            Assert.Equal(license.Created, license.Expires);
            Assert.Equal(string.Empty, license.ClientCode);
        }

        [Fact]
        public void Device_check_passes_with_two_of_three_ids_and_the_product_must_match()
        {
            using (var files = new LicenseFiles())
            {
                var device = LicenseFiles.ThisDevice;
                // With one of the three ids changed, the device check still passes. With two
                // changed, it fails.
                var oneChanged = new SilhouetteConnectLicense(files.Write("one.lic", device: new[] { device[0], "OTHER-CPU", device[2] }));
                var twoChanged = new SilhouetteConnectLicense(files.Write("two.lic", device: new[] { device[0], "OTHER-CPU", "OTHER-DISK" }));
                var centralPath = files.Write("central.lic", product: SilhouetteCentralLicense.SilhouetteCentralProductName);

                // Passing the device check still leaves the unverifiable signature to refuse it.
                Assert.Equal(LicenseState.TamperedWith, oneChanged.Validity);
                Assert.Equal(LicenseState.NotForThisDevice, twoChanged.Validity);
                // A licence for another product is refused as NotForThisDevice, not with a state
                // of its own.
                Assert.Equal(LicenseState.NotForThisDevice, new SilhouetteConnectLicense(centralPath).Validity);
                Assert.Equal(LicenseState.TamperedWith, new SilhouetteCentralLicense(centralPath).Validity);
            }
        }

        [Fact]
        public void A_licence_file_without_its_server_id_is_rejected_naming_the_element()
        {
            using (var files = new LicenseFiles())
            {
                var path = files.Write("noserver.lic");
                var document = new XmlDocument();
                document.Load(path);
                // A file without serverId throws from the constructor instead of giving a refused
                // licence.
                document.DocumentElement.RemoveChild(document.DocumentElement.SelectSingleNode("serverId"));
                document.Save(path);

                var ex = Assert.Throws<XmlException>(() => new SilhouetteConnectLicense(path));
                Assert.Contains("serverId", ex.Message);
            }
        }
    }
}
