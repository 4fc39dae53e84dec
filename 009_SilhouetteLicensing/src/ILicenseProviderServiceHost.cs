using Silhouette.Common.Threading;
using Silhouette.License;

namespace Silhouette.Licensing
{
    /// <summary>
    /// Interface for the host for a license provider service. The host
    /// provides various callback interfaces to promote a separation of concerns.
    /// </summary>
    public interface ILicenseProviderServiceHost : IAsyncProcessHost
    {
        /// <summary>
        /// LicenseService reads this result's properties without a null check, so it must not
        /// return null.
        /// </summary>
        SilhouetteLicense GetCurrentLicense();

        /// <summary>
        /// Receives the temp file path from the download.
        /// </summary>
        SilhouetteLicense LoadLicense(string path);

        /// <summary>
        /// Called only after the new licence has passed the date and validity checks.
        /// </summary>
        void UpdateLicense(string newLicenseFilename);
    }
}
