using Silhouette.Licensing.DataTypes;

namespace Silhouette.Licensing
{
    public interface ILicenseProviderService
    {
        /// <summary>
        /// ErrorMessage on the implementation holds the server's text for error results.
        /// </summary>
        LicenseRequestResult FetchUpdatedLicense(ILicenseProviderServiceHost host, LicenseRequestData requestData);

        /// <summary>
        /// Generates the license request XML as a string. For an emailed license request
        /// please use the <see cref="GenerateLicenseRequestFile"/> method instead to ensure integrity 
        /// of the file with the license request.
        /// </summary>
        string GenerateLicenseRequest(ILicenseProviderServiceHost host, LicenseRequestData requestData);

        /// <summary>
        /// Prefixes the request XML with a 44-byte hash for sending by email;
        /// LicenseRequestFile.Parse reads it back.
        /// </summary>
        LicenseRequestFile GenerateLicenseRequestFile(ILicenseProviderServiceHost host, LicenseRequestData requestData);
    }
}
