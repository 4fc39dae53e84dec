/*
 * Maps four tables (EnvironmentVariable, ExternalAuthenticationProviderAccessGroupKey,
 * ExternalAuthenticationProviderRoleKey and ExternalAuthenticationProvider) onto row objects and
 * back. Each abstract class plugs into DataAccessBase by supplying the table name, its alias, the
 * standard column list, a soft-delete flag and a ReadRows that turns a data reader into row
 * objects. Their insert and update methods build parameterized SQL and run it through GetCommand
 * and DoQuery. Before either write, the class stamps the row's serverChangeDate from its clock, so
 * the caller's row object carries the time that was sent. Only update writes modSyncState, and it
 * turns any value other than 2 into 1.
 */
using JetBrains.Annotations;
using NodaTime;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using System;
using System.Collections.Generic;
using System.Data;
using Silhouette.DataAccess.Extensions;
using Silhouette.TokenService.DataAccess;

namespace Silhouette.DataAccess.Domain
{
	#region EnvironmentVariable

	/// <summary>
	/// Abstract data access for a table with no isDeleted column, so rows carry only name and value
	/// besides the shared id, modSyncState and serverChangeDate.
	/// </summary>
	internal abstract class EnvironmentVariable_dataAccess : DataAccessBase<EnvironmentVariable_rowdata>
	{
		/// <summary>
		/// Looks up each column's ordinal once before the loop, then reads every row. id,
		/// modSyncState and serverChangeDate go through the row constructor and the rest through
		/// the initializer. GetOrdinal works by name, so these names must match the columns the
		/// select returns, as listed in standardColumns.
		/// </summary>
		protected override List<EnvironmentVariable_rowdata> ReadRows(IDataReader reader)
		{
			var result = new List<EnvironmentVariable_rowdata>();
			var iId = reader.GetOrdinal("id");
			var iName = reader.GetOrdinal("name");
			var iValue = reader.GetOrdinal("value");
			var iModSyncState = reader.GetOrdinal("modSyncState");
			var iServerChangeDate = reader.GetOrdinal("serverChangeDate");

			while (reader.Read())
			{
				var identifier = reader.GetGuid(iId);
				var mod_sync_state = reader.GetInt32(iModSyncState);
				// The stored DateTime is converted to an Instant by DateHelper.ToInstantFromUtc;
				// writes go the other way with ToDateTimeUtc.
				var server_change_date = DateHelper.ToInstantFromUtc(reader.GetDateTime(iServerChangeDate));
				var row = new EnvironmentVariable_rowdata(identifier, mod_sync_state, server_change_date)
				{
					name = reader.GetString(iName), 
					value = reader.GetString(iValue), 
				};
				result.Add(row);
			}

			return result;
		}

		/// <summary>
		/// Source of the time that insert and update stamp onto rows; it is never null after
		/// construction.
		/// </summary>
		private readonly IClock clock;

		protected override string tableName => "[EnvironmentVariable]";

		protected override string tableNameAlias => "[ev]";

		/// <summary>
		/// Every column is qualified with the [ev] alias returned by tableNameAlias, so a change to
		/// the alias must be made in both places.
		/// </summary>
		protected override string standardColumns => " [ev].[id], [ev].[name], [ev].[value], [ev].[modSyncState], [ev].[serverChangeDate] ";


		/// <summary>
		/// This table has no isDeleted column, unlike the other three tables here, which all return
		/// true.
		/// </summary>
		protected override bool isSoftDelete => false;

		/// <summary>
		/// A null clock falls back to SystemClock.Instance. Passing one lets the caller control the
		/// time that gets stamped.
		/// </summary>
		public EnvironmentVariable_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
		{
			this.clock = clock ?? SystemClock.Instance;
		}

		public void insert(EnvironmentVariable_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			var q = "insert [EnvironmentVariable] (id, [name], [value], [serverChangeDate]) values(@id, @name, @value, @serverChangeDate)";

			// using var disposes the command when the method returns, after DoQuery has run.
			using var cmd = GetCommand(q);

			cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
			cmd.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
			cmd.AddParameterWithValue("@value", DbType.String, nullForNothing(row.value));
			// ToDateTimeUtc turns the Instant into a UTC DateTime for the DbType.DateTime
			// parameter.
			cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());

			DoQuery(cmd);
		} // insert()

		/// <summary>
		/// Overwrites name, value, modSyncState and serverChangeDate of the row whose id matches,
		/// and never changes the id itself. serverChangeDate is re-stamped even when no other field
		/// differs.
		/// </summary>
		public void update(EnvironmentVariable_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// Update
			var q = "update [EnvironmentVariable] set [name] = @name, [value] = @value, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate " + " where id = @id";

			using var cmd = GetCommand(q);

			cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
			cmd.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
			cmd.AddParameterWithValue("@value", DbType.String, nullForNothing(row.value));
			// Only 2 is kept as is, and any other state, such as 0 or 3, is written as 1. For
			// example, a row read with modSyncState 0 and passed back to update is stored with 1.
			cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
			cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());

