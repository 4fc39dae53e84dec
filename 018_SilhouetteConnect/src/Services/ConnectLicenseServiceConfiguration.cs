namespace Silhouette.Connect.Services
{
    using System;
    using Silhouette.Common;
    using Silhouette.Connect.Configuration;
    using Silhouette.DataAccess;

    /// <summary>
    /// The licence service as this program reaches it: the address from the machine settings, this computer's
    /// name as the device label, and the SilhouetteConnect product.
    /// </summary>
    public class ConnectLicenseServiceConfiguration : ILicenseServiceConfiguration
    {
        public string ServiceUrl => MachineSettings.Instance.LicenseServiceUrl;

        public string DeviceLabel => Environment.MachineName;

        public ProductType ProductType => ProductType.SilhouetteConnect;
    }
}
