/*
 * A settable bag of values that a caller fills in to describe the product, device, client,
 * software version, serial and optional usage metrics for one license request.
 */
using System.Collections.Generic;
using Silhouette.Common;
using Silhouette.Licensing.DataTypes;

namespace Silhouette.Licensing
{
	public class LicenseRequestData
	{
		public ProductType ProductType { get; set; }

		public string DeviceId { get; set; }

		public string DeviceLabel { get; set; }

		public string ClientCode { get; set; }

		public string VersionNumber { get; set; }

		public string UdiSeriaNumber { get; set; }

		public IReadOnlyCollection<UsageMetric> UsageMetrics { get; set; }
	}
}
