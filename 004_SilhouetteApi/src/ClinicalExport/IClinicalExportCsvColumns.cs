/*
 * Supplies the column list for one export type, keyed by assessment type version id.
 */
using Silhouette.DataAccess.Export;
using System;
using System.Collections.Generic;

namespace Silhouette.Api.ClinicalExport;

public interface IClinicalExportCsvColumns
{
    ClinicalExportType ExportType { get; }
    IReadOnlyList<IClinicalExportColumn> GetColumns(Guid assessmentTypeVersionId);
}
