using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.DataTypes;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for attribute type rows.
	/// </summary>
	public interface IAttributeType_dataAccess : IDataAccessBase<AttributeType_rowdata>
	{
		/// <summary>
		/// Gets the attribute types for an attribute set and if activeOnly, and if showVisibleOnly
		/// </summary>
		/// <param name="attributeSetFk">The attribute set id.</param>
		List<AttributeType_rowdata> GetAttributeTypes(Guid attributeSetFk, bool activeOnly, bool showVisibleOnly);

		/// <summary>
		/// Selects the attribute types by the specified assessment type version identifier and data type.
		/// </summary>
		/// <param name="assessmentTypeVersion">The assessment type version key.</param>
		/// <param name="dataType">The optional attribute type data type.</param>
		/// <returns>An object comparable to a record set. </returns>
		List<AttributeType_rowdata> SelectByAssessmentTypeVersion(Guid assessmentTypeVersion, AttributeTypeDataType? dataType = null);

		/// <summary>
		/// Determines whether the attribute types in the database have duplicated variable names.
		/// </summary>
		/// <returns><c>true</c> if duplicate variable name exists; <c>false</c> otherwise.</returns>
		bool HasDuplicateVariableNames();

		/// <summary>
		/// Selects all attribute types.
		/// </summary>
		/// <returns>A collection of <see cref="AttributeType_rowdata"/>.</returns>
		List<AttributeType_rowdata> SelectAll();

		/// <summary>
		/// Gets the persistent attribute types.
		/// </summary>
		/// <param name="assessmentTypeId">The assessment type version identifier.</param>
		List<AttributeType_rowdata> GetPersistentAttributeTypes(Guid assessmentTypeId);

		/// <summary>
		/// Gets the attribute types by ids.
		/// </summary>
		/// <param name="attributeTypeIds">The attribute type identifiers</param>
		/// <returns>The The attribute type</returns>
		List<AttributeType_rowdata> GetAttributeTypesByIds(IReadOnlyCollection<Guid> attributeTypeIds);

		/// <summary>
		/// Takes an attribute type identifier and returns true or false.
		/// </summary>
		bool HasValue(Guid attributeTypeId);

		/// <summary>
		/// Checks if the provided variable name exists for any other attribute expect for excluded Variable name.
		/// </summary>
		/// <param name="variableName">Name of the variable.</param>
		/// <param name="excludedAttributeTypeKey">The excluded attribute type key.</param>
		bool VariableNameExists(string variableName, Guid? excludedAttributeTypeKey);

		/// <summary>
		/// checkUnique defaults to false.
		/// </summary>
		string GetGeneratedId(Guid attributeTypeId, bool checkUnique = false);

		IReadOnlyList<AttributeType_rowdata> GetBySearchDefinitionType(SearchDefinitionType searchDefinitionType);

		/// <summary>
		/// Unlike GetPersistentAttributeTypes, this filters by assessment type, limited to
		/// published versions.
		/// </summary>
		IReadOnlyList<AttributeType_rowdata> GetPublishedByAssessmentType(Guid assessmentTypeId);
	}
}
