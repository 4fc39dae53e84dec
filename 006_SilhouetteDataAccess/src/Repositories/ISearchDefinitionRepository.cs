using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.DataTypes;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Repository contract for search definitions, listing searchable attribute types.
    /// </summary>
    public interface ISearchDefinitionRepository
    {
        /// <summary>
        /// Returns all searchable attribute types
        /// </summary>
        IReadOnlyList<SearchDefinitionAttributeType> GetBySearchType(SearchDefinitionType searchDefinitionType);

        /// <summary>
        /// Returns all searchable attribute types associated with the given attribute set
        /// </summary>
        IReadOnlyList<SearchDefinitionAttributeType> GetRelatedToAttributeSet(Guid attributeSetKey);
    }
}