			DoQuery(cmd);
		}
	}

	#endregion

	#region ExternalAuthenticationProviderAccessGroupKey

	/// <summary>
	/// Abstract data access for a soft-deletable table with two Guid foreign keys
	/// (externalAuthenticationProviderFk, accessGroupFk) and a string key.
	/// </summary>
	internal abstract class ExternalAuthenticationProviderAccessGroupKey_dataAccess : DataAccessBase<ExternalAuthenticationProviderAccessGroupKey_rowdata>
	{
		/// <summary>
		/// Follows the same ordinal-then-loop pattern, adding the two Guid columns, key and
		/// isDeleted. isDeleted is copied into the row, so any deleted rows a query returns arrive
		/// with the flag set and are not dropped here.
		/// </summary>
		protected override List<ExternalAuthenticationProviderAccessGroupKey_rowdata> ReadRows(IDataReader reader)
		{
			var result = new List<ExternalAuthenticationProviderAccessGroupKey_rowdata>();
			var iId = reader.GetOrdinal("id");
			var iExternalAuthenticationProviderFk = reader.GetOrdinal("externalAuthenticationProviderFk");
			var iAccessGroupFk = reader.GetOrdinal("accessGroupFk");
			var iKey = reader.GetOrdinal("key");
			var iModSyncState = reader.GetOrdinal("modSyncState");
			var iServerChangeDate = reader.GetOrdinal("serverChangeDate");
			var iIsDeleted = reader.GetOrdinal("isDeleted");

			while (reader.Read())
			{
				var identifier = reader.GetGuid(iId);
				var mod_sync_state = reader.GetInt32(iModSyncState);
				var server_change_date = DateHelper.ToInstantFromUtc(reader.GetDateTime(iServerChangeDate));
				var row = new ExternalAuthenticationProviderAccessGroupKey_rowdata(identifier, mod_sync_state, server_change_date)
				{
					externalAuthenticationProviderFk = reader.GetGuid(iExternalAuthenticationProviderFk), 
					accessGroupFk = reader.GetGuid(iAccessGroupFk), 
					key = reader.GetString(iKey), 
					isDeleted = reader.GetBoolean(iIsDeleted), 
				};
				result.Add(row);
			}

			return result;
		}

		public IReadOnlyList<ExternalAuthenticationProviderAccessGroupKey_rowdata> GetByAccessGroup(System.Guid accessGroupId)
		{
			var q = GetStandardSelect(false, "accessGroupFk = @AccessGroupId");
			using var cmd = GetCommand(q);
			cmd.AddParameterWithValue("@AccessGroupId", DbType.Guid, accessGroupId);
			return doSelectQuery(cmd);
		}

		private readonly IClock clock;

		protected override string tableName => "[ExternalAuthenticationProviderAccessGroupKey]";

		protected override string tableNameAlias => "[eapagk]";

		/// <summary>
		/// The [eapagk] prefix must stay in step with tableNameAlias.
		/// </summary>
		protected override string standardColumns => " [eapagk].[id], [eapagk].[externalAuthenticationProviderFk], [eapagk].[accessGroupFk], [eapagk].[key], [eapagk].[modSyncState], [eapagk].[serverChangeDate], [eapagk].[isDeleted] ";


		/// <summary>
		/// isDeleted is a real column here, and both insert and update write it, so a row can be
		/// marked deleted by updating it with isDeleted set.
		/// </summary>
		protected override bool isSoftDelete => true;

		public ExternalAuthenticationProviderAccessGroupKey_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
		{
			this.clock = clock ?? SystemClock.Instance;
		}

		/// <summary>
		/// Sends isDeleted from the row, so a row can be inserted already marked deleted.
		/// modSyncState is again left out of the insert.
		/// </summary>
		public void insert(ExternalAuthenticationProviderAccessGroupKey_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			var q = "insert [ExternalAuthenticationProviderAccessGroupKey] (id, [externalAuthenticationProviderFk], [accessGroupFk], [key], [serverChangeDate], [isDeleted]) values(@id, @externalAuthenticationProviderFk, @accessGroupFk, @key, @serverChangeDate, @isDeleted)";

			using var cmd = GetCommand(q);

			cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
			cmd.AddParameterWithValue("@externalAuthenticationProviderFk", DbType.Guid, nullForNothing(row.externalAuthenticationProviderFk));
			cmd.AddParameterWithValue("@accessGroupFk", DbType.Guid, nullForNothing(row.accessGroupFk));
			cmd.AddParameterWithValue("@key", DbType.String, nullForNothing(row.key));
			cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
			cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));

			DoQuery(cmd);
		} // insert()

		public void update(ExternalAuthenticationProviderAccessGroupKey_rowdata row)
		{
			// The stamp is set before the command runs, so if DoQuery throws, the row already
			// holds the new serverChangeDate even though nothing was stored.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// Update
			var q = "update [ExternalAuthenticationProviderAccessGroupKey] set [externalAuthenticationProviderFk] = @externalAuthenticationProviderFk, [accessGroupFk] = @accessGroupFk, [key] = @key, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted " + " where id = @id";

			using var cmd = GetCommand(q);

			cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
			cmd.AddParameterWithValue("@externalAuthenticationProviderFk", DbType.Guid, nullForNothing(row.externalAuthenticationProviderFk));
			cmd.AddParameterWithValue("@accessGroupFk", DbType.Guid, nullForNothing(row.accessGroupFk));
			cmd.AddParameterWithValue("@key", DbType.String, nullForNothing(row.key));
			// 2 stays 2 and every other value becomes 1, the same as in the EnvironmentVariable
			// update.
			cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
			cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
			cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));

			DoQuery(cmd);
		}
	}

	#endregion

	#region ExternalAuthenticationProviderRoleKey

	/// <summary>
	/// Abstract data access shaped like the access-group key table, with roleFk in place of
	/// accessGroupFk. Unlike that class, it has no lookup method of its own.
	/// </summary>
	internal abstract class ExternalAuthenticationProviderRoleKey_dataAccess : DataAccessBase<ExternalAuthenticationProviderRoleKey_rowdata>
	{
		/// <summary>
		/// Reads roleFk where the access-group reader reads accessGroupFk. The ordinal lookup and
		/// per-row steps are otherwise the same.
		/// </summary>
		protected override List<ExternalAuthenticationProviderRoleKey_rowdata> ReadRows(IDataReader reader)
		{
			var result = new List<ExternalAuthenticationProviderRoleKey_rowdata>();
			var iId = reader.GetOrdinal("id");
			var iExternalAuthenticationProviderFk = reader.GetOrdinal("externalAuthenticationProviderFk");
			var iRoleFk = reader.GetOrdinal("roleFk");
			var iKey = reader.GetOrdinal("key");
			var iModSyncState = reader.GetOrdinal("modSyncState");
			var iServerChangeDate = reader.GetOrdinal("serverChangeDate");
			var iIsDeleted = reader.GetOrdinal("isDeleted");

			while (reader.Read())
			{
				var identifier = reader.GetGuid(iId);
				var mod_sync_state = reader.GetInt32(iModSyncState);
				var server_change_date = DateHelper.ToInstantFromUtc(reader.GetDateTime(iServerChangeDate));
				var row = new ExternalAuthenticationProviderRoleKey_rowdata(identifier, mod_sync_state, server_change_date)
				{
					externalAuthenticationProviderFk = reader.GetGuid(iExternalAuthenticationProviderFk), 
					roleFk = reader.GetGuid(iRoleFk), 
					key = reader.GetString(iKey), 
					isDeleted = reader.GetBoolean(iIsDeleted), 
				};
				result.Add(row);
			}

			return result;
		}

		private readonly IClock clock;

		protected override string tableName => "[ExternalAuthenticationProviderRoleKey]";

		protected override string tableNameAlias => "[eaprk]";

		/// <summary>
		/// The [eaprk] prefix must match tableNameAlias, and the names must match those looked up
		/// in ReadRows.
		/// </summary>
		protected override string standardColumns => " [eaprk].[id], [eaprk].[externalAuthenticationProviderFk], [eaprk].[roleFk], [eaprk].[key], [eaprk].[modSyncState], [eaprk].[serverChangeDate], [eaprk].[isDeleted] ";


		protected override bool isSoftDelete => true;

		public ExternalAuthenticationProviderRoleKey_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
		{
			this.clock = clock ?? SystemClock.Instance;
		}

		/// <summary>
		/// The row object is changed in place, because its serverChangeDate is overwritten with the
		/// clock's time before the insert runs.
		/// </summary>
		public void insert(ExternalAuthenticationProviderRoleKey_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			var q = "insert [ExternalAuthenticationProviderRoleKey] (id, [externalAuthenticationProviderFk], [roleFk], [key], [serverChangeDate], [isDeleted]) values(@id, @externalAuthenticationProviderFk, @roleFk, @key, @serverChangeDate, @isDeleted)";

			using var cmd = GetCommand(q);

			cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
			cmd.AddParameterWithValue("@externalAuthenticationProviderFk", DbType.Guid, nullForNothing(row.externalAuthenticationProviderFk));
			cmd.AddParameterWithValue("@roleFk", DbType.Guid, nullForNothing(row.roleFk));
			cmd.AddParameterWithValue("@key", DbType.String, nullForNothing(row.key));
			cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
			cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));

			DoQuery(cmd);
		} // insert()

		/// <summary>
		/// Rewrites every column except id, including both foreign keys, so the caller must pass a
		/// fully populated row. Any field left at its default overwrites the stored value.
		/// </summary>
		public void update(ExternalAuthenticationProviderRoleKey_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// Update
			var q = "update [ExternalAuthenticationProviderRoleKey] set [externalAuthenticationProviderFk] = @externalAuthenticationProviderFk, [roleFk] = @roleFk, [key] = @key, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted " + " where id = @id";

			using var cmd = GetCommand(q);

			cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
			cmd.AddParameterWithValue("@externalAuthenticationProviderFk", DbType.Guid, nullForNothing(row.externalAuthenticationProviderFk));
			cmd.AddParameterWithValue("@roleFk", DbType.Guid, nullForNothing(row.roleFk));
			cmd.AddParameterWithValue("@key", DbType.String, nullForNothing(row.key));
			cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
			cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
			cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));

			DoQuery(cmd);
		}
	}

	#endregion

	#region ExternalAuthenticationProvider

	/// <summary>
	/// Abstract data access for a soft-deletable table with string scheme and displayName columns
	/// and no foreign keys.
	/// </summary>
	internal abstract class ExternalAuthenticationProvider_dataAccess : DataAccessBase<ExternalAuthenticationProvider_rowdata>
	{
		/// <summary>
		/// Reads scheme, displayName and isDeleted alongside the three shared columns, using
		/// GetString for both text columns.
		/// </summary>
		protected override List<ExternalAuthenticationProvider_rowdata> ReadRows(IDataReader reader)
		{
			var result = new List<ExternalAuthenticationProvider_rowdata>();
			var iId = reader.GetOrdinal("id");
			var iScheme = reader.GetOrdinal("scheme");
			var iDisplayName = reader.GetOrdinal("displayName");
			var iModSyncState = reader.GetOrdinal("modSyncState");
			var iServerChangeDate = reader.GetOrdinal("serverChangeDate");
			var iIsDeleted = reader.GetOrdinal("isDeleted");

			while (reader.Read())
			{
				var identifier = reader.GetGuid(iId);
				var mod_sync_state = reader.GetInt32(iModSyncState);
				var server_change_date = DateHelper.ToInstantFromUtc(reader.GetDateTime(iServerChangeDate));
				var row = new ExternalAuthenticationProvider_rowdata(identifier, mod_sync_state, server_change_date)
				{
					scheme = reader.GetString(iScheme), 
					displayName = reader.GetString(iDisplayName), 
					isDeleted = reader.GetBoolean(iIsDeleted), 
				};
				result.Add(row);
			}

			return result;
		}

		private readonly IClock clock;

		protected override string tableName => "[ExternalAuthenticationProvider]";

		protected override string tableNameAlias => "[eap]";

		protected override string standardColumns => " [eap].[id], [eap].[scheme], [eap].[displayName], [eap].[modSyncState], [eap].[serverChangeDate], [eap].[isDeleted] ";


		/// <summary>
		/// True, as in the other two soft-deletable tables; isDeleted is read in ReadRows and
		/// written by insert and update.
		/// </summary>
		protected override bool isSoftDelete => true;

		public ExternalAuthenticationProvider_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
		{
			this.clock = clock ?? SystemClock.Instance;
		}

		/// <summary>
		/// Stamps serverChangeDate first and then inserts scheme, displayName and isDeleted.
		/// modSyncState is not sent.
		/// </summary>
		public void insert(ExternalAuthenticationProvider_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			var q = "insert [ExternalAuthenticationProvider] (id, [scheme], [displayName], [serverChangeDate], [isDeleted]) values(@id, @scheme, @displayName, @serverChangeDate, @isDeleted)";

			using var cmd = GetCommand(q);

			cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
			cmd.AddParameterWithValue("@scheme", DbType.String, nullForNothing(row.scheme));
			cmd.AddParameterWithValue("@displayName", DbType.String, nullForNothing(row.displayName));
			cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
			cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));

			DoQuery(cmd);
		} // insert()

		/// <summary>
		/// Writes scheme and displayName back together with isDeleted and the collapsed
		/// modSyncState. If no row has this id, the table is left unchanged.
		/// </summary>
		public void update(ExternalAuthenticationProvider_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// Update
			var q = "update [ExternalAuthenticationProvider] set [scheme] = @scheme, [displayName] = @displayName, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted " + " where id = @id";

			using var cmd = GetCommand(q);

			cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
			cmd.AddParameterWithValue("@scheme", DbType.String, nullForNothing(row.scheme));
			cmd.AddParameterWithValue("@displayName", DbType.String, nullForNothing(row.displayName));
			cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
			cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
			cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));

			DoQuery(cmd);
		}
	}

	#endregion
}
