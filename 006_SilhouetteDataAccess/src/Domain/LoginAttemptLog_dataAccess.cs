/*
 * Maps rows of the LoginAttemptLog table to LoginAttemptLog_rowdata objects. It also provides a
 * count of distinct staff users for a client over a time range. insert and update stamp
 * serverChangeDate from the injected clock before binding the columns. ReadRows rebuilds rows from
 * any select whose columns match standardColumns. This table is not soft-deleted, and
 * standardColumns has no isDeleted column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Dapper;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;
using NodaTime;
// ReSharper disable CheckNamespace
// ReSharper disable RedundantUsingDirective

namespace Silhouette.DataAccess.Domain
{
	internal abstract class LoginAttemptLog_dataAccess : DataAccessBase<LoginAttemptLog_rowdata>
	{
		
		/// <summary>
		/// Supplies the serverChangeDate stamp; it falls back to the system clock when none is
		/// passed.
		/// </summary>
		private readonly IClock clock;

		protected override string GetGeneralOrderByString()
		{
			// Newest attempts come first.
			return " order by dateOccurred desc";
		}

		/// <summary>
		/// Counts the distinct user logins.
		/// </summary>
		/// <param name="from">The from.</param>
		/// <param name="to">To.</param>
		/// <returns></returns>
		public int CountDistinctUserLoginsByClient(string client, Instant from, Instant to)
		{
			// Counts distinct staffUserFk values among rows for the client with reason 99 whose
			// dateOccurred lies in the half-open range from..to. With from at midnight and to at
			// the next midnight, an attempt exactly at the second midnight is excluded and falls
			// into the next day's range instead. A user with several matching rows counts once.
			var sqlString = GetDistinctCount("staffUserFk", "clientId = @Client AND reason = 99 AND dateOccurred >= @From AND dateOccurred < @To");
			using (var command = GetCommand(sqlString))
			{
				command.AddParameterWithValue("@Client", DbType.String, client);
				command.AddParameterWithValue("@From", DbType.DateTime, from.ToDateTimeUtc());
				command.AddParameterWithValue("@To", DbType.DateTime, to.ToDateTimeUtc());
				// The scalar result is unboxed straight to int, so the query must return an Int32
				// value.
				return (int) DoScalarQuery(command);
			}
		}

		public LoginAttemptLog_dataAccess(IDataAccess dataAccess, IClock? clock = null) : base(dataAccess)
		{
			// A fixed IClock can be supplied to make the stamped time predictable.
			this.clock = clock ?? NodaTime.SystemClock.Instance;
		}

		/// <summary>
		/// Persist new row
		/// </summary>
		public void insert(LoginAttemptLog_rowdata row)
		{
			// Stamped onto the caller's row before the SQL runs, so the row keeps the value
			// written.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			
			const string sql = "insert [LoginAttemptLog] (id, [staffUserFk], [login], [dateOccurred], [reason], [serverChangeDate], [clientId], [provider]) values(@id, @staffUserFk, @login, @dateOccurred, @reason, @serverChangeDate, @clientId, @provider)";
			
			using (var command = GetCommand(sql))
			{
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@staffUserFk", DbType.Guid, nullForNothing(row.staffUserFk));
				command.AddParameterWithValue("@login", DbType.String, nullForNothing(row.login));
				command.AddParameterWithValue("@dateOccurred", DbType.DateTime, nullForNothing(row.dateOccurred));
				command.AddParameterWithValue("@reason", DbType.Int32, nullForNothing(row.reason));
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@clientId", DbType.String, nullForNothing(row.clientId));
				command.AddParameterWithValue("@provider", DbType.String, nullForNothing(row.provider));
				DoQuery(command);
			}
		}

		/// <summary>
		/// Update existing row
		/// </summary>
		public void update(LoginAttemptLog_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			
			// Unlike insert, this statement also sets modSyncState; id only selects the row to
			// change.
			const string sql = "update [LoginAttemptLog] set [staffUserFk] = @staffUserFk, [login] = @login, [dateOccurred] = @dateOccurred, [reason] = @reason, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [clientId] = @clientId, [provider] = @provider  where id = @id";
			
			using (var command = GetCommand(sql))
			{
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@staffUserFk", DbType.Guid, nullForNothing(row.staffUserFk));
				command.AddParameterWithValue("@login", DbType.String, nullForNothing(row.login));
				command.AddParameterWithValue("@dateOccurred", DbType.DateTime, nullForNothing(row.dateOccurred));
				command.AddParameterWithValue("@reason", DbType.Int32, nullForNothing(row.reason));
				// Only 2 is kept as it is; every other value is written as 1. For example, 0 or 3
				// become 1, and 2 stays 2.
				command.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@clientId", DbType.String, nullForNothing(row.clientId));
				command.AddParameterWithValue("@provider", DbType.String, nullForNothing(row.provider));
				DoQuery(command);
			}
		}




		/// <summary>
		/// Read LoginAttemptLog_rowdata list from a query
		/// </summary>
		protected override List<LoginAttemptLog_rowdata> ReadRows(IDataReader reader)
		{
            var results = new List<LoginAttemptLog_rowdata>();
			// Looked up once before the loop. GetOrdinal fails if any of these nine columns is
			// absent from the result, so the select must include them all.
			var idOrdinal = reader.GetOrdinal("id");
			var staffUserFkOrdinal = reader.GetOrdinal("staffUserFk");
			var loginOrdinal = reader.GetOrdinal("login");
			var dateOccurredOrdinal = reader.GetOrdinal("dateOccurred");
			var reasonOrdinal = reader.GetOrdinal("reason");
			var modSyncStateOrdinal = reader.GetOrdinal("modSyncState");
			var serverChangeDateOrdinal = reader.GetOrdinal("serverChangeDate");
			var clientIdOrdinal = reader.GetOrdinal("clientId");
			var providerOrdinal = reader.GetOrdinal("provider");


			while (reader.Read())
			{
			    var idVar = reader.GetGuid(idOrdinal);
			    var modSyncStateVar = reader.GetInt32(modSyncStateOrdinal);
			    // modSyncState and serverChangeDate are passed to the constructor with id.
			    // serverChangeDate is treated as UTC, as written by ToDateTimeUtc.
			    var serverChangeDateVar = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDateOrdinal));


				var row = new LoginAttemptLog_rowdata(idVar, modSyncStateVar, serverChangeDateVar);
				// staffUserFk, clientId and provider may be NULL and are null-checked. login,
				// dateOccurred and reason are read directly, so they must hold values.
				if (reader.IsDBNull(staffUserFkOrdinal))
				{
					row.staffUserFk = null;
				}
				else
				{
					row.staffUserFk = reader.GetGuid(staffUserFkOrdinal);
				}
				row.login = reader.GetString(loginOrdinal);
				row.dateOccurred = reader.GetDateTimeUtc(dateOccurredOrdinal);
				row.reason = reader.GetInt32(reasonOrdinal);
				if (reader.IsDBNull(clientIdOrdinal))
				{
					row.clientId = null;
				}
				else
				{
					row.clientId = reader.GetString(clientIdOrdinal);
				}
				if (reader.IsDBNull(providerOrdinal))
				{
					row.provider = null;
				}
				else
				{
					row.provider = reader.GetString(providerOrdinal);
				}


				results.Add(row);
			}

			return results;
		}


		protected override string tableName => "[LoginAttemptLog]";
		protected override string tableNameAlias => "[lal]";
		/// <summary>
		/// Must contain every column ReadRows looks up, under the [lal] alias.
		/// </summary>
		protected override string standardColumns => " [lal].[id], [lal].[staffUserFk], [lal].[login], [lal].[dateOccurred], [lal].[reason], [lal].[modSyncState], [lal].[serverChangeDate], [lal].[clientId], [lal].[provider] ";
		/// <summary>
		/// False here; this table has no isDeleted column.
		/// </summary>
		protected override bool isSoftDelete => false;
	}
}
