/*
 * Writes and reads rows of the StaffUserRecipientGroup link table, which pairs a staff user with a
 * recipient group. insert and update stamp serverChangeDate from the clock onto the row before
 * sending it. update also moves modSyncState to Changed unless the row is still New. ReadRows maps
 * query results back by the column names that standardColumns selects under the [surg] alias.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Silhouette.Shared;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Extensions;
using NodaTime;

namespace Silhouette.DataAccess.Domain
{
	abstract  class StaffUserRecipientGroup_dataAccess : DataAccessBase<StaffUserRecipientGroup_rowdata> 
	{
		/// <summary>
		/// Defaults to the system clock. Passing a fixed clock makes the serverChangeDate stamps
		/// predictable.
		/// </summary>
		readonly IClock clock;
		public StaffUserRecipientGroup_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
		{	
			this.clock = clock ?? SystemClock.Instance;
		}
		public void insert(StaffUserRecipientGroup_rowdata row)
		{
			// The truncated stamp stays on the row, so the caller sees the stored value after the
			// call.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// This insert does not set modSyncState.
			string commandText = "insert [StaffUserRecipientGroup] (id, [staffUserFk], [recipientGroupFk], [isDeleted], [serverChangeDate]) values(@id, @staffUserFk, @recipientGroupFk, @isDeleted, @serverChangeDate)";
			using (var cmd = this.GetCommand(commandText))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@staffUserFk", DbType.Guid, base.nullForNothing(row.staffUserFk));
				cmd.AddParameterWithValue("@recipientGroupFk", DbType.Guid, base.nullForNothing(row.recipientGroupFk));
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, base.nullForNothing(row.isDeleted));
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());

				this.DoQuery(cmd);
			}
		}


		public void update(StaffUserRecipientGroup_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			string commandText = "update [StaffUserRecipientGroup] set [staffUserFk] = @staffUserFk, [recipientGroupFk] = @recipientGroupFk, [isDeleted] = @isDeleted, [serverChangeDate] = @serverChangeDate, [modSyncState] = @modSyncState  where id = @id";
			using (var cmd = this.GetCommand(commandText))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@staffUserFk", DbType.Guid, base.nullForNothing(row.staffUserFk));
				cmd.AddParameterWithValue("@recipientGroupFk", DbType.Guid, base.nullForNothing(row.recipientGroupFk));
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, base.nullForNothing(row.isDeleted));
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				// New stays New, and every other state is saved as Changed. For example, a row
				// read as Changed is saved as Changed again, and a row still New keeps New even
				// after several updates.
				cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == (int)ModSyncState.New ? (int)ModSyncState.New : (int)ModSyncState.Changed);

				this.DoQuery(cmd);
			}

		}

		/// <summary>
		/// Ordinals are resolved once up front. Every column must be present and non-null, because
		/// the typed getters are used without null checks.
		/// </summary>
		protected override System.Collections.Generic.List<StaffUserRecipientGroup_rowdata> ReadRows(System.Data.IDataReader reader)
		{
			System.Collections.Generic.List<StaffUserRecipientGroup_rowdata> result = new System.Collections.Generic.List<StaffUserRecipientGroup_rowdata>();

			int ord_staffUserFk = reader.GetOrdinal("staffUserFk");
			int ord_id = reader.GetOrdinal("id");
			int ord_recipientGroupFk = reader.GetOrdinal("recipientGroupFk");
			int ord_isDeleted = reader.GetOrdinal("isDeleted");
			int ord_serverChangeDate = reader.GetOrdinal("serverChangeDate");
			int ord_modSyncState = reader.GetOrdinal("modSyncState");

			while (reader.Read())
			{
				Guid id = reader.GetGuid(ord_id);

				int modSyncState = reader.GetInt32(ord_modSyncState);
				Instant serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(ord_serverChangeDate));

				// The identity, sync state and timestamp go through the constructor, and the two
				// keys and isDeleted are set afterwards.
				StaffUserRecipientGroup_rowdata newResult = new StaffUserRecipientGroup_rowdata(id, modSyncState, serverChangeDate);

				{
					newResult.staffUserFk = reader.GetGuid(ord_staffUserFk);
				}
				{
					newResult.recipientGroupFk = reader.GetGuid(ord_recipientGroupFk);
				}
				{
					newResult.isDeleted = reader.GetBoolean(ord_isDeleted);
				}


				result.Add(newResult);
			}
			return result;
		}

		protected override string tableName
		{
			get
			{
				return "[StaffUserRecipientGroup]";
			}
		}

		protected override string tableNameAlias
		{
			get { return "[surg]"; }
		}

		protected override string standardColumns
		{
			// This list must keep the names that ReadRows looks up. Column order does not matter,
			// because ReadRows reads by name and not by position.
			get { return " [surg].[staffUserFk], [surg].[id], [surg].[recipientGroupFk], [surg].[isDeleted], [surg].[serverChangeDate], [surg].[modSyncState] "; }
		}

		protected override bool isSoftDelete
		{
			get
			{
				return true;
			}
		}

	}//End of class StaffUserRecipientGroup_dataAccess
} //End of namespace Silhouette.DataAccess.Domain
