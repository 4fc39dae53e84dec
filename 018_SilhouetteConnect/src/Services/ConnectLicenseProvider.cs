/*
 * Serves the current license from the directory manager's license file path, loads a license from
 * any given path, and replaces the license file through LicenseHelper. When the stored license has
 * no client code, the code is filled from the ClientCode setting in the License section of the
 * client-code init file.
 */
using System;
using System.IO;
using Silhouette.Common.Threading;
using Silhouette.Connect.Configuration;
using Silhouette.License;
using Silhouette.Licensing;

namespace Silhouette.Connect.Services
{
    /// <summary>
    /// Implementation of a license provider for Connect.
    /// </summary>
    public sealed class ConnectLicenseProvider : ILicenseProviderServiceHost
    {
        private readonly IConnectDirectoryManager directoryManager;

        public ConnectLicenseProvider(IAsyncProcessProgressMonitor progressMonitor, IConnectDirectoryManager directoryManager)
        {
            this.directoryManager = directoryManager ?? throw new ArgumentNullException(nameof(directoryManager));
            ProgressMonitor = progressMonitor ?? throw new ArgumentNullException(nameof(progressMonitor));
        }

        public IAsyncProcessProgressMonitor ProgressMonitor { get; }

        public SilhouetteLicense GetCurrentLicense()
        {
            var result = new SilhouetteConnectLicense(directoryManager.LicenseFilePath);
            // If the init file is missing or cannot be read, the client code ends up null.
            if (string.IsNullOrEmpty(result.ClientCode))
            {
                result.ClientCode = GetDefaultClientCode();
            }

            return result;
        }

        public SilhouetteLicense LoadLicense(string path)
        {
            return new SilhouetteConnectLicense(path);
        }

        public void UpdateLicense(string newLicenseFilename)
        {
            LicenseHelper.UpdateLicense(directoryManager.LicenseFilePath, newLicenseFilename);
        }

        /// <summary>
        /// Reads through System.IO.File rather than the file system abstraction; any exception
        /// while reading is swallowed and null is returned.
        /// </summary>
        private string GetDefaultClientCode()
        {
            string clientCode = null;
            try
            {
                var licenseInfoPath = directoryManager.ClientCodeInitFilePath;
                if (File.Exists(licenseInfoPath))
                {
                    var ini = new IniParser(licenseInfoPath);
                    clientCode = ini.GetSetting("License", "ClientCode");
                }
            }
            catch (Exception)
            {
                // Errors in reading a file are meaningless
            }

            return clientCode;
        }
    }
}
