/*
 * Reads and writes rows of the EmailStatistics table, which holds two integer counters, emailsSent
 * and systemEvents, keyed by id and stamped with serverChangeDate. Insert and update set
 * serverChangeDate on the row from the clock before binding parameters and calling DoQuery.
 * ReadRows rebuilds EmailStatistics_rowdata objects from a reader. Unlike the other tables, it has
 * no modSyncState or isDeleted column, so neither write touches sync state and isSoftDelete is
 * false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;
using NodaTime;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Domain.RowClasses;

namespace Silhouette.DataAccess.Domain {
	internal abstract class EmailStatistics_dataAccess : DataAccessBase<EmailStatistics_rowdata> {

		#region Constructors

		private readonly NodaTime.IClock clock;

		/// <summary>
		/// A null clock falls back to SystemClock.Instance.
		/// </summary>
		public EmailStatistics_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) {
			this.clock = (clock ?? SystemClock.Instance);
		}
		#endregion

		#region Methods

		public void insert(EmailStatistics_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			string sql = "insert [EmailStatistics] (id, [emailsSent], [systemEvents], [serverChangeDate]) values(@id, @emailsSent, @systemEvents, @serverChangeDate)";
			
			using (var command = GetCommand(sql)) {
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@emailsSent", DbType.Int32, nullForNothing(row.emailsSent));
				command.AddParameterWithValue("@systemEvents", DbType.Int32, nullForNothing(row.systemEvents));
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				DoQuery(command);
			}
			
		}

		public void update(EmailStatistics_rowdata row)
		{
			// The new stamp replaces the row's serverChangeDate before the update, so the caller's
			// object matches the stored value. The update changes only the two counters and the
			// stamp.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			string sql = "update [EmailStatistics] set [emailsSent] = @emailsSent, [systemEvents] = @systemEvents, [serverChangeDate] = @serverChangeDate  where id = @id";
			
			using (var command = GetCommand(sql)) {
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@emailsSent", DbType.Int32, nullForNothing(row.emailsSent));
				command.AddParameterWithValue("@systemEvents", DbType.Int32, nullForNothing(row.systemEvents));
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				DoQuery(command);
			}
			
		}

		protected override List<EmailStatistics_rowdata> ReadRows(IDataReader reader)
		{
			var results = new List<EmailStatistics_rowdata>();
			int id_colOrd = reader.GetOrdinal("id");
			// Only four columns are resolved, and each must be present in standardColumns.
			int emailsSent_colOrd = reader.GetOrdinal("emailsSent");
			int systemEvents_colOrd = reader.GetOrdinal("systemEvents");
			int serverChangeDate_colOrd = reader.GetOrdinal("serverChangeDate");
			var foreignTableColumnIndexList = new List<Tuple<String, Int32>>();
			
			while(reader.Read())
			{
				var id = reader.GetGuid(id_colOrd);
				var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDate_colOrd));
				// This row type's constructor takes only id and serverChangeDate, with no sync
				// state, matching the absent modSyncState column.
				var row = new EmailStatistics_rowdata(id, serverChangeDate);
				row.emailsSent = reader.GetInt32(emailsSent_colOrd);
				row.systemEvents = reader.GetInt32(systemEvents_colOrd);
				results.Add(row);
			}
			return results;
		}

		#endregion

		#region Concrete

		protected override string tableName { get { return "[EmailStatistics]"; }}
		protected override string tableNameAlias { get { return "[es]"; }}
		protected override string standardColumns { get { return " [es].[id], [es].[emailsSent], [es].[systemEvents], [es].[serverChangeDate] "; }}

		/// <summary>
		/// False here, because this table has no isDeleted column.
		/// </summary>
		protected override bool isSoftDelete { get { return false; }}
		
		#endregion
	}
}
