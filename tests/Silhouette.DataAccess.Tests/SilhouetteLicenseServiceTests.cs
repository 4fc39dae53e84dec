using System;
using System.Collections.Generic;
using Silhouette.Common;
using Silhouette.Common.Threading;
using Silhouette.DataAccess.Audit;
using Silhouette.License;
using Silhouette.Licensing;
using Silhouette.Licensing.DataTypes;
using Silhouette.Shared.UDI;
using Xunit;

namespace Silhouette.DataAccess.Tests
{
    public class SilhouetteLicenseServiceTests
    {
        private sealed class Configuration : ILicenseServiceConfiguration
        {
            /// <summary>
            /// A loopback address, so no request leaves the machine.
            /// </summary>
            public string ServiceUrl => "http://127.0.0.1:9/licence";
            public string DeviceLabel => "test";
            public ProductType ProductType => default(ProductType);
        }

        private sealed class Host : ILicenseProviderServiceHost
        {
            public Func<string, SilhouetteLicense> Load { get; set; }
            /// <summary>
            /// Counts installs, so the tests can check that none happened.
            /// </summary>
            public int Updates { get; private set; }
            public IAsyncProcessProgressMonitor ProgressMonitor => null;
            public SilhouetteLicense GetCurrentLicense() => new SilhouetteConnectLicense(true);
            public SilhouetteLicense LoadLicense(string path) => Load(path);
            public void UpdateLicense(string newLicenseFilename) => Updates++;
        }

        private sealed class Serials : IUDISerialNumberRepository
        {
            public string GetSerialNumber() => "SN-1";
            public string CreateSerialNumberIfNotSet() => "SN-1";
        }

        private sealed class Metrics : IUsageMetricService
        {
            public IReadOnlyList<UsageMetric> Get() => new List<UsageMetric>();
        }

        private static SilhouetteLicenseService Service(Host host) =>
            new SilhouetteLicenseService(new Configuration(), host, new Serials(), new Metrics());

        [Fact]
        public void ManualUpdateWithALicenceThatIsNotValidIsRefusedAndNothingIsInstalled()
        {
            SilhouetteLicense unsigned = null;
            // The licence the service loads is captured so its Validity can be read after the
            // call.
            var host = new Host { Load = path => unsigned = new SilhouetteConnectLicense(true) };

            LicenseUpdateResult result = Service(host).PerformManualLicenseUpdate(new byte[] { 1, 2, 3 });

            Assert.NotEqual(LicenseState.Valid, unsigned.Validity);
            // Each invalid state has its own status. A state missing here makes the lookup throw
            // KeyNotFoundException.
            var expected = new Dictionary<LicenseState, LicenseUpdateStatus>
            {
                [LicenseState.Expired] = LicenseUpdateStatus.OutsideLicensePeriod,
                [LicenseState.NotForThisDevice] = LicenseUpdateStatus.LicenseFileNotForThisDevice,
                [LicenseState.TamperedWith] = LicenseUpdateStatus.LicenseFileTamperedWith,
            };
            Assert.Equal(expected[unsigned.Validity], result.Status);
            // A refused licence must never reach UpdateLicense.
            Assert.Equal(0, host.Updates);
        }

        [Fact]
        public void ManualUpdateThatCannotBeLoadedIsAGenericError()
        {
            // An exception while loading must come back as GenericError rather than escape from
            // the service.
            var host = new Host { Load = path => throw new InvalidOperationException("unreadable") };

            LicenseUpdateResult result = Service(host).PerformManualLicenseUpdate(new byte[] { 1 });

            // Loading failed, so nothing may have been installed.
            Assert.Equal(LicenseUpdateStatus.GenericError, result.Status);
            Assert.Equal(0, host.Updates);
        }
    }
}
