using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for attribute set rows.
	/// </summary>
	public interface IAttributeSet_dataAccess : IDataAccessBase<AttributeSet_rowdata>
	{
		/// <summary>
		/// Gets the attribute sets.
		/// </summary>
		/// <param name="assessmentTypeVersionId">The assessment type version id.</param>
		/// <returns>The attribute sets.</returns>
		List<AttributeSet_rowdata> GetAttributeSets(Guid assessmentTypeVersionId);

		/// <summary>
		/// Gets the attribute sets for an attribute set key. As versions of an assessment type evolve, the attribute set ids
		/// changes although they are referred to as the same attribute set (key).
		/// </summary>
		/// <param name="attributeSetKey">The attribute set key.</param>
		/// <returns>The attribute sets.</returns>
		List<AttributeSet_rowdata> GetAttributeSetsByAttributeSetKey(Guid attributeSetKey);

		/// <summary>
		/// Gets the attribute sets for a type.
		/// </summary>
		/// <param name="attributeSetType">The attribute set type.</param>
		/// <returns>The attribute sets.</returns>
		List<AttributeSet_rowdata> GetAttributeSetsByType(AttributeSetType attributeSetType);

		/// <summary>
		/// Gets the attribute sets by assessment type.
		/// </summary>
		/// <param name="assessmentTypeId">The assessment type Key.</param>
		/// <returns>The attribute sets.</returns>
		List<AttributeSet_rowdata> GetAttributeSetsAssignablePatientNoteAssessmentType(Guid assessmentTypeId);
	}
}
