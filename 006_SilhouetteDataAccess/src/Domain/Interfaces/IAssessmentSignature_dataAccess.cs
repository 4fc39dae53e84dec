using System;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Data Access Interface for the assessment_signature table
    /// </summary>
    public interface IAssessmentSignature_dataAccess : IDataAccessBase<AssessmentSignature_rowdata>
    {
        /// <summary>
        /// Retrieves the <see cref="AssessmentSignature_rowdata"/> that references the specified assessment
        /// </summary>
        /// <param name="assessmentId">The <see cref="Assessment_rowdata"/> id</param>
        /// <returns>The <see cref="AssessmentSignature_rowdata"/> that references the specified assessment id</returns>
        AssessmentSignature_rowdata GetByAssessment(Guid assessmentId);
    }
}
