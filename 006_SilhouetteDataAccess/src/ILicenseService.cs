using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.DataTypes;
using Silhouette.Licensing.DataTypes;

namespace Silhouette.DataAccess
{
    /// <summary>
    /// Holds the active license and updates it automatically by client code or manually from a
    /// file.
    /// </summary>
    public interface ILicenseService
    {
        LicenseDto CurrentLicense { get; }

        /// <summary>
        /// Checks for a license update at the Silhouette Central URL.
        /// <para>
        /// Refer to the SP Silhouette_Central_Update_Licence in the Silhouette Central Database.
        /// </para>
        /// </summary>
        /// <param name="clientCode">Identifying code for the Healthcare facility</param>
        /// <returns>Various kinds of results both good and bad</returns>
        LicenseUpdateResult PerformAutomaticLicenseUpdate(string clientCode);

        /// <summary>
        /// Takes a license dto file in and sets that as the active license.
        /// </summary>
        /// <param name="newLicense">License DTO serialized as a JSON.</param>
        /// <returns>Various kinds of results both good and bad</returns>
        LicenseUpdateResult PerformManualLicenseUpdate(byte[] newLicense);

        /// <summary>
        /// Builds a request file for the given facility client code, wrapped in an operation
        /// result.
        /// </summary>
        OperationResult<LicenseRequestFile> GenerateLicenseRequest(string clientCode);

        /// <summary>
        /// Reports whether the current license grants the given feature.
        /// </summary>
        bool HasLicensedFeature(LicensedFeature feature);
    }
}
