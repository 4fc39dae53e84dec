using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using Castle.MicroKernel.Registration;
using Newtonsoft.Json.Linq;
using Silhouette.Common;
using Silhouette.Common.Threading;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Audit;
using Silhouette.License;
using Silhouette.Licensing;
using Silhouette.Licensing.DataTypes;
using Silhouette.Shared.UDI;
using Xunit;

namespace Silhouette.Api.Tests
{
    /// <summary>
    /// A licence file sent to the API is checked by the licence itself before anything is
    /// installed. What the program's host gives the licence service is stood in for here: the
    /// licence provider (which loads a file as the program does, as a Connect licence), its
    /// configuration and the device serial number; the usage metrics, which this job does not
    /// read, are empty.
    /// </summary>
    [Collection(ApiCollection.Name)]
    public class LicenseTests
    {
        private readonly ApiServer api;

        public LicenseTests(ApiServer api)
        {
            this.api = api;
            // xUnit builds a new instance for each test, while the collection shares one server.
            RegisterProgramLicensing(api);
        }

        /// <summary>The licence service's host, as the program gives it; registered once per server.</summary>
        internal static void RegisterProgramLicensing(ApiServer api)
        {
            // Guarded because registering again would add a second component for the same services
            // on the shared container.
            if (!api.Container.Kernel.HasComponent(typeof(ILicenseProviderServiceHost)))
            {
                api.Container.Register(
                    Component.For<ILicenseProviderServiceHost>().Instance(new TestLicenseHost()),
                    Component.For<ILicenseServiceConfiguration>().Instance(new TestLicenseServiceConfiguration()),
                    Component.For<IUDISerialNumberRepository>().Instance(new TestSerialNumbers()),
                    Component.For<IUsageMetricService>().Instance(new NoUsageMetrics()));
            }
        }

        [Fact]
        public async Task An_unsigned_licence_is_refused_and_not_installed()
        {
            // Built from this machine's identifiers and with an expiry a year ahead, leaving the
            // signature as the part meant to fail.
            var licence = new XElement("license",
                new XElement("product", SilhouetteConnectLicense.SilhouetteConnectProductName),
                new XElement("customer", "Test Clinic"),
                new XElement("clientCode", "CLIENT-1"),
                new XElement("created", "2024-01-01T00:00:00Z"),
                new XElement("expires", DateTime.UtcNow.AddYears(1).ToString("yyyy-MM-ddTHH:mm:ssZ")),
                new XElement("features"),
                new XElement("serverId",
                    new XElement("macAddress", LicenseHelper.GetMacAddress()),
                    new XElement("processorId", LicenseHelper.GetProcessorId()),
                    new XElement("hardDriveSerialNo", LicenseHelper.GetHardDriveSerialNumber())),
                new XElement("signature", Convert.ToBase64String(Enumerable.Range(0, 128).Select(i => (byte)i).ToArray())));

            var response = await api.Http.PostAsync("v4.0/license/manual-update", new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(licence.ToString())));

            var body = await response.Content.ReadAsStringAsync();
            // A refused licence still answers 200. The outcome is in the body's Status.
            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            // Compared as integers because the body holds the numeric enum value.
            Assert.Equal((int)LicenseUpdateStatus.LicenseFileTamperedWith, (int)JObject.Parse(body)["Status"]);
            // The refused file was never passed to UpdateLicense.
            Assert.Empty(TestLicenseHost.Installed);
        }

        private sealed class TestLicenseHost : ILicenseProviderServiceHost
        {
            /// <summary>
            /// Static so the list is the same whichever host instance was registered first.
            /// </summary>
            public static List<string> Installed { get; } = new List<string>();

            public IAsyncProcessProgressMonitor ProgressMonitor => null;

            /// <summary>
            /// Stands in for the licence currently installed.
            /// </summary>
            public SilhouetteLicense GetCurrentLicense() => new SilhouetteConnectLicense(true);

            public SilhouetteLicense LoadLicense(string path) => new SilhouetteConnectLicense(path);

            public void UpdateLicense(string newLicenseFilename) => Installed.Add(newLicenseFilename);
        }

        private sealed class TestLicenseServiceConfiguration : ILicenseServiceConfiguration
        {
            public string ServiceUrl => "http://127.0.0.1:1/";
            public string DeviceLabel => "Test device";
            public ProductType ProductType => default(ProductType);
        }

        private sealed class TestSerialNumbers : IUDISerialNumberRepository
        {
            public string GetSerialNumber() => "SN-1";
            public string CreateSerialNumberIfNotSet() => "SN-1";
        }

        private sealed class NoUsageMetrics : IUsageMetricService
        {
            /// <summary>
            /// The licence update does not read usage metrics, so none are given.
            /// </summary>
            public IReadOnlyList<UsageMetric> Get() => new UsageMetric[0];
        }
    }
}
