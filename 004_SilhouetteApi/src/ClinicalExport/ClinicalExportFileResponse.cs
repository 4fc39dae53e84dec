/*
 * Pairs an exported file's in-memory stream with its file name.
 */
using System.IO;

namespace Silhouette.Api.ClinicalExport
{
    public class ClinicalExportFileResponse
    {
        public MemoryStream FileStream { get; set; }

        public string FileName { get; set; }
    }
}
