using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for rows linking attribute sets to assessment type versions.
	/// </summary>
	public interface
		IAttributeSetAssessmentTypeVersion_dataAccess : IDataAccessBase<AttributeSetAssessmentTypeVersion_rowdata>
	{
        /// <summary>
        /// Selects the list of <see cref="AttributeSetAssessmentTypeVersion_rowdata"/> by the specified <see cref="AssessmentTypeVersion"/> identifier.
        /// </summary>
        /// <param name="id">The <see cref="AssessmentTypeVersion"/> identifier.</param>
        /// <param name="includeDeleted"><c>true</c>to include deleted records; otherwise, <c>false</c>.</param>
        /// <returns>A list of AttributeSetAssessmentTypeVersion matching the specified assessment type version.</returns>
        List<AttributeSetAssessmentTypeVersion_rowdata> SelectByAssessmentTypeVersion(Guid id, bool includeDeleted = false);

		/// <summary>
		/// Selects the by attribute set id.
		/// </summary>
		/// <param name="attributeSetId">The attribute set id.</param>
		/// <param name="includeDeleted"><c>true</c>to include deleted records; otherwise, <c>false</c>.</param>
		List<AttributeSetAssessmentTypeVersion_rowdata> SelectByAttributeSet(Guid attributeSetId, bool includeDeleted);
	}
}
