/*
 * Exports one assessment type version into a memory stream, and imports from any stream.
 */
using Silhouette.DataAccess.Domain;
using System.IO;

namespace Silhouette.Api.AssessmentType;

public interface IAssessmentTypeImportExport
{
    MemoryStream Export(AssessmentTypeVersionId assessmentTypeVersionId);

    void Import(Stream input, bool logChanges);
}
