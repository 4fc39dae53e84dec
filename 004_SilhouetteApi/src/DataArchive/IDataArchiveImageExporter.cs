/*
 * Exports a patient's images to an output directory. assessmentId is optional and defaults to
 * null.
 */
using System;
using System.Collections.Generic;

namespace Silhouette.Api.DataArchive
{
    public interface IDataArchiveImageExporter
    {
        List<string> ExportImages(DataAccess.Domain.Patient patient, string outputDirectory, Guid? assessmentId = null);
    }
}
