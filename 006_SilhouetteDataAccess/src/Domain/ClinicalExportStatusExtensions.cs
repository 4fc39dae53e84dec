/*
 * Decides from a ClinicalExportStatus whether an export can be cancelled (Running or Queued) or
 * run (the default value or Running).
 */
namespace Silhouette.DataAccess.Domain
{
    public static class ClinicalExportStatusExtensions
    {
        public static bool CanCancel(this ClinicalExportStatus status) => status == ClinicalExportStatus.Running || status == ClinicalExportStatus.Queued;

        public static bool CanRun(this ClinicalExportStatus status) =>
            status == default(ClinicalExportStatus) ||
            status == ClinicalExportStatus.Running;
    }
}
