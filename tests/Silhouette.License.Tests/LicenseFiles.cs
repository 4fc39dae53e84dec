using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Silhouette.License.Tests
{
    /// <summary>
    /// Writes licence files in the layout SilhouetteLicense reads. No file is signed: the signature
    /// element, when written, holds bytes that no key produced.
    /// </summary>
    internal sealed class LicenseFiles : IDisposable
    {
        public LicenseFiles()
        {
            // Each instance gets its own folder, so tests running in parallel never share files.
            Folder = Path.Combine(Path.GetTempPath(), "licence-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
        }

        public string Folder { get; }

        /// <summary>
        /// The order is MAC address, processor id, drive serial. Write puts them into serverId in
        /// this order, and the DeviceId test compares against it.
        /// </summary>
        public static string[] ThisDevice => new[] { LicenseHelper.GetMacAddress(), LicenseHelper.GetProcessorId(), LicenseHelper.GetHardDriveSerialNumber() };

        public string Write(string name, string product = SilhouetteConnectLicense.SilhouetteConnectProductName, DateTime? expires = null,
            string[] device = null, string customer = "Test Clinic", params string[] features)
        {
            // With this machine's ids as the default, the device check passes unless a test passes
            // other ids.
            device = device ?? ThisDevice;
            var xml = new XElement("license",
                new XElement("product", product),
                new XElement("customer", customer),
                new XElement("clientCode", "CLIENT-1"),
                new XElement("created", "2024-01-01T00:00:00Z"),
                new XElement("expires", expires.HasValue ? expires.Value.ToString("yyyy-MM-ddTHH:mm:ssZ") : string.Empty),
                new XElement("features", features.Select(f => new XElement("feature", f))),
                new XElement("serverId",
                    new XElement("macAddress", device[0]),
                    new XElement("processorId", device[1]),
                    new XElement("hardDriveSerialNo", device[2])),
                new XElement("signature", Convert.ToBase64String(Enumerable.Range(0, 128).Select(i => (byte)i).ToArray())));

            var path = Path.Combine(Folder, name);
            xml.Save(path);
            return path;
        }

        public void Dispose()
        {
            // The delete is recursive, so it removes every file written into the folder as well.
            Directory.Delete(Folder, true);
        }
    }
}
