/*
 * Saves and loads DefaultUnitFilter rows, each tied to a user through userFk and holding a units
 * string, an ApplyShortlistFilter flag and an optional dateOfBirth. GetByUserId builds a select
 * filtered on userFk and passes it to doSelectOneQuery, so callers can fetch a user's filter
 * without knowing its id. insert and update stamp serverChangeDate from the clock, bind parameters
 * and run DoQuery, and update also sets modSyncState to New or Changed. ReadRows maps results back
 * using the columns named in standardColumns.
 */
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;
using Silhouette.Licensing;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Silhouette.DataAccess.Domain
{
	abstract class DefaultUnitFilter_dataAccess : DataAccessBase<DefaultUnitFilter_rowdata>
	{
		/// <summary>
		/// Supplies serverChangeDate for each insert and update, and falls back to the system clock
		/// when none is given.
		/// </summary>
		private readonly NodaTime.IClock clock;

		#region getByXXX() (result set with 0 or 1 rows)
		public DefaultUnitFilter_rowdata GetByUserId(Guid userId)
		{
			// The condition is built from tableNameAlias, giving "[duf].userFk = @userFk". Only
			// the parameter name enters the SQL text, and the Guid itself is bound below.
			var sql = GetStandardSelect(false, tableNameAlias + ".userFk = @userFk");
			using (var cmd = GetCommand(sql))
			{
				cmd.AddParameterWithValue("@userFk", DbType.Guid, userId);
				return doSelectOneQuery(cmd);
			}
		}

		#endregion

		public DefaultUnitFilter_dataAccess(IDataAccess dataAccess, NodaTime.IClock clock = null) : base(dataAccess)
		{
			this.clock = clock ?? NodaTime.SystemClock.Instance;
		}

		public void insert(DefaultUnitFilter_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// modSyncState is left out of the insert, so the database decides its starting value.
			// Only update writes it.
			const string statement = "insert [DefaultUnitFilter] (id, [userFk], [units], [serverChangeDate], [isDeleted], [ApplyShortlistFilter], [dateOfBirth]) values(@id, @userFk, @units, @serverChangeDate, @isDeleted, @ApplyShortlistFilter, @dateOfBirth)";
			using (var cmd = GetCommand(statement))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@userFk", DbType.Guid, nullForNothing(row.userFk));
				cmd.AddParameterWithValue("@units", DbType.String, nullForNothing(row.units));
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				cmd.AddParameterWithValue("@ApplyShortlistFilter", DbType.Boolean, nullForNothing(row.ApplyShortlistFilter));
				// dateOfBirth is optional, and ReadRows maps a NULL in this column back to a null
				// DateTime?.
				cmd.AddParameterWithValue("@dateOfBirth", DbType.DateTime, nullForNothing(row.dateOfBirth));
				DoQuery(cmd);
			}
		}

		public void update(DefaultUnitFilter_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			const string statement = "update [DefaultUnitFilter] set [userFk] = @userFk, [units] = @units, [serverChangeDate] = @serverChangeDate, [modSyncState] = @modSyncState, [isDeleted] = @isDeleted, [ApplyShortlistFilter] = @ApplyShortlistFilter, [dateOfBirth] = @dateOfBirth  where id = @id";
			using (var cmd = GetCommand(statement))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@userFk", DbType.Guid, nullForNothing(row.userFk));
				cmd.AddParameterWithValue("@units", DbType.String, nullForNothing(row.units));
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				// New is kept as it is, and every other value is written as Changed. After any
				// update the column holds one of those two states.
				cmd.AddParameterWithValue("@modSyncState", DbType.Int32, (row.modSyncState == (int)ModSyncState.New ? (int)ModSyncState.New : (int)ModSyncState.Changed));
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				cmd.AddParameterWithValue("@ApplyShortlistFilter", DbType.Boolean, nullForNothing(row.ApplyShortlistFilter));
				cmd.AddParameterWithValue("@dateOfBirth", DbType.DateTime, nullForNothing(row.dateOfBirth));
				DoQuery(cmd);
				
			}
		}

		protected override List<DefaultUnitFilter_rowdata> ReadRows(IDataReader reader)
		{
			var answers = new List<DefaultUnitFilter_rowdata>();
			// Resolved once before the loop. Every name here must appear in standardColumns, or
			// GetOrdinal fails.
			int idOrdinal = reader.GetOrdinal("id");
			int userFkOrdinal = reader.GetOrdinal("userFk");
			int unitsOrdinal = reader.GetOrdinal("units");
			int serverChangeDateOrdinal = reader.GetOrdinal("serverChangeDate");
			int modSyncStateOrdinal = reader.GetOrdinal("modSyncState");
			int isDeletedOrdinal = reader.GetOrdinal("isDeleted");
			int ApplyShortlistFilterOrdinal = reader.GetOrdinal("ApplyShortlistFilter");
			int dateOfBirthOrdinal = reader.GetOrdinal("dateOfBirth");
			var nullOrdinals = new List<Tuple<string, int>>(){
};
			while (reader.Read())
			{
				var id = reader.GetGuid(idOrdinal);
				var modSyncState = reader.GetInt32(modSyncStateOrdinal);
				var serverChangeDate = reader.GetDateTime(serverChangeDateOrdinal).ToInstantFromUtc();
				var isDeleted = reader.GetBoolean(isDeletedOrdinal);

				var answer = new DefaultUnitFilter_rowdata(id, modSyncState, serverChangeDate)
				{
					userFk = reader.GetGuid(userFkOrdinal),
					units = reader.GetString(unitsOrdinal),
					isDeleted = reader.GetBoolean(isDeletedOrdinal),
					ApplyShortlistFilter = reader.GetBoolean(ApplyShortlistFilterOrdinal),
					dateOfBirth = reader.IsDBNull(dateOfBirthOrdinal) ? (DateTime?) null : reader.GetDateTimeUtc(dateOfBirthOrdinal),
				};
				answers.Add(answer);

			}
			return answers;
		}

		protected override string tableName
		{
			get { return "[DefaultUnitFilter]"; }
		}

		protected override string tableNameAlias
		{
			get { return "[duf]"; }
		}

		protected override string standardColumns
		{
			// Padded with spaces so it can be concatenated into SQL unchanged, and qualified with
			// "[duf]" to match tableNameAlias.
			get { return " [duf].[id], [duf].[userFk], [duf].[units], [duf].[serverChangeDate], [duf].[modSyncState], [duf].[isDeleted], [duf].[ApplyShortlistFilter], [duf].[dateOfBirth] "; }
		}

		protected override bool isSoftDelete
		{
			get { return true; }
		}
	}
}
