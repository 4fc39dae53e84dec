/*
 * Picks the column provider that matches a clinical export type.
 */
using Silhouette.DataAccess.Export;

namespace Silhouette.Api.ClinicalExport;

public interface IClinicalExportProviderFactory
{
    IClinicalExportCsvColumns GetColumnsProvider(ClinicalExportType type);
}
