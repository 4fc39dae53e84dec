/*
 * Maps rows of the IntegrationEvent table to IntegrationEvent_rowdata objects. The two select
 * methods build SQL from base-class helpers plus a filter condition, and ReadRows turns each
 * result into rows. insert and update first stamp the row's serverChangeDate from the injected
 * clock, then bind every column as a parameter and run the statement. The overrides at the end
 * give the base class the table name, alias, column list and soft-delete flag. ReadRows relies on
 * that column list naming every column it looks up.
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
	internal abstract class IntegrationEvent_dataAccess : DataAccessBase<IntegrationEvent_rowdata>
	{
		
		/// <summary>
		/// Source of the serverChangeDate stamp written by insert and update. It is set once in the
		/// constructor and is never null afterwards.
		/// </summary>
		private readonly IClock clock;

		/// <summary>
		/// Select all events by status
		/// </summary>
		/// <returns>
		/// The IntegrationEvent_rowdata list.
		/// </returns>
		public IReadOnlyList<IntegrationEvent_rowdata> SelectByStatus(Int32 status, Int32 fetch, DateTime? cutOff, Boolean includeDeleted = false)
		{
			// Holds the filter condition: a row qualifies when its status matches and it has no
			// nextRetryDate, or no cutOff was given, or its nextRetryDate is at or before cutOff.
			// With cutOff 10:00, a row due at 09:30 or with no retry date is returned, but a row
			// due at 10:30 is not. With cutOff null, every row of that status qualifies.
			const string orderByClause = "[status] = @status AND (nextRetryDate IS NULL OR @cutOff IS NULL OR nextRetryDate <= @cutOff)";
			// The row limit reaches the SQL text as fetch.ToString(), together with includeDeleted
			// and the condition.
			var sqlBuilder = GetBasicTopSelect(includeDeleted, orderByClause, fetch.ToString());
			// The creation-order clause is appended after the built select, so the oldest created
			// rows come first.
			var querySql = sqlBuilder + " " + GetGeneralOrderByString();
			using (var command = GetCommand(querySql))
			{
				command.AddParameterWithValue("@status", DbType.Int32, status);
				// cutOff is passed as it stands; the @cutOff IS NULL branch of the condition is
				// what lets a null cutOff skip the retry-date test.
				command.AddParameterWithValue("@cutOff", DbType.DateTime, cutOff);
				command.AddParameterWithValue("@fetch", DbType.Int32, fetch);
				command.AddParameterWithValue("@includeDeleted", DbType.Boolean, includeDeleted);
				return doSelectQuery(command);
			}
		}

		/// <summary>
		/// Select IntegrationEvent_rowdata list by SystemEvent
		/// </summary>
		public List<IntegrationEvent_rowdata> SelectBySystemEvent(Guid systemEventId, Boolean includeDeleted = false)
		{
			// Matches on the systemEventFK column. No ordering clause is appended here, unlike
			// SelectByStatus.
			var orderByClause = "systemEventFK = @systemEventId";
			var querySql = GetStandardSelect(includeDeleted, orderByClause);
			using (var command = GetCommand(querySql))
			{
				command.AddParameterWithValue("@systemEventId", DbType.Guid, systemEventId);
				return doSelectQuery(command);
			}
		}


		protected override string GetGeneralOrderByString()
		{
			return " order by created asc ";
		}

		public IntegrationEvent_dataAccess(IDataAccess dataAccess, IClock? clock = null) : base(dataAccess)
		{
			// Without a supplied clock the system clock is used; passing a fixed IClock makes the
			// stamped serverChangeDate predictable.
			this.clock = clock ?? NodaTime.SystemClock.Instance;
		}

		/// <summary>
		/// Persist new row
		/// </summary>
		public void insert(IntegrationEvent_rowdata row)
		{
			// The stamp is written back onto the caller's row before the SQL runs, so after the
			// call the row holds the value that was stored.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			
			const string sql = "insert [IntegrationEvent] (id, [eventData], [eventType], [created], [systemEventFk], [status], [isDeleted], [serverChangeDate], [retryFrequency], [nextRetryDate], [lastRetryDate]) values(@id, @eventData, @eventType, @created, @systemEventFk, @status, @isDeleted, @serverChangeDate, @retryFrequency, @nextRetryDate, @lastRetryDate)";
			
			using (var command = GetCommand(sql))
			{
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@eventData", DbType.String, nullForNothing(row.eventData));
				command.AddParameterWithValue("@eventType", DbType.Int32, nullForNothing(row.eventType));
				command.AddParameterWithValue("@created", DbType.DateTime, nullForNothing(row.created));
				command.AddParameterWithValue("@systemEventFk", DbType.Guid, nullForNothing(row.systemEventFk));
				command.AddParameterWithValue("@status", DbType.Int32, nullForNothing(row.status));
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				// Bound directly rather than through nullForNothing, since it was just set. It is
				// converted to a UTC DateTime, the form ReadRows assumes when reading it back.
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@retryFrequency", DbType.Int32, nullForNothing(row.retryFrequency));
				command.AddParameterWithValue("@nextRetryDate", DbType.DateTime, nullForNothing(row.nextRetryDate));
				command.AddParameterWithValue("@lastRetryDate", DbType.DateTime, nullForNothing(row.lastRetryDate));
				DoQuery(command);
			}
		}

		/// <summary>
		/// Update existing row
		/// </summary>
		public void update(IntegrationEvent_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			
			// Every column but id is overwritten from the row; id only selects which row changes.
			const string sql = "update [IntegrationEvent] set [eventData] = @eventData, [eventType] = @eventType, [created] = @created, [systemEventFk] = @systemEventFk, [status] = @status, [isDeleted] = @isDeleted, [serverChangeDate] = @serverChangeDate, [retryFrequency] = @retryFrequency, [nextRetryDate] = @nextRetryDate, [lastRetryDate] = @lastRetryDate  where id = @id";
			
			using (var command = GetCommand(sql))
			{
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@eventData", DbType.String, nullForNothing(row.eventData));
				command.AddParameterWithValue("@eventType", DbType.Int32, nullForNothing(row.eventType));
				command.AddParameterWithValue("@created", DbType.DateTime, nullForNothing(row.created));
				command.AddParameterWithValue("@systemEventFk", DbType.Guid, nullForNothing(row.systemEventFk));
				command.AddParameterWithValue("@status", DbType.Int32, nullForNothing(row.status));
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@retryFrequency", DbType.Int32, nullForNothing(row.retryFrequency));
				command.AddParameterWithValue("@nextRetryDate", DbType.DateTime, nullForNothing(row.nextRetryDate));
				command.AddParameterWithValue("@lastRetryDate", DbType.DateTime, nullForNothing(row.lastRetryDate));
				DoQuery(command);
			}
		}




		/// <summary>
		/// Read IntegrationEvent_rowdata list from a query
		/// </summary>
		protected override List<IntegrationEvent_rowdata> ReadRows(IDataReader reader)
		{
            var results = new List<IntegrationEvent_rowdata>();
			// Ordinals are looked up once before the loop so each row is read by index. GetOrdinal
			// fails if the query did not return a column of that name, so all eleven must be
			// selected.
			var idOrdinal = reader.GetOrdinal("id");
			var eventDataOrdinal = reader.GetOrdinal("eventData");
			var eventTypeOrdinal = reader.GetOrdinal("eventType");
			var createdOrdinal = reader.GetOrdinal("created");
			var systemEventFkOrdinal = reader.GetOrdinal("systemEventFk");
			var statusOrdinal = reader.GetOrdinal("status");
			var isDeletedOrdinal = reader.GetOrdinal("isDeleted");
			var serverChangeDateOrdinal = reader.GetOrdinal("serverChangeDate");
			var retryFrequencyOrdinal = reader.GetOrdinal("retryFrequency");
			var nextRetryDateOrdinal = reader.GetOrdinal("nextRetryDate");
			var lastRetryDateOrdinal = reader.GetOrdinal("lastRetryDate");


			while (reader.Read())
			{
			    var idVar = reader.GetGuid(idOrdinal);
			    // id and serverChangeDate go to the constructor. The stored DateTime is treated as
			    // UTC, matching the ToDateTimeUtc conversion used on write.
			    var serverChangeDateVar = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDateOrdinal));

				var row = new IntegrationEvent_rowdata(idVar, serverChangeDateVar);
				
				// eventData through isDeleted are read without a null check, so these columns are
				// expected to hold values; a NULL in any of them makes the typed getter throw.
				row.eventData = reader.GetString(eventDataOrdinal);
				row.eventType = reader.GetInt32(eventTypeOrdinal);
				row.created = reader.GetDateTimeUtc(createdOrdinal);
				row.systemEventFk = reader.GetGuid(systemEventFkOrdinal);
				row.status = reader.GetInt32(statusOrdinal);
				row.isDeleted = reader.GetBoolean(isDeletedOrdinal);
				// The three retry columns may be NULL and then map to null. IsDBNull must be
				// tested first because the typed getters do not return null.
				if (reader.IsDBNull(retryFrequencyOrdinal))
				{
					row.retryFrequency = null;
				}
				else
				{
					row.retryFrequency = reader.GetInt32(retryFrequencyOrdinal);
				}
				if (reader.IsDBNull(nextRetryDateOrdinal))
				{
					row.nextRetryDate = null;
				}
				else
				{
					row.nextRetryDate = reader.GetDateTimeUtc(nextRetryDateOrdinal);
				}
				if (reader.IsDBNull(lastRetryDateOrdinal))
				{
					row.lastRetryDate = null;
				}
				else
				{
					row.lastRetryDate = reader.GetDateTimeUtc(lastRetryDateOrdinal);
				}


				results.Add(row);
			}

			return results;
		}


		protected override string tableName => "[IntegrationEvent]";
		protected override string tableNameAlias => "[ie]";
		/// <summary>
		/// Lists each column ReadRows looks up, under the [ie] alias. A column read in ReadRows but
		/// missing here makes every select fail.
		/// </summary>
		protected override string standardColumns => " [ie].[id], [ie].[eventData], [ie].[eventType], [ie].[created], [ie].[systemEventFk], [ie].[status], [ie].[isDeleted], [ie].[serverChangeDate], [ie].[retryFrequency], [ie].[nextRetryDate], [ie].[lastRetryDate] ";
		/// <summary>
		/// True for this table, which carries the isDeleted column that insert and update write.
		/// </summary>
		protected override bool isSoftDelete => true;
	}
}
