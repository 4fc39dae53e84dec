/*
 * Gives read-only lookups of search definition attribute types, either for one search type or for
 * those related to an attribute set, by passing each call straight to a static query on
 * SearchDefinitionAttributeType.
 */
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using System;
using System.Collections.Generic;

namespace Silhouette.DataAccess.Repositories
{
	public class SearchDefinitionRepository : ISearchDefinitionRepository
	{
		public IReadOnlyList<SearchDefinitionAttributeType> GetBySearchType(SearchDefinitionType searchDefinitionType) => SearchDefinitionAttributeType.GetBySearchType(searchDefinitionType);

		public IReadOnlyList<SearchDefinitionAttributeType> GetRelatedToAttributeSet(Guid attributeSetKey) => SearchDefinitionAttributeType.GetRelatedToAttributeSet(attributeSetKey);
	}
}
