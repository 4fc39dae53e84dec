using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for encounter attribute rows.
	/// </summary>
	public interface IEncounterAttribute_dataAccess : IDataAccessBase<EncounterAttribute_rowdata>
	{
		/// <summary>
		/// Selects the attribute for encounter with attribute type ID and a specific value.
		/// </summary>
		/// <param name="attributeTypeKey">The Id of the attribute type.</param>
		/// <param name="value">The value of the EncounterAttribute.</param>
		/// <returns>The  encounter attribute.</returns>
		List<EncounterAttribute_rowdata> SelectByAttributeTypeKeyAndValue(Guid attributeTypeKey, string value);

		/// <summary>
		/// Selects the attributes for encounter.
		/// </summary>
		/// <param name="encounterId">The encounter id.</param>
		/// <param name="includeDeleted"><c>true</c> to include deleted records; <c>false</c> otherwise.</param>
		/// <returns>The  encounter attributes.</returns>
		List<EncounterAttribute_rowdata>
			SelectByEncounter(Guid encounterId, bool includeDeleted);

        /// <summary>
        /// Selects the attribute for encounter with the specified attribute type IDs.
        /// </summary>
        /// <param name="encounterId">The Encounter ID.</param>
        /// <param name="attributeTypeId">The attribute type ID.</param>
        /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
        /// <returns>The encounter attribute.</returns>
        EncounterAttribute_rowdata SelectByEncounterAndType(Guid encounterId, Guid attributeTypeId, bool includeDeleted);
	}
}
