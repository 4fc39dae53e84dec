/*
 * Pairs the currently exported columns of an export with its retired columns. Null inputs become
 * empty arrays, so neither property is ever null and both can be concatenated without checks.
 */
using System.Collections.Generic;
using Silhouette.DataAccess.Export;

namespace Silhouette.Api.ClinicalExport
{
    public sealed class ExportedColumnsResult
    {
        public IReadOnlyList<IClinicalExportColumn> ExportedColumns { get; }

        public IReadOnlyList<IClinicalExportColumn> RetiredColumns { get; }

        public ExportedColumnsResult(IReadOnlyList<IClinicalExportColumn> exportedColumns, IReadOnlyList<IClinicalExportColumn> retiredColumns)
        {
            ExportedColumns = exportedColumns ?? new IClinicalExportColumn[0];
            RetiredColumns = retiredColumns ?? new IClinicalExportColumn[0];
        }
    }
}
