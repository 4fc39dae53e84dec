using System;
using System.Collections.Generic;
using System.Data;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Repository contract for lookup types and their items.
    /// </summary>
    public interface ILookupRepository
    {
        /// <summary>
        /// Returns all lookup types.
        /// </summary>
        IReadOnlyList<LookupType> GetLookupTypes();

        /// <summary>
        /// Gets one lookup type by id, including all lookup items for that Lookup Type ID.
        /// </summary>
        LookupType GetLookupType(Guid id);
        
        /// <summary>
        /// Deletes all the <see cref="Lookup"/> items associated with the given lookup type id.
        /// </summary>
        void DeleteLookupItemsCorrespondingToLookupType(Guid lookup_type_id);

        /// <summary>
        /// Creates a new, lookup type.
        /// </summary>
        LookupType CreateLookupType(string name, string description);

        /// <summary>
        /// Updates a lookup type.
        /// </summary>
        LookupType UpdateLookupType(Guid id, string name, string description);

        /// <summary>
        /// Updates a lookup type.
        /// </summary>
        LookupType UpdateLookupType(Guid id, int count, Guid? staffUserId);

        /// <summary>
        /// Searches lookup items.
        /// </summary>
        IReadOnlyList<LookupItem> SearchLookupItems(Guid id, IReadOnlyList<string> keyWords);

        /// <summary>
        /// Gets all lookup items for the given lookup type, ordered by the item code.
        /// </summary>
        IReadOnlyList<LookupItemRecordCsv> GetLookupItems(Guid lookupTypeId);

        /// <summary>
        /// Replaces the lookup type's items with the rows of the table (columns named as in the
        /// LookupItem table) and records the new count.
        /// </summary>
        LookupType UploadCsv(Guid id, DataTable lookupItems);
    }
}
