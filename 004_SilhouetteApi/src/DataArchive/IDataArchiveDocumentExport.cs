/*
 * Writes a patient's assessment documents or note documents into an output directory, each call
 * returning a list of strings.
 */
using System;
using System.Collections.Generic;

namespace Silhouette.Api.DataArchive
{
    public interface IDataArchiveDocumentExport
    {
        List<string> ExportPatientAssessmentDocuments(DataAccess.Domain.Patient patient, string outputDirectory, Guid assessmentId);
        List<string> ExportPatientNoteDocuments(DataAccess.Domain.Patient patient, string outputDirectory);
    }
}
