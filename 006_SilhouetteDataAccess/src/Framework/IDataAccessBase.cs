/*
 * Generic data access contract over one row type: insert, update and Guid-keyed delete, with or
 * without a hard-delete flag; select all, new or modified, or by id, with optional inclusion of
 * deleted rows; plus a per-id object status and a row count.
 */
using System;
using System.Collections.Generic;
using Silhouette.Common;
using Silhouette.DataAccess.DataTypes;

namespace Silhouette.DataAccess.Framework
{
    public interface IDataAccessBase<RowDataType>
    {
        #region methods

        void insert(RowDataType row);

        List<RowDataType> select();

        List<RowDataType> select(bool includedDeleted);

        List<RowDataType> selectNewOrModified();

        /// <summary>
        /// Both select overloads that take an id return a single row, while the other two select
        /// overloads return lists.
        /// </summary>
        RowDataType select(Guid id);

        /// <summary>
        /// Select Row from the Database including DELETED rows.
        /// </summary>
        RowDataType select(Guid id, bool includeDeleted);

        /// <summary>
        /// Only returns deleted row
        /// </summary>
        RowDataType selectDeleted(Guid id);

        void update(RowDataType row);

        void delete(Guid id, bool hardDelete);

        void delete(Guid id);

        void delete();

        DomainObjectStatus GetObjectStatus(Guid id);

        #endregion methods

        #region properties

        int Count { get; }

        #endregion properties
    }
}
