/*
 * Read-only application settings: the running application mode, display and image options,
 * retention periods in days, and lookups for template files and export or archive directories. The
 * OpenID Connect authority is the only value fetched asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace Silhouette.Api.Config
{
    public interface IApplicationSettings
    {
        SilhouetteApplication ApplicationMode { get; }
        string SupportStatement { get; }
        Task<string> GetOpenIdConnectAuthorityAsync();
        string GetAssessmentReportTemplateFilename(Guid reportTemplateId);
        string GetEmailTemplatePath(string fileName);
        string GetEmailAttachmentDirectory();
        string GetClinicalExportDirectory();
        string GetConnectSyncDatabaseArchiveDirectory();
        int MaximumAgeOfExportedDataInDays { get; }
        int DaysToKeepArchivedConnectDatabases { get; }
        string DateFormat { get; }
        int JpegQuality { get; }
    }
}
