/*
 * Manages lookup types and their items. Types are handled through the LookupType domain object and
 * reloaded after each save. Items are read with Dapper queries, searched by keyword with
 * parameters, and replaced as a whole by bulk copy. UploadCsv ties the delete, copy and count
 * update together inside one transaction.
 */
using Dapper;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Claims;

namespace Silhouette.DataAccess.Repositories
{

    public class LookupRepository : ILookupRepository
    {
        /// <summary>
        /// Caps the rows a keyword search returns.
        /// </summary>
        public const int MaxNumberOfRowsReturned = 20;

        /// <inheritdoc/>
        public IReadOnlyList<LookupType> GetLookupTypes()
        {
            return LookupType.GetAll();
        }

        /// <inheritdoc/>
        public LookupType GetLookupType(Guid id)
        {
            return LookupType.Load(id);
        }

        /// <inheritdoc />
        public void DeleteLookupItemsCorrespondingToLookupType(Guid lookup_type_id)
        {
            // Removes every item of the given type.
            Database.Instance.ExecuteNonQuery($"Delete from LookupItem where lookupTypeFk = '{lookup_type_id}'");
        }

        /// <inheritdoc/>
        public LookupType CreateLookupType(string name, string description)
        {
            var lookupType = LookupType.CreateNew(name, description);
            lookupType.Save();

            return LookupType.Load(lookupType.Id);
        }

        /// <inheritdoc/>
        public LookupType UpdateLookupType(Guid id, string name, string description)
        {
            var lookupType = LookupType.Load(id);
            lookupType.Row.name = name;
            lookupType.Row.description = description;
            lookupType.Save();
            return LookupType.Load(lookupType.Id);
        }

        /// <inheritdoc/>
        public LookupType UpdateLookupType(Guid id, int count, Guid? staffUserId)
        {
            // Besides the item count, stamps the current UTC time and the staff user; a null staff
            // user is written as null.
            var lookupType = LookupType.Load(id);
            lookupType.Row.lookupItemCount = count;
            lookupType.Row.lastUpdatedByStaffUserFk = staffUserId;
            lookupType.Row.lastUpdated = DateTime.UtcNow;
            lookupType.Save();

            return LookupType.Load(lookupType.Id);
        }

        /// <inheritdoc/>
        public IReadOnlyList<LookupItem> SearchLookupItems(Guid lookupTypeId, IReadOnlyList<string> keyWords)
        {
            // The keywords are copied into a List so they can be indexed by position.
            var list = new List<string>();
            foreach (var kw in keyWords)
            {
                list.Add(kw);
            }

            // With no keywords, the query filters only by type and returns at most 20 items.
            var sql = $"SELECT top {MaxNumberOfRowsReturned} code, description FROM dbo.LookupItem ";
            sql += $"WHERE lookupTypeFk = '{lookupTypeId}'";

            var parameters = new Dapper.DynamicParameters();

            const string and = " AND ";
            // Each keyword adds an AND clause that matches it anywhere in code, description or
            // searchDetails. For example, "leg" and "ulcer" become @Param0 and @Param1, and an
            // item must contain both, each in any of the three columns.
            for (var counter = 0; counter < list.Count; counter++)
            {
                sql += and;
                var keyWord = list[counter];
                var parameterName = "@Param" + counter;

                parameters.Add(parameterName, keyWord);
                sql += "( code like concat('%', " + parameterName + ", '%') OR description like concat('%', " + parameterName + ", '%') OR searchDetails like concat('%', " + parameterName + ", '%') )";
            }

            using (var connectionWrapper = Database.Instance.GetConnection())
            {
                // Sorting by code happens in memory after TOP has chosen the rows, so it orders
                // only those returned. Only Code and Description are copied into new LookupItem
                // objects.
                var result = connectionWrapper.Connection.QueryAsync<LookupItem>(sql, parameters).Result.Select(item => new LookupItem
                {
                    Code = item.Code,
                    Description = item.Description
                }).OrderBy(r => r.Code).ToList();

                return result;
            }
        }

        /// <inheritdoc />
        public IReadOnlyList<LookupItemRecordCsv> GetLookupItems(Guid lookupTypeId)
        {
            // searchDetails is aliased to SearchPattern so Dapper maps it onto
            // LookupItemRecordCsv.
            var sql = "SELECT code, description, searchDetails as SearchPattern FROM dbo.LookupItem ";
            sql += $"WHERE lookupTypeFk = '{lookupTypeId}'";

            using (var connectionWrapper = Database.Instance.GetConnection())
            {
                var result = connectionWrapper.Connection.Query<LookupItemRecordCsv>(sql, param: null, transaction: null, buffered: true).OrderBy(r => r.Code).ToList();

                return result;
            }
        }

        /// <inheritdoc />
        public LookupType UploadCsv(Guid id, DataTable lookupItems)
        {
            // The old items go, the new ones are copied in and the count is stamped in one
            // transaction, so a failed copy leaves the list as it was.
            using (var transaction = new DatabaseTransaction())
            {
                DeleteLookupItemsCorrespondingToLookupType(id);

                using (var connectionWrapper = Database.Instance.GetConnection())
                {
                    // The destination columns are the DataTable's own column names, so the table's
                    // columns must match LookupItem. The copy joins the connection wrapper's
                    // transaction.
                    DatabaseUtil.PerformBulkCopy(
                        connectionWrapper.Connection,
                        "LookupItem",
                        lookupItems,
                        lookupItems.Columns.Cast<DataColumn>().Select(column => column.ColumnName),
                        externalTransaction: connectionWrapper.Transaction);
                }

                // The stored count is the number of rows in the DataTable. The staff user comes
                // from the current claims principal, or null when there is none.
                var lookupType = UpdateLookupType(id, lookupItems.Rows.Count, ClaimsPrincipal.Current?.GetStaffUserId());

                transaction.Commit();

                return lookupType;
            }
        }
    }
}
