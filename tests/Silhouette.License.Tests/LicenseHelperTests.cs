using System;
using System.IO;
using Xunit;

namespace Silhouette.License.Tests
{
    public class LicenseHelperTests
    {
        [Fact]
        public void DeviceId_joins_this_machines_mac_processor_and_volume_ids()
        {
            // DeviceId joins the three ids with commas, so none of them may contain a comma.
            var parts = LicenseHelper.DeviceId.Split(',');

            Assert.Equal(3, parts.Length);
            Assert.All(parts, p => Assert.False(string.IsNullOrEmpty(p)));
            Assert.Equal(LicenseFiles.ThisDevice, parts);
        }

        [Fact]
        public void UpdateLicense_replaces_the_target_and_removes_the_backup()
        {
            using (var files = new LicenseFiles())
            {
                var target = Path.Combine(files.Folder, "current.lic");
                var newLicense = Path.Combine(files.Folder, "new.lic");
                File.WriteAllText(target, "old");
                File.WriteAllText(newLicense, "new");

                // The new file is moved rather than copied, and the .bak made during the swap is
                // deleted.
                LicenseHelper.UpdateLicense(target, newLicense);

                Assert.Equal("new", File.ReadAllText(target));
                Assert.False(File.Exists(newLicense));
                Assert.False(File.Exists(target + ".bak"));
            }
        }

        [Fact]
        public void UpdateLicense_puts_the_old_licence_back_from_the_bak_when_the_new_file_cannot_be_moved()
        {
            using (var files = new LicenseFiles())
            {
                var target = Path.Combine(files.Folder, "current.lic");
                File.WriteAllText(target, "old");

                // The move fails only after the old licence has been set aside. The helper
                // restores it from the .bak and still rethrows.
                Assert.Throws<FileNotFoundException>(() => LicenseHelper.UpdateLicense(target, Path.Combine(files.Folder, "missing.lic")));

                Assert.Equal("old", File.ReadAllText(target));
                Assert.False(File.Exists(target + ".bak"));
            }
        }
    }
}
