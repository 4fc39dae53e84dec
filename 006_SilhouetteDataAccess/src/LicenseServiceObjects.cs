/*
 * Data shapes describing a license for callers: client, customer, creation and optional expiry
 * instants, features, trial flag, validity state, status message and hardware identifiers.
 */
using NodaTime;
using Silhouette.License;

namespace Silhouette.DataAccess
{
  public class LicenseDto
  {
    public string ClientCode { get; set; }
    public string Customer { get; set; }
    public Instant Created { get; set; }
    /// <summary>
    /// Null when the license has no expiry.
    /// </summary>
    public Instant? Expires { get; set; }
    public LicenseFeatureDto[] Features { get; set; }
    public bool IsTrial { get; set; }
    public LicenseState State { get; set; }
    public string Message { get; set; }
    public string MacAddress { get; set; }
    public string HddSerial { get; set; }
    public string ProcessorId { get; set; }
  }

  public class LicenseFeatureDto
  {
    public string Name { get; set; }
    public string Description { get; set; }
    public string Value { get; set; }
  }
}
