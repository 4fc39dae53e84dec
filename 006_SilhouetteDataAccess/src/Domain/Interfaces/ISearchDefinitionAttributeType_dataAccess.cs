/*
 * Declares data access for search definition attribute type rows, returned as read-only lists.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface ISearchDefinitionAttributeType_dataAccess : IDataAccessBase<SearchDefinitionAttributeType_rowdata>
    {
        /// <summary>
        /// Rows can be selected by a SearchDefinitionType value or by an attribute set key.
        /// </summary>
        IReadOnlyList<SearchDefinitionAttributeType_rowdata> GetBySearchType(SearchDefinitionType searchDefinitionType);

        IReadOnlyList<SearchDefinitionAttributeType_rowdata> GetRelatedToAttributeSet(Guid attributeSetKey);
    }
}
