using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.DataTypes;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for attribute lookup rows.
	/// </summary>
	public interface IAttributeLookup_dataAccess : IDataAccessBase<AttributeLookup_rowdata>
	{
		/// <summary>
		/// Fetches the attribute lookups for the specified attribute type identifier.
		/// </summary>
		/// <param name="attributeTypeFk">The attribute type identifier.</param>
		/// <param name="includeDeleted"><c>true</c> to include deleted records; <c>false</c> otherwise.</param>
		/// <returns>The attribute lookups.</returns>
		List<AttributeLookup_rowdata> GetAttributeLookups(Guid attributeTypeFk, bool includeDeleted);

		/// <summary>
		/// Fetches the attribute lookups for the specified attribute type identifiers.
		/// </summary>
		/// <param name="includeDeleted">A value indicating whether the query should return deleted attribute lookups.</param>
		/// <param name="attributeTypesFk">The attribute type identifiers.</param>
		/// <returns>The attribute lookups.</returns>
		List<AttributeLookup_rowdata> GetAttributeLookups(bool includeDeleted, params Guid[] attributeTypesFk);

		/// <summary>
		/// Selects the attribute lookups for the specified assessment type version identifier.
		/// </summary>
		/// <param name="assessmentTypeId">The assessment type version identifier.</param>
		/// <param name="includeDeleted"><c>true</c> to include deleted records; <c>false</c> otherwise.</param>
		/// <returns>The attribute lookups.</returns>
		List<AttributeLookup_rowdata> SelectByAssessmentTypeVersion(Guid assessmentTypeId, bool includeDeleted);

		/// <summary>
		/// Selects the attribute lookups for the specified <see cref="AttributeSet"/> identifier.
		/// </summary>
		/// <param name="attributeSetId">The identifier for an <see cref="AttributeSet"/>.</param>
		/// <param name="includeDeleted"><c>true</c> to include deleted records; <c>false</c> otherwise.</param>
		/// <returns>The attribute lookups.</returns>
		List<AttributeLookup> SelectByAttributeSet(Guid attributeSetId, bool includeDeleted);

		/// <summary>
		/// Selects the lookups tied to the given search definition type.
		/// </summary>
		List<AttributeLookup_rowdata> GetBySearchDefinitionType(SearchDefinitionType searchDefinitionType);
	}
}
