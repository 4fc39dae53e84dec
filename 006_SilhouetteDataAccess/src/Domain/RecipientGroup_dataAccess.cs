using System;
using System.Collections.Generic;
using System.Data;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using NodaTime;

namespace Silhouette.DataAccess.Domain
{
	/// <summary>
	/// This is an abstract class that should be sub-classed to create methods for performing
	/// queries against the RecipientGroup table.<br />
	/// Do not edit RecipientGroup_dataAccess.cs as it will be overwritten.<br />
	/// Edit the partial class RecipientGroup_dataAccess instead,
	/// add new methods in the file DataAccess/RecipientGroup_dataAccess.cs.
	/// </summary>
	internal abstract class RecipientGroup_dataAccess : DataAccessBase<RecipientGroup_rowdata>
	{
		private readonly IClock clock;

		public RecipientGroup_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
		{
			this.clock = clock ?? NodaTime.SystemClock.Instance;
		}

		public void insert(RecipientGroup_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			var query = "insert [RecipientGroup] (id, [name], [description], [isDeleted], [serverChangeDate]) values(@id, @name, @description, @isDeleted, @serverChangeDate)";

			using (var cmd = GetCommand(query))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
				cmd.AddParameterWithValue("@description", DbType.String, nullForNothing(row.description));
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				DoQuery(cmd);
			}
		}

		public void update(RecipientGroup_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			var query = "update [RecipientGroup] set [name] = @name, [description] = @description, [isDeleted] = @isDeleted, [serverChangeDate] = @serverChangeDate, [modSyncState] = @modSyncState  where id = @id";

			using (var cmd = GetCommand(query))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
				cmd.AddParameterWithValue("@description", DbType.String, nullForNothing(row.description));
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
				DoQuery(cmd);
			}
		}

		protected override List<RecipientGroup_rowdata> ReadRows(IDataReader reader)
		{
			var rows = new List<RecipientGroup_rowdata>();

			var idOrdinal = reader.GetOrdinal("id");
			var nameOrdinal = reader.GetOrdinal("name");
			var descriptionOrdinal = reader.GetOrdinal("description");
			var isDeletedOrdinal = reader.GetOrdinal("isDeleted");
			var serverChangeDateOrdinal = reader.GetOrdinal("serverChangeDate");
			var modSyncStateOrdinal = reader.GetOrdinal("modSyncState");

			while (reader.Read())
			{
				var id = reader.GetGuid(idOrdinal);
				var modSyncState = reader.GetInt32(modSyncStateOrdinal);
				var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDateOrdinal));

				var row = new RecipientGroup_rowdata(id, modSyncState, serverChangeDate);
				row.name = reader.GetString(nameOrdinal);
				row.description = reader.GetString(descriptionOrdinal);
				row.isDeleted = reader.GetBoolean(isDeletedOrdinal);
				rows.Add(row);
			}

			return rows;
		}

		protected override string tableName
		{
			get { return "[RecipientGroup]"; }
		}

		protected override string tableNameAlias
		{
			get { return "[rg]"; }
		}

		protected override string standardColumns
		{
			get { return " [rg].[id], [rg].[name], [rg].[description], [rg].[isDeleted], [rg].[serverChangeDate], [rg].[modSyncState] "; }
		}

		protected override bool isSoftDelete
		{
			get { return true; }
		}
	}
}
