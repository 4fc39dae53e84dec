/*
 * Reads and writes rows of the EmailAttachment table: an attachment string, a created time and an
 * emailFk link, plus isDeleted, serverChangeDate and modSyncState. Insert and update first stamp
 * the row's serverChangeDate from the injected clock, then bind each column as a parameter for
 * DoQuery. ReadRows converts a reader's rows back into EmailAttachment_rowdata. The column names
 * used in ReadRows and in standardColumns must stay in step.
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
	internal abstract class EmailAttachment_dataAccess : DataAccessBase<EmailAttachment_rowdata> {

		#region Constructors

		private readonly NodaTime.IClock clock;

		/// <summary>
		/// Without a clock argument, the current system clock is used.
		/// </summary>
		public EmailAttachment_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) {
			this.clock = (clock ?? SystemClock.Instance);
		}
		#endregion

		#region Methods

		public void insert(EmailAttachment_rowdata row)
		{
			// serverChangeDate is set on the row first, so the value the caller keeps equals the
			// one sent. modSyncState is not part of this insert.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			string sql = "insert [EmailAttachment] (id, [attachment], [created], [emailFk], [isDeleted], [serverChangeDate]) values(@id, @attachment, @created, @emailFk, @isDeleted, @serverChangeDate)";
			
			using (var command = GetCommand(sql)) {
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@attachment", DbType.String, nullForNothing(row.attachment));
				// created comes from the row as given; unlike serverChangeDate, it is not set by
				// this class.
				command.AddParameterWithValue("@created", DbType.DateTime, nullForNothing(row.created));
				command.AddParameterWithValue("@emailFk", DbType.Guid, nullForNothing(row.emailFk));
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				DoQuery(command);
			}
			
		}

		public void update(EmailAttachment_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			string sql = "update [EmailAttachment] set [attachment] = @attachment, [created] = @created, [emailFk] = @emailFk, [isDeleted] = @isDeleted, [serverChangeDate] = @serverChangeDate, [modSyncState] = @modSyncState  where id = @id";
			
			using (var command = GetCommand(sql)) {
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@attachment", DbType.String, nullForNothing(row.attachment));
				command.AddParameterWithValue("@created", DbType.DateTime, nullForNothing(row.created));
				command.AddParameterWithValue("@emailFk", DbType.Guid, nullForNothing(row.emailFk));
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				// Only a New row keeps New, and every other sync state is written as Changed. For
				// example, a row read with Changed is stored as Changed, and so is any other value
				// that is not New.
				command.AddParameterWithValue("@modSyncState", DbType.Int32, (row.modSyncState == (int)ModSyncState.New ? (int)ModSyncState.New : (int)ModSyncState.Changed));
				DoQuery(command);
			}
			
		}

		protected override List<EmailAttachment_rowdata> ReadRows(IDataReader reader)
		{
			var results = new List<EmailAttachment_rowdata>();
			int id_colOrd = reader.GetOrdinal("id");
			// Ordinals are fetched once by name, and all seven must be present in the selected
			// columns.
			int attachment_colOrd = reader.GetOrdinal("attachment");
			int created_colOrd = reader.GetOrdinal("created");
			int emailFk_colOrd = reader.GetOrdinal("emailFk");
			int isDeleted_colOrd = reader.GetOrdinal("isDeleted");
			int serverChangeDate_colOrd = reader.GetOrdinal("serverChangeDate");
			int modSyncState_colOrd = reader.GetOrdinal("modSyncState");
			var foreignTableColumnIndexList = new List<Tuple<String, Int32>>();
			
			while(reader.Read())
			{
				var id = reader.GetGuid(id_colOrd);
				var modSyncState = (ModSyncState)reader.GetInt32(modSyncState_colOrd);
				var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDate_colOrd));
				var isDeleted = reader.GetBoolean(isDeleted_colOrd);
				var row = new EmailAttachment_rowdata(id, (int)modSyncState, serverChangeDate);
				// A database null attachment is skipped, because GetString would throw on it. The
				// row's attachment then keeps whatever value the constructor left.
				if (!reader.IsDBNull(attachment_colOrd)) row.attachment = reader.GetString(attachment_colOrd);
				// created is read through the GetDateTimeUtc reader extension, while
				// serverChangeDate goes through DateHelper.ToInstantFromUtc.
				row.created = reader.GetDateTimeUtc(created_colOrd);
				row.emailFk = reader.GetGuid(emailFk_colOrd);
				row.isDeleted = reader.GetBoolean(isDeleted_colOrd);
				results.Add(row);
			}
			return results;
		}

		#endregion

		#region Concrete

		protected override string tableName { get { return "[EmailAttachment]"; }}
		protected override string tableNameAlias { get { return "[ea]"; }}
		/// <summary>
		/// Every column ReadRows needs is listed here with the [ea] alias. isSoftDelete is true, in
		/// line with the isDeleted column.
		/// </summary>
		protected override string standardColumns { get { return " [ea].[id], [ea].[attachment], [ea].[created], [ea].[emailFk], [ea].[isDeleted], [ea].[serverChangeDate], [ea].[modSyncState] "; }}

		protected override bool isSoftDelete { get { return true; }}
		
		#endregion
	}
}
