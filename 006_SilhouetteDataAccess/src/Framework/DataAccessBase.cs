/*
 * Generic base for per-table data access, where subclasses supply the table name, alias, column
 * list, soft-delete flag and a row reader. The base builds standard SELECT, COUNT, DELETE and
 * paging SQL from those values and runs it on commands created by the IDataAccess object. Each
 * execution is wrapped with Database.WrapCommand and the returned ConnectionWrapper is disposed
 * afterwards. For soft-delete tables, rows with isDeleted = 1 are hidden from standard selects and
 * counts unless a method is told to include them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using log4net;

namespace Silhouette.DataAccess.Framework
{
    // This is the base class for all data access classes. If you need to set an option for all commands, add it to the base.
    // Servicing classes or methods need DataAccess objects for every transaction. If commands are executed directly off the connection, they won't share the proper transactions.
    // Having the commands off the dataAccess object will enable sharing transactions.
    internal abstract class DataAccessBase<RowDataType>
    {
        /// <summary>
        /// The source of every command; all commands created through it are what lets calls on one
        /// object share a transaction.
        /// </summary>
        private readonly IDataAccess dataAccess;

        protected DataAccessBase(IDataAccess dataAccess)
        {
            this.dataAccess = dataAccess;
        }

        //Add a new Command with null command text. DataAccess will hold it until it's disposed.
        protected IDbCommand GetCommand()
        {
            return GetCommand(null);
        }

        //Add a new Command with the given query. DataAccess will hold it until it's disposed.
        protected IDbCommand GetCommand(string sql)
        {
            return dataAccess.CreateCommand(sql);
        }

        /// <summary>
        /// Delegates to Database.WrapCommand; callers dispose the result right after executing,
        /// which disposes the connection only if the wrapper owns it.
        /// </summary>
        protected ConnectionWrapper WrapCommand(IDbCommand command)
        {
            return Database.WrapCommand(dataAccess, command);
        }

        //This should only be called for count(*). 
        protected int CountItems(IDbCommand command)
        {
            // DBNull has already been turned into null by DoScalarQuery, so an empty or null
            // result counts as 0; the unboxing cast requires an Int32 result.
            object returnValue = this.DoScalarQuery(command);
            if (returnValue != null)
            {
                return (int)returnValue;
            }
            return 0;
        }

        /// <summary>
        /// Logs the exception under the logger named DataAccessBase and rethrows with throw so the
        /// original stack trace is kept.
        /// </summary>
        private void ExecuteQueryHelper(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                ILog log = LogManager.GetLogger("DataAccessBase");
                log.Error(ex);
                throw;
            }
        }

        // The DoQuery methods should be the only methods that actually interact with ADO.NET. 
        // If you need different behavior, add an optional parameter to this method to specify that behavior.
        protected void DoExecuteReader(IDbCommand command, Action<IDataReader> processResults)
        {
            // Unlike the other Do methods this does not go through ExecuteQueryHelper, so its
            // exceptions propagate without being logged here; processResults is called once per
            // row.
            using (this.WrapCommand(command))
            {
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        processResults(reader);
                    }
                }
            }
        }

        protected void DoQuery(IDbCommand command)
        {
            this.ExecuteQueryHelper( () =>
            {
                using (this.WrapCommand(command))
                {
                    command.ExecuteNonQuery();
                }
            });
        }

        protected object DoScalarQuery(IDbCommand command)
        {
            object result = null;
            this.ExecuteQueryHelper( () =>
            {
                using (this.WrapCommand(command))
                {
                    result = command.ExecuteScalar();
                }
            });

            // Both no row and a NULL column value come back as null, so callers only need one
            // check.
            if (result == System.DBNull.Value)
            {
                return null;
            }
            return result;
        }

        /// <summary>
        /// Turns a null parameter value into DBNull.Value, which ADO.NET requires to send SQL NULL.
        /// </summary>
        protected object nullForNothing(object obj)
        {
            return obj ?? DBNull.Value;
        }

        // Subclasses should override these members, since they should know what they are.
        protected abstract List<RowDataType> ReadRows(IDataReader reader);        
        protected abstract string tableName { get; }
        protected abstract string tableNameAlias { get; }
        protected abstract string standardColumns { get; }
        protected abstract bool isSoftDelete { get; }

        /// <summary>
        /// Deleted rows are excluded for soft-delete tables, so this counts only active rows there.
        /// </summary>
        public virtual int Count
        {
            get
            {
                using (IDbCommand command = this.GetCommand())
                {
                    command.CommandText = "select count(*) from " + tableName;
                    if (isSoftDelete)
                        command.CommandText += " WHERE isDeleted = 0";
                    return CountItems(command);
                }
            }
        }

        public virtual void delete(Guid id)
        {
            // The default is a soft delete on soft-delete tables and a physical delete on all
            // others.
            delete(id, !isSoftDelete);
        }
        public virtual void delete(Guid id, bool hardDelete)
        {
            if (hardDelete)
                this.HardDelete(id);
            else
                this.SoftDelete(id);
        }

        public virtual void delete() // deletes all rows!
        {
            using (IDbCommand command = this.GetCommand())
            {
                command.CommandText = "delete from " + tableName;
                this.DoQuery(command);
            }
        }

        public DomainObjectStatus GetObjectStatus(Guid id)
        {
            return isSoftDelete ? this.GetSoftDeletableObjectStatus(id): this.GetNonSoftDeletableObjectStatus(id);
        }

        /// <summary>
        /// Maps isDeleted true to Inactive, false to Active and no row to NotFound; the cast works
        /// because a bit column is read as bool.
        /// </summary>
        private DomainObjectStatus GetSoftDeletableObjectStatus(Guid id)
        {
            using (IDbCommand command = this.GetCommand("SELECT [isDeleted] FROM " + tableName + " WHERE id = @id"))
            {
                command.AddParameterWithValue("@id", DbType.Guid, id);
                bool? result = (bool?) this.DoScalarQuery(command);
                if(result != null) return result.Value ? DomainObjectStatus.Inactive : DomainObjectStatus.Active;
                return DomainObjectStatus.NotFound;
            }
        }

        private DomainObjectStatus GetNonSoftDeletableObjectStatus(Guid id)
        {
            using (IDbCommand command = this.GetCommand("SELECT [id] FROM " + tableName + " WHERE [id] = @id"))
            {
                command.AddParameterWithValue("@id", DbType.Guid, id);
                object result = this.DoScalarQuery(command);
                if (result != null) return DomainObjectStatus.Active; 
                return DomainObjectStatus.NotFound;
            }
        }

        private void SoftDelete(Guid id)
        {
            using (IDbCommand command = this.GetCommand())
            {
                // Besides flagging the row, it stamps serverChangeDate and sets modSyncState to 1
                // so the change is marked for synchronisation.
                command.CommandText = "update " + tableName + " set isDeleted = 1, serverChangeDate = getutcdate(), modSyncState = 1 where id = @id";
                command.AddParameterWithValue("@id", DbType.Guid, id);
                this.DoQuery(command);
            }
        }

        private void HardDelete(Guid id)
        {
            using (IDbCommand command = this.GetCommand())
            {
                command.CommandText = "delete from " + tableName + " where id = @id";
                command.AddParameterWithValue("@id", DbType.Guid, id);
                this.DoQuery(command);
            }
        }

        public virtual RowDataType select(Guid id)
        {
            return select(id, false);
        }

        public virtual RowDataType select(Guid id, bool includeDeleted)
        {
            // The id condition is qualified with tableNameAlias because GetStandardSelect places
            // the alias after the table name.
            string sql = this.GetStandardSelect(includeDeleted, tableNameAlias + ".id = @id");
            using (IDbCommand command = this.GetCommand())
            {
                command.CommandText = sql;
                command.AddParameterWithValue("@id", DbType.Guid, id);

                List<RowDataType> list = doSelectQuery(command);
                if (list != null && list.Count > 0)
                {
                    return list[0];
                }
                // No match returns default, which is null when RowDataType is a reference type.
                return default(RowDataType);
            }
        }

        /// <summary>
        /// Unlike select(id, true), this matches only rows with isDeleted = 1, so an active row
        /// with that id returns default.
        /// </summary>
        public virtual RowDataType selectDeleted(Guid id)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append(String.Format(" SELECT {0} FROM {1} {2}", standardColumns,tableName, this.tableNameAlias));
            sql.Append(" WHERE isDeleted = 1");
            sql.Append(" AND ");
            sql.Append("id = @id");
            
            using (IDbCommand command = this.GetCommand())
            {
                command.CommandText = sql.ToString();
                command.AddParameterWithValue("@id", DbType.Guid, id);

                List<RowDataType> list = doSelectQuery(command);
                if (list != null && list.Count > 0)
                {
                    return list[0];
                }
                return default(RowDataType);
            }
        }

        public virtual List<RowDataType> select()
        {
            return select(false);
        }

        public virtual List<RowDataType> select(bool includeDeleted)
        {
            string cmdText = this.GetStandardSelect(includeDeleted, null);
            // GetGeneralOrderByString is empty unless a subclass overrides it, so by default the
            // row order is not defined.
            cmdText += GetGeneralOrderByString();
            using (IDbCommand command = this.GetCommand())
            {
                command.CommandText = cmdText;
                return doSelectQuery(command);
            }
        }

        //execute a query and return a list of data objects
        public virtual List<RowDataType> selectNewOrModified()
        {
            // Passing false excludes soft-deleted rows here even though SoftDelete also sets
            // modSyncState to 1.
            string cmdText = this.GetStandardSelect(false, "modSyncState > 0");
            cmdText += GetGeneralOrderByString();
            using (IDbCommand command = this.GetCommand())
            {
                command.CommandText = cmdText;
                return doSelectQuery(command);
            }
        }

        //execute the given select command and return a single object
        protected RowDataType doSelectOneQuery(IDbCommand command)
        {
            List<RowDataType> list = doSelectQuery(command);
            if (list != null && list.Count > 0)
            {
                return list[0];
            }
            return default(RowDataType);
        }

        protected List<RowDataType> doSelectQuery(IDbCommand command)
        {
            return this.doSelectQuery<RowDataType>(command , this.ReadRows);
        }

        protected List<TRowDataType> doSelectQuery<TRowDataType>(IDbCommand command, Func<IDataReader, List<TRowDataType>> dataReader)
        {
            return this.DoSelectQueryServer(command, dataReader);
        }

        /// <summary>
        /// A reader that returns null is turned into an empty list, so callers never receive null.
        /// </summary>
        private List<TRowDataType> DoSelectQueryServer<TRowDataType>(IDbCommand command, Func<IDataReader, List<TRowDataType>> dataReader)
        {
            List<TRowDataType> list = null;
            this.ExecuteQueryHelper(() =>
            {
                using (this.WrapCommand(command))
                {
                    using (IDataReader reader = command.ExecuteReader(CommandBehavior.Default))
                    {
                        list = dataReader(reader);
                    }
                }
            });

            return list ?? new List<TRowDataType>();
        }

        /// <summary>
        /// Takes a zero-based startRow and shifts both bounds up by one for the 1-based RowNum. For
        /// example, start 0 and end 10 give RowNum &gt;= 1 and RowNum &lt;= 11; int.MaxValue is
        /// left as is so it cannot overflow.
        /// </summary>
        protected string GetPaginateSql(string standardSelectSql, string whereClause, string orderby, string innerTableName, int startRow, int endRow)
        {
            //Add plus one to get the corresponding row number in the where condition below.
            startRow = startRow + 1;
            if (endRow != int.MaxValue)
                endRow++;

            string orderByForRowNum = "Row_Number() OVER (" + orderby + ") AS RowNum";
            // Splits at the first " FROM " found case-insensitively, so the column list must not
            // itself contain that text; no match, or a match at position 0, returns an empty
            // string.
            int fromLoc = standardSelectSql.ToUpper().IndexOf(" FROM ");

            if (fromLoc > 0)
            {
                // The same column list is reused outside the derived table named innerTableName,
                // so it must resolve against that derived table. whereClause is appended directly
                // and needs its own leading space and WHERE keyword.
                string innerSql = "(" + standardSelectSql.Substring(0, fromLoc) + "," + orderByForRowNum + " " +
                                  standardSelectSql.Substring(fromLoc) + whereClause + " )" + innerTableName + " ";

                return standardSelectSql.Substring(0, fromLoc) + ", RowNum from " + innerSql + " where RowNum >= " +
                       startRow + " and RowNum <= " + endRow;
            }

            return string.Empty;
        }

        /// <summary>
        /// Same shape as the overload above but names the derived table temp and uses startRow and
        /// endRow directly as inclusive 1-based RowNum bounds.
        /// </summary>
        protected string GetPaginateSql(string standardSelectSql, string whereClause, string orderby, int startRow, int endRow)
        {
            string orderByForRowNum = "Row_Number() OVER (" + orderby + ") AS RowNum";
            int fromLoc = standardSelectSql.ToUpper().IndexOf(" FROM ");
            
            if (fromLoc > 0)
            {
                string innerSql = "(" + standardSelectSql.Substring(0, fromLoc) + "," + orderByForRowNum + " " +
                                  standardSelectSql.Substring(fromLoc) + whereClause + " )temp ";

                return standardSelectSql.Substring(0, fromLoc) + ", RowNum from " + innerSql + " where RowNum >= " +
                       startRow + " and RowNum <= " + endRow;
            }

            return string.Empty;
        }

        protected string GetBasicSelect()
        {
            return String.Format(" SELECT {0} FROM {1} {2}", standardColumns, tableName, tableNameAlias);
        }

        protected string GetBasicCount()
        {
            return String.Format(" SELECT COUNT(*) FROM {0} {1}", tableName, tableNameAlias);
        }

        protected string GetBasicDistinctSelect()
        {
            return String.Format(" SELECT DISTINCT {0} FROM {1} {2}", standardColumns, tableName, tableNameAlias);
        }

        /// <summary>
        /// topClause is placed inside TOP(...) as given; WHERE 1 = 1 lets any extra condition be
        /// appended with AND whether or not the isDeleted filter applies.
        /// </summary>
        protected string GetBasicTopSelect(bool returnDeletedRows, string whereClause, string topClause)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendFormat(" SELECT TOP({0}) {1} FROM {2} {3}", topClause, standardColumns, tableName, tableNameAlias);
            if (isSoftDelete && !returnDeletedRows)
                sql.Append(" WHERE isDeleted = 0");
            else
                sql.Append(" WHERE 1 = 1");

            if (!String.IsNullOrEmpty(whereClause))
            {
                sql.Append(" AND ");
                sql.Append(whereClause);
            }
            return sql.ToString();
        }

        protected virtual string GetStandardSelect(bool returnDeletedRows, string whereClause)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendFormat("SELECT {0} FROM {1} {2}", standardColumns, tableName, this.tableNameAlias);
            if (isSoftDelete && !returnDeletedRows)
                sql.Append(" WHERE isDeleted = 0");
            else
                sql.Append(" WHERE 1 = 1");

            if (!String.IsNullOrEmpty(whereClause))
            {
                sql.Append(" AND ");
                sql.Append(whereClause);
            }
            return sql.ToString();
        }

        /// <summary>
        /// The table is not aliased here, so whereClause must not refer to tableNameAlias.
        /// </summary>
        protected string GetStandardCount(bool includeDeletedRows, string whereClause)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append(" SELECT COUNT(*) FROM ");
            sql.Append(tableName);
            if (isSoftDelete && !includeDeletedRows)
                sql.Append(" WHERE isDeleted = 0");
            else
                sql.Append(" WHERE 1 = 1");

            if (!String.IsNullOrEmpty(whereClause))
            {
                sql.Append(" AND ");
                sql.Append(whereClause);
            }

            return sql.ToString();
        }

        /// <summary>
        /// No isDeleted filter is added, and whereClause is placed after its own WHERE, so it must
        /// not start with AND.
        /// </summary>
        protected string GetDistinctCount(string distinctColumnName, string whereClause = null)
        {
            StringBuilder sql = new StringBuilder();

            sql.AppendLine("SELECT COUNT(DISTINCT " + distinctColumnName + ") FROM " + tableName + " " +
                           this.tableNameAlias);
            if (!string.IsNullOrEmpty(whereClause))
            {
                sql.AppendLine("WHERE");
                sql.AppendLine(whereClause);
            }

            return sql.ToString();
        }

        // Read an entire array of bytes out of a column.
        // From http://msdn2.microsoft.com/en-us/library/system.data.idatarecord.getbytes.aspx
        protected byte[] getBytes(IDataReader reader, int ordinal)
        {
            // Calling GetBytes with a null buffer returns the column's total length, which sizes
            // the array.
            long size = reader.GetBytes(ordinal, 0, null, 0, 0); //get the length of data
            byte[] values = new byte[size];
            long bufferSize = 0;
            while (bufferSize < size)
            {
                // Reads at most 1024 bytes per call at the current offset, e.g. a 2500-byte value
                // takes reads of 1024, 1024 and 452; a read of zero or less stops early and leaves
                // the rest of the array as zeros.
                long read = reader.GetBytes(ordinal, bufferSize, values, (int)bufferSize, (int)Math.Min(1024, size - bufferSize));
                if (read <= 0)
                    break;
                bufferSize += read;
            }
            return values;
        }

        protected virtual string GetGeneralOrderByString()
        {
            return string.Empty;
        }

        protected virtual string GetGeneralPageSizing(string orderBy, string offsetParameterName = "@offset",
            string fetchParameterName = "@fetch")
        {
            // OFFSET and FETCH are valid only after ORDER BY, so orderBy must be a non-empty
            // column list; the parameter names must match those passed to AddPagingParameters.
            return " ORDER BY " + orderBy + " OFFSET " + offsetParameterName + " ROWS FETCH NEXT " + fetchParameterName + " ROWS ONLY";
        }

        protected virtual void AddPagingParameters(IDbCommand command, int offset, int fetch,
            string offsetParameterName = "@offset", string fetchParameterName = "@fetch")
        {
            command.AddParameterWithValue(offsetParameterName, DbType.Int32, offset);
            command.AddParameterWithValue(fetchParameterName, DbType.Int32, fetch);
        }
    }
}
