/*
 * Maps BackgroundTableSync rows to BackgroundTableSync_rowdata and back through DataAccessBase.
 * insert and update stamp serverChangeDate on the caller's row from the injected clock and write
 * it as UTC. update also sets modSyncState to New only while the row is still New, and to Changed
 * otherwise. ReadRows reads all eight columns by name, none of them null-checked. Two columns are
 * named where and order, so every statement and the standard column list keep them in brackets.
 */
using System;
using System.Data;
using System.Collections.Generic;
using NodaTime;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Domain
{
    internal abstract class BackgroundTableSync_dataAccess: DataAccessBase<BackgroundTableSync_rowdata>
	{
        /// <summary>
        /// Clock used for serverChangeDate. A null clock in the constructor selects
        /// SystemClock.Instance.
        /// </summary>
        private readonly IClock clock;

        public BackgroundTableSync_dataAccess(IDataAccess dataAccess, IClock clock = null)
            : base(dataAccess) {
            this.clock = clock ?? SystemClock.Instance;
        }

		public void insert(BackgroundTableSync_rowdata row)
		{
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // where and order are SQL keywords and would not parse unbracketed. The parameter
            // names @where and @order need no brackets.
            const string sql = "insert [BackgroundTableSync] (id, [name], [tempName], [where], [state], [serverChangeDate], [order]) values(@id, @name, @tempName, @where, @state, @serverChangeDate, @order)";
			using( var command = GetCommand(sql) )
			{
				command.AddParameterWithValue( "@id", DbType.Guid, row.id );
				command.AddParameterWithValue( "@name", DbType.String, nullForNothing( row.name ) );
				command.AddParameterWithValue( "@tempName", DbType.String, nullForNothing( row.tempName ) );
				command.AddParameterWithValue( "@where", DbType.String, nullForNothing( row.where ) );
				// state and order are both written as Int32 and read back with GetInt32.
				command.AddParameterWithValue( "@state", DbType.Int32, nullForNothing( row.state ) );
				command.AddParameterWithValue( "@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc() );
				command.AddParameterWithValue( "@order", DbType.Int32, nullForNothing( row.order ) );
				DoQuery(command);
			}
		}

		public void update(BackgroundTableSync_rowdata row)
		{
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // Matches on id alone, so an id with no row changes nothing. modSyncState is rewritten
            // from the row's current value.
            const string sql = "update [BackgroundTableSync] set [name] = @name, [tempName] = @tempName, [where] = @where, [state] = @state, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [order] = @order  where id = @id";
			using( var command = GetCommand(sql) )
			{
				command.AddParameterWithValue( "@id", DbType.Guid, row.id );
				command.AddParameterWithValue( "@name", DbType.String, nullForNothing( row.name ) );
				command.AddParameterWithValue( "@tempName", DbType.String, nullForNothing( row.tempName ) );
				command.AddParameterWithValue( "@where", DbType.String, nullForNothing( row.where ) );
				command.AddParameterWithValue( "@state", DbType.Int32, nullForNothing( row.state ) );
				// If row.modSyncState equals (int)ModSyncState.New, New is kept. Any other value,
				// for example Changed, is written as Changed.
				command.AddParameterWithValue( "@modSyncState", DbType.Int32, (int)(row.modSyncState == (int) ModSyncState.New ? ModSyncState.New : ModSyncState.Changed) );
				command.AddParameterWithValue( "@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc() );
				command.AddParameterWithValue( "@order", DbType.Int32, nullForNothing( row.order ) );
				DoQuery(command);
			}
		}

        protected override List<BackgroundTableSync_rowdata> ReadRows(IDataReader reader) {
            var ret = new List<BackgroundTableSync_rowdata>();

            // Ordinals are found once, before the loop. A result set lacking one of these eight
            // columns makes GetOrdinal throw.
            int Ordinal_id = reader.GetOrdinal("id");
            int Ordinal_name = reader.GetOrdinal("name");
            int Ordinal_tempName = reader.GetOrdinal("tempName");
            int Ordinal_where = reader.GetOrdinal("where");
            int Ordinal_state = reader.GetOrdinal("state");
            int Ordinal_modSyncState = reader.GetOrdinal("modSyncState");
            int Ordinal_serverChangeDate = reader.GetOrdinal("serverChangeDate");
            int Ordinal_order = reader.GetOrdinal("order");

            var subtypeFieldNameAndOrdinal = new List<Tuple<string, int>>();

            while ( reader.Read() )
            {
                var id = reader.GetGuid(Ordinal_id);
                int modSyncState = reader.GetInt32(Ordinal_modSyncState);
                var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(Ordinal_serverChangeDate));
                var row = new BackgroundTableSync_rowdata(id, modSyncState, serverChangeDate);
                // These five reads have no IsDBNull check, so name, tempName, where, state and
                // order must be non-NULL in every row read.
                row.name = reader.GetString(Ordinal_name);
                row.tempName = reader.GetString(Ordinal_tempName);
                row.where = reader.GetString(Ordinal_where);
                row.state = reader.GetInt32(Ordinal_state);
                row.order = reader.GetInt32(Ordinal_order);
                
                
                ret.Add(row);
            }

            return ret;
        }

        protected override string tableName => "[BackgroundTableSync]";

        protected override string tableNameAlias => "[bts]";
        /// <summary>
        /// The [bts] prefix must match tableNameAlias. The list covers exactly the columns that
        /// ReadRows looks up.
        /// </summary>
        protected override string standardColumns => @" [bts].[id], [bts].[name], [bts].[tempName], [bts].[where], [bts].[state], [bts].[modSyncState], [bts].[serverChangeDate], [bts].[order] ";
        protected override bool isSoftDelete => false;
    }
}
