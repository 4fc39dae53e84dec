/*
 * Wraps the status reported by one license update attempt.
 */
namespace Silhouette.DataAccess
{
  public class LicenseUpdateResult
  {
    public LicenseUpdateStatus Status { get; set; }
  }
}
