/*
 * The read-only settings a license service reads: service URL, device label and product type.
 */
using Silhouette.Common;

namespace Silhouette.DataAccess
{
    public interface ILicenseServiceConfiguration
    {
        string ServiceUrl { get; }

        string DeviceLabel { get; }

        ProductType ProductType { get; }
    }
}
