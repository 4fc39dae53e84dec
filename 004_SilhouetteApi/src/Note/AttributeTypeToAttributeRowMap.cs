/*
 * Maps each attribute type id to one attribute row id. Lookups report an absent id through a false
 * return rather than an exception.
 */
using System;
using System.Collections.Generic;

namespace Silhouette.Api.Note
{
    public sealed class AttributeTypeToAttributeRowMap
    {
        readonly Dictionary<Guid, Guid> map = new Dictionary<Guid, Guid>(); // (<AttributeType.Id>, <AttributeRow.Guid>)

        public void Add(Guid attributeTypeId, Guid attributeRowId)
        {
            // The indexer overwrites, so adding a type id twice keeps only the latest row id.
            map[attributeTypeId] = attributeRowId;
        }

        public bool TryGetAttributeRowId(Guid attributeTypeId, out Guid attributeRowId)
        {
            return map.TryGetValue(attributeTypeId, out attributeRowId);
        }
    }
}
