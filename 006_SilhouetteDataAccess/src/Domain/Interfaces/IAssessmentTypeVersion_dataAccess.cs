using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain.RowClasses;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Data-access contract for assessment type version rows. Lookups here return null when nothing
    /// matches, and the collection queries return an empty list rather than null, so callers test
    /// for null on single results and for count on lists.
    /// </summary>
    public interface IAssessmentTypeVersion_dataAccess : IDataAccessBase<AssessmentTypeVersion_rowdata>
    {
        /// <summary>
        /// Gets the first or default assessment type version matching the id and deleted filter parameters.
        /// </summary>
        /// <param name="assessmentTypeVersionId">The assessment type version identifier.</param>
        /// <param name="includeDeleted"><c>true</c> to include deleted records; <c>false</c> otherwise.</param>
        /// <returns>An instance of <see cref="AssessmentTypeVersion_rowdata"/> if the assessment type version is found; <c>null</c> otherwise.</returns>
        AssessmentTypeVersion_rowdata Select(AssessmentTypeVersionId assessmentTypeVersionId, bool includeDeleted);

        /// <summary>Returns the assessment type version for a specified assessment type and version type combination.</summary>
        /// <param name="assessmentTypeId">The assessment type identifier.</param>
        /// <param name="versionType">The assessment type version status identifier.</param>
        /// <returns>An instance of <see cref="AssessmentTypeVersion_rowdata"/> if the assessment type version is found; <c>null</c> otherwise.</returns>
        AssessmentTypeVersion_rowdata GetForVersionType(Guid assessmentTypeId, AssessmentTypeVersionType versionType);


        /// <summary>
        /// Returns all the assessment type versions matching the specified version type.
        /// </summary>
        /// <param name="versionType">The assessment type version type.</param>
        /// <returns>An <see cref="IReadOnlyList{AssessmentTypeVersion_rowdata}"/> of assessment type versions.
        /// If no records are found, the collection will be empty.</returns>
        IReadOnlyList<AssessmentTypeVersion_rowdata> GetAllForVersionType(AssessmentTypeVersionType versionType);

        /// <summary>
        /// Returns all the assessment type versions matching the specified assessment type.
        /// </summary>
        /// <param name="assessmentTypeId">The assessment type identifier.</param>
        /// <returns>An <see cref="IReadOnlyList{AssessmentTypeVersion_rowdata}"/> of assessment type versions.
        /// If no records are found, the collection will be empty.</returns>
        IReadOnlyList<AssessmentTypeVersion_rowdata> GetByAssessmentType(Guid assessmentTypeId);

        /// <summary>
        /// Returns all the assessment type versions matching the specified <see cref="ReportTemplate"/>.
        /// </summary>
        /// <param name="reportTemplateId">The <see cref="ReportTemplate"/> identifier.</param>
        /// <returns>An <see cref="IReadOnlyList{AssessmentTypeVersion}"/> of assessment type versions.
        /// If no records are found, the collection will be empty.</returns>
        IReadOnlyList<AssessmentTypeVersion_rowdata> GetByReportTemplate(Guid reportTemplateId);

        /// <summary>
        /// Returns the most recently published assessment type version for each assessment type.
        /// </summary>
        /// <returns>An <see cref="IReadOnlyList{T}"/> of assessment type versions.
        /// If no records are found, the collection will be empty.</returns>
        IReadOnlyList<AssessmentTypeVersion_rowdata> GetLatestPublishedAssessmentTypeVersions();
    }
}
