using System.Collections.Generic;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain.RowClasses;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Data-access contract for assessment type rows.
    /// </summary>
    public interface IAssessmentType_dataAccess : IDataAccessBase<AssessmentType_rowdata>
    {
	    /// <summary>
	    /// Selects all the assessment types.
	    /// </summary>
	    /// <param name="includeDeleted"><c>true</c> to include deleted records; <c>false</c> otherwise.</param>
	    /// <returns>A collection of <see cref="AssessmentType_rowdata"/>.</returns>
        List<AssessmentType_rowdata> SelectAll(bool includeDeleted);

	    /// <summary>
	    /// Selects the active assessment type data by name.
	    /// </summary>
	    /// <param name="assessmentTypeName">The name of the assessment type.</param>
	    /// <returns>A collection of <see cref="AssessmentType_rowdata"/>.</returns>
        List<AssessmentType_rowdata> SelectActiveByName(string assessmentTypeName);
    }
}
