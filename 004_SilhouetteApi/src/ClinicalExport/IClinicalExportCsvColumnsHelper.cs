/*
 * Gives the patient note columns, and the exported columns for an assessment type version.
 */
using System;
using System.Collections.Generic;

namespace Silhouette.Api.ClinicalExport;

public interface IClinicalExportCsvColumnsHelper
{
    IReadOnlyList<IClinicalExportColumn> GetPatientNoteColumns();
    ExportedColumnsResult GetColumns(Guid assessmentTypeVersionId);
}
