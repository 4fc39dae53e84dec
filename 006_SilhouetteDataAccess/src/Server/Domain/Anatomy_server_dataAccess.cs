/*
 * Adds two hierarchy queries over anatomy rows to the inherited data access. One pages through the
 * rows under a given parent at a given level. The other tells whether any row names a given id as
 * its parent. Both build their SQL through base-class helpers and bind the values as parameters.
 */
namespace Silhouette.DataAccess.Server.Domain
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using Dapper;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    internal class Anatomy_server_dataAccess : Anatomy_dataAccess, IAnatomy_dataAccess
    {
        public Anatomy_server_dataAccess(IDataAccess dataAccess)
            : base(dataAccess)
        {}

        public List<Anatomy_rowdata> SelectByParentAndLevel(Guid parentId, int level, int startRow, int endRow)
        {
            string whereCondition = " parentId = @parentId and level = @level ";
            // The filter is wrapped in a paged query with the general ordering, so startRow and
            // endRow select a window over that ordering.
            string sql = GetPaginateSql(GetStandardSelect(false, whereCondition), string.Empty, GetGeneralOrderByString(), tableNameAlias, startRow, endRow);

            using (var command = new SqlCommand(sql))
            {
                command.Parameters.AddWithValue("@parentId", parentId);
                command.Parameters.AddWithValue("@level", level);
                return doSelectQuery(command);
            }
        }

        public bool HasChildren(Guid id)
        {
            using (var command = new SqlCommand(GetStandardCount(false, "parentId = @parentId")))
            {
                command.Parameters.AddWithValue("@parentId", id);
                // A count above zero means at least one row has this id as its parent. An id with
                // no children counts zero and gives false.
                return CountItems(command) > 0;
            }
        }
    }
}
