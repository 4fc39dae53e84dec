/*
 * One export column: its header name, how a data record and its measurements become cell text, and
 * whether the repository holds data for it.
 */
using Silhouette.DataAccess.Measurements;
using Silhouette.DataAccess.Repositories;
using System.Collections.Generic;
using System.Data;

namespace Silhouette.Api.ClinicalExport;

public interface IClinicalExportColumn
{
    string ExportColumnName { get; }
    string ReadAndConvert(IDataRecord record, IReadOnlyList<ClinicalExportMeasurement> measurements);
    /// <summary>
    /// The woundExport flag is passed in together with the repository when checking whether the
    /// column has data.
    /// </summary>
    bool HasData(IClinicalExportDataRepository dataRepository, bool woundExport);
}
