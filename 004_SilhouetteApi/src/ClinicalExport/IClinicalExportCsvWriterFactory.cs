/*
 * Creates a CsvHelper writer for the given file name.
 */
using CsvHelper;

namespace Silhouette.Api.ClinicalExport;

public interface IClinicalExportCsvWriterFactory
{
    IWriter Create(string fileName);
}
