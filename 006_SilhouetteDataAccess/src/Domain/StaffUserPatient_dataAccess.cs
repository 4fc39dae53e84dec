/*
 * Reads and writes rows of the StaffUserPatient link table, which ties a staff user to a patient
 * with an access status and a count of invalid access attempts. The two list queries go through
 * BuildQuery. It adds a visibility filter based on the current claims principal and fills a
 * parameter dictionary, which the caller must then bind along with its own key parameter. The
 * count and single-row lookups skip that filter. Writes stamp serverChangeDate from the injected
 * clock onto the row before saving, and ReadRows maps result columns back into rows by the names
 * that standardColumns selects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Silhouette.Shared;
using Silhouette.Shared.Security;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Extensions;
using NodaTime;
namespace Silhouette.DataAccess.Domain
{
	abstract  class StaffUserPatient_dataAccess : DataAccessBase<StaffUserPatient_rowdata> 
	{
		/// <summary>
		/// Source of the current instant for serverChangeDate. A test can pass a fixed clock to the
		/// constructor so the stamps are predictable.
		/// </summary>
		readonly IClock clock;

		/// <summary>
		/// Builds the shared SELECT for the list queries. It joins the patient and the staff user,
		/// drops soft-deleted rows in all three tables, appends the caller's equalClause verbatim,
		/// and then adds the visibility filter. It writes the filter parameters into the given
		/// dictionary but not any parameter named in equalClause, so callers bind those themselves.
		/// </summary>
		private string BuildQuery(string equalClause, IDictionary<string, object> filterParameters)
		{
			// The filter depends on the identity of the calling principal, so the same call can
			// return different rows for different users.
			SilhouetteUserInfo userInfo = System.Security.Claims.ClaimsPrincipal.Current.GetUserInfo();

			string unitFilter;
			string q;
			// A home user sees only links to their own staff user id, whatever the patient's unit.
			if (userInfo.IsHomeUser)
			{
				unitFilter = $" {this.tableNameAlias}.staffUserFk = @homeStaffUserId";
				filterParameters["@homeStaffUserId"] = userInfo.StaffUserId;
			}
			else
			{
				// Limit to clinically visible units.
				var unitIds = Unit.SelectAllClinicallyVisibleToUser(userInfo)
					.Select(unit => unit.id)
					.ToArray();

				// With no visible units, only patients that have no unit match. This avoids
				// emitting an empty IN list, which is not valid SQL.
				if (unitIds.Length == 0)
				{
					unitFilter = " p.unitFk IS NULL";
				}
				else
				{
					// One numbered parameter is made per unit. For three units this gives
					// @unitId0, @unitId1 and @unitId2, and the filter becomes p.unitFk IN
					// (@unitId0,@unitId1,@unitId2).
					string[] unitParameters = new string[unitIds.Length];
					for (int index = 0; index < unitIds.Length; index++)
					{
						unitParameters[index] = "@unitId" + index;
						filterParameters[unitParameters[index]] = unitIds[index];
					}
					unitFilter = " p.unitFk IN (" + String.Join(",", unitParameters) + ")";
				}
			}

			q =
				this.GetBasicSelect() + @"
                          INNER JOIN Patient P ON P.id = " + this.tableNameAlias + @".patientFk
                          INNER JOIN StaffUser U ON U.id = " + this.tableNameAlias + @".staffUserFk
                        WHERE " + this.tableNameAlias + @".isDeleted = 0
                          AND P.isDeleted = 0
                          AND U.isDeleted = 0
                          AND " + equalClause + @"
                          AND " + unitFilter + " ";

			return q;
		}

		public System.Collections.Generic.IList<StaffUserPatient_rowdata> SelectByPatientId(Guid patientId)
		{
			var filterParameters = new Dictionary<string, object>();
			// BuildQuery must run before any parameters are bound because it fills
			// filterParameters. Results are sorted by the staff user's name parts, then by login.
			string sql = this.BuildQuery(this.tableNameAlias + ".patientFk = @patientId", filterParameters) + " ORDER BY U.lastName, U.firstName, U.middleName, U.login";
			using (var cmd = this.GetCommand(sql))
			{
				cmd.AddParameterWithValue("@patientId", DbType.Guid, patientId);
				foreach (var parameter in filterParameters)
				{
					// Every filter value is bound as a Guid, both the home user id and each unit
					// id.
					cmd.AddParameterWithValue(parameter.Key, DbType.Guid, parameter.Value);
				}
				return this.doSelectQuery(cmd);
			}
		}

		public System.Collections.Generic.IList<StaffUserPatient_rowdata> SelectByUserId(Guid userId)
		{
			var filterParameters = new Dictionary<string, object>();
			// Follows the same pattern as SelectByPatientId, but is keyed on the staff user and
			// sorted by patient name.
			string sql = this.BuildQuery(this.tableNameAlias + ".staffUserFk = @userId", filterParameters) + " ORDER BY P.lastName, P.firstName, P.middleName";
			using (var cmd = this.GetCommand(sql))
			{
				cmd.AddParameterWithValue("@userId", DbType.Guid, userId);
				foreach (var parameter in filterParameters)
				{
					cmd.AddParameterWithValue(parameter.Key, DbType.Guid, parameter.Value);
				}
				return this.doSelectQuery(cmd);
			}
		}

		/// <summary>
		/// Total patients assigned to the specified user that are not deleted. Used for validation.
		/// </summary>
		/// <param name="homeUserId">The user to search for.</param>
		/// <returns>A count of the not deleted patients assigned to the specified user.</returns>
		public Int32 GetTotalAssociatedPatientsCount(Guid homeUserId)
		{
			// Unlike the list queries, this count applies no unit or home-user visibility filter,
			// only the three isDeleted checks and the user key.
			string query =
				this.GetBasicCount() + @"
                      INNER JOIN Patient P ON P.id = " + this.tableNameAlias + @".patientFk
                      INNER JOIN StaffUser U ON U.id = " + this.tableNameAlias + @".staffUserFk
                    WHERE " + this.tableNameAlias + @".isDeleted = 0
                      AND P.isDeleted = 0
                      AND U.isDeleted = 0
                      AND " + this.tableNameAlias + @".staffUserFk = @userId ";

			using (var cmd = this.GetCommand(query))
			{
				cmd.AddParameterWithValue("@userId", DbType.Guid, homeUserId);

				// The scalar result is cast directly to int.
				return (int)this.DoScalarQuery(cmd);
			}
		}

		/// <summary>
		/// Search StaffUserPatient table for patient and user.  Return only the row matching key into StaffUserPatient (record is unique).
		/// </summary>
		public StaffUserPatient_rowdata SelectByUserAndPatient(Guid userId, Guid patientId)
		{
			// Matches on both foreign keys, with no visibility filter and no join to Patient or
			// StaffUser.
			string commandText = this.GetStandardSelect(
				false,
				this.tableNameAlias + ".staffUserFk = @userId AND " + this.tableNameAlias + ".patientFk = @patientId");

			using (var cmd = this.GetCommand(commandText))
			{
				cmd.AddParameterWithValue("@userId", DbType.Guid, userId);
				cmd.AddParameterWithValue("@patientId", DbType.Guid, patientId);

				return this.doSelectOneQuery(cmd);
			}
		}

		public StaffUserPatient_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
		{
			// Falls back to the system clock when no clock is injected.
			this.clock = clock ?? SystemClock.Instance;
		}


		public void insert(StaffUserPatient_rowdata row)
		{
			// The truncated stamp is written back to the row, so after the call the caller's
			// object holds the same value that was stored.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// This statement does not set modSyncState.
			string commandText = "insert [StaffUserPatient] (id, [staffUserFk], [patientFk], [accessStatus], [invalidAccessAttempts], [isDeleted], [serverChangeDate]) values(@id, @staffUserFk, @patientFk, @accessStatus, @invalidAccessAttempts, @isDeleted, @serverChangeDate)";
			using (var cmd = this.GetCommand(commandText))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@staffUserFk", DbType.Guid, base.nullForNothing(row.staffUserFk));
				cmd.AddParameterWithValue("@patientFk", DbType.Guid, base.nullForNothing(row.patientFk));
				cmd.AddParameterWithValue("@accessStatus", DbType.Int16, base.nullForNothing(row.accessStatus));
				cmd.AddParameterWithValue("@invalidAccessAttempts", DbType.Int32, base.nullForNothing(row.invalidAccessAttempts));
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, base.nullForNothing(row.isDeleted));
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				this.DoQuery(cmd);
			}
		}

		public void update(StaffUserPatient_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			string commandText = "update [StaffUserPatient] set [staffUserFk] = @staffUserFk, [patientFk] = @patientFk, [accessStatus] = @accessStatus, [invalidAccessAttempts] = @invalidAccessAttempts, [isDeleted] = @isDeleted, [serverChangeDate] = @serverChangeDate, [modSyncState] = @modSyncState  where id = @id";
			using (var cmd = this.GetCommand(commandText))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@staffUserFk", DbType.Guid, base.nullForNothing(row.staffUserFk));
				cmd.AddParameterWithValue("@patientFk", DbType.Guid, base.nullForNothing(row.patientFk));
				cmd.AddParameterWithValue("@accessStatus", DbType.Int16, base.nullForNothing(row.accessStatus));
				cmd.AddParameterWithValue("@invalidAccessAttempts", DbType.Int32, base.nullForNothing(row.invalidAccessAttempts));
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, base.nullForNothing(row.isDeleted));
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				// A row that is still New stays New, and any other state is written as Changed.
				// For example, a row read as New keeps New through repeated updates, while one
				// read with any other value is saved as Changed.
				cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == (int)ModSyncState.New ? (int)ModSyncState.New : (int)ModSyncState.Changed);

				this.DoQuery(cmd);
			}
		}

		/// <summary>
		/// Column ordinals are looked up once before the loop, so the result set must contain every
		/// column named here, as standardColumns supplies. Values are read with typed getters and
		/// no null checks, so each of these columns must be non-null in every row.
		/// </summary>
		protected override System.Collections.Generic.List<StaffUserPatient_rowdata> ReadRows(System.Data.IDataReader reader)
		{
			System.Collections.Generic.List<StaffUserPatient_rowdata> result = new System.Collections.Generic.List<StaffUserPatient_rowdata>();

			int ord_id = reader.GetOrdinal("id");
			int ord_staffUserFk = reader.GetOrdinal("staffUserFk");
			int ord_patientFk = reader.GetOrdinal("patientFk");
			int ord_accessStatus = reader.GetOrdinal("accessStatus");
			int ord_invalidAccessAttempts = reader.GetOrdinal("invalidAccessAttempts");
			int ord_isDeleted = reader.GetOrdinal("isDeleted");
			int ord_serverChangeDate = reader.GetOrdinal("serverChangeDate");
			int ord_modSyncState = reader.GetOrdinal("modSyncState");

			while (reader.Read())
			{
				Guid id = reader.GetGuid(ord_id);

				int modSyncState = reader.GetInt32(ord_modSyncState);
				Instant serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(ord_serverChangeDate));

				// id, modSyncState and serverChangeDate go through the constructor, and the
				// remaining fields are set afterwards.
				StaffUserPatient_rowdata newResult = new StaffUserPatient_rowdata(id, modSyncState, serverChangeDate);

				{
					newResult.staffUserFk = reader.GetGuid(ord_staffUserFk);
				}
				{
					newResult.patientFk = reader.GetGuid(ord_patientFk);
				}
				{
					newResult.accessStatus = reader.GetInt16(ord_accessStatus);
				}
				{
					newResult.invalidAccessAttempts = reader.GetInt32(ord_invalidAccessAttempts);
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
				return "[StaffUserPatient]";
			}
		}

		/// <summary>
		/// BuildQuery, the WHERE fragments and standardColumns all use this alias, so changing it
		/// means changing the [sup] prefixes in standardColumns too.
		/// </summary>
		protected override string tableNameAlias
		{
			get { return "[sup]"; }
		}

		protected override string standardColumns
		{
			get { return " [sup].[id], [sup].[staffUserFk], [sup].[patientFk], [sup].[accessStatus], [sup].[invalidAccessAttempts], [sup].[isDeleted], [sup].[serverChangeDate], [sup].[modSyncState] "; }
		}
		/// <summary>
		/// BuildQuery and the count query also check isDeleted = 0 directly on all three tables.
		/// </summary>
		protected override bool isSoftDelete
		{
			get
			{
				return true;
			}
		}

	}//End of class StaffUserPatient_dataAccess
} //End of namespace Silhouette.DataAccess.Domain
