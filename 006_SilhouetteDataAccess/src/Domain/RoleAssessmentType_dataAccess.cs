/*
 * Reads and writes RoleAssessmentType link rows, each tying a role to an assessment type through
 * roleFk and assessmentTypeFk. One lookup joins Role and AssessmentType to filter by role and by
 * the assessment type's type value; the other selects by assessment type through
 * GetStandardSelect. Both return lists built by ReadRows, which accepts any result set that
 * carries the six named columns. insert and update stamp serverChangeDate from the injected clock
 * and send parameterised SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using NodaTime;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain
{
	internal abstract class RoleAssessmentType_dataAccess : DataAccessBase<RoleAssessmentType_rowdata>
	{
		readonly IClock clock;

		#region Select

		/// <summary>
		/// Returns the links of one role whose assessment type has type 1 or 2; with includeDeleted
		/// false, the link, the role and the assessment type must all have isDeleted = 0, so
		/// soft-deleting any one of the three hides the link.
		/// </summary>
		public List<RoleAssessmentType_rowdata> SelectAllForRole(Guid roleId, bool includeDeleted)
		{
		    // Selects roleAssessmentType.* rather than standardColumns; ReadRows looks up only the
		    // six columns it needs by name, so any other columns in the table are ignored.
		    string sqlCommand = @"SELECT roleAssessmentType.* FROM dbo.RoleAssessmentType roleAssessmentType
          INNER JOIN AssessmentType assessmentType on roleAssessmentType.assessmentTypeFk = assessmentType.id
          INNER JOIN Role role on roleAssessmentType.roleFk = role.id
          WHERE  role.id = @roleId AND (assessmentType.type = 1 OR assessmentType.type = 2)";

		    if (!includeDeleted)
		    {
		        // Appended after the type filter, so these conditions join the WHERE clause with
		        // AND.
		        sqlCommand += " AND assessmentType.isDeleted = 0 AND roleAssessmentType.isDeleted = 0 AND role.isDeleted = 0";
		    }

		    using (var cmd = GetCommand(sqlCommand))
		    {
		        cmd.AddParameterWithValue("roleId", DbType.Guid, roleId);
		        return doSelectQuery(cmd);
		    }
		}

	    public List<RoleAssessmentType_rowdata> SelectAllForAssessmentType(Guid assessmentTypeId, bool includeDeleted)
		{
		    // includeDeleted is handed straight to the standard select, and the condition names
		    // assessmentTypeFk without an alias.
		    string sqlCommand = GetStandardSelect(includeDeleted, "assessmentTypeFk = @assessmentTypeId");

		    using (var cmd = GetCommand(sqlCommand))
		    {
		        cmd.AddParameterWithValue("@assessmentTypeId", DbType.Guid, assessmentTypeId);
		        return doSelectQuery(cmd);
		    }
		}

		#endregion

		public RoleAssessmentType_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
		{
			// A null clock falls back to NodaTime's system clock.
			this.clock = clock ?? SystemClock.Instance;
		}

		public void insert(RoleAssessmentType_rowdata row)
		{
		    // Written back onto the row before the SQL runs, so the caller sees the stored stamp.
		    row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			string sqlCommand = "insert [RoleAssessmentType] (id, [roleFk], [assessmentTypeFk], [serverChangeDate], [isDeleted]) values(@id, @roleFk, @assessmentTypeFk, @serverChangeDate, @isDeleted)";
			using (var cmd = GetCommand(sqlCommand))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@roleFk", DbType.Guid, nullForNothing(row.roleFk));
				cmd.AddParameterWithValue("@assessmentTypeFk", DbType.Guid, nullForNothing(row.assessmentTypeFk));
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				DoQuery(cmd);
			}
		}
		
		public void update(RoleAssessmentType_rowdata row)
		{
		    row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			// Every column except id is rewritten from the row, including both foreign keys, so
			// the row must carry its full current state; an id that matches no row updates
			// nothing.
			string sqlCommand = "update [RoleAssessmentType] set [roleFk] = @roleFk, [assessmentTypeFk] = @assessmentTypeFk, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted " +
							 " where id = @id";
			using (var cmd = GetCommand(sqlCommand))
			{
				cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
				cmd.AddParameterWithValue("@roleFk", DbType.Guid, nullForNothing(row.roleFk));
				cmd.AddParameterWithValue("@assessmentTypeFk", DbType.Guid, nullForNothing(row.assessmentTypeFk));
				// Values other than 2 collapse to 1, for example 0 → 1 and 3 → 1, while 2 is kept.
				cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
				cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				DoQuery(cmd);
			}
		}

    	protected override List<RoleAssessmentType_rowdata> ReadRows(IDataReader reader)
		{
			List<RoleAssessmentType_rowdata> resultList = new List<RoleAssessmentType_rowdata>();
			// Column positions are looked up once by name; GetOrdinal throws if the result set
			// lacks any of the six.
			int c_id = reader.GetOrdinal("id");
			int c_roleFk = reader.GetOrdinal("roleFk");
			int c_assessmentTypeFk = reader.GetOrdinal("assessmentTypeFk");
			int c_modSyncState = reader.GetOrdinal("modSyncState");
			int c_serverChangeDate = reader.GetOrdinal("serverChangeDate");
			int c_isDeleted = reader.GetOrdinal("isDeleted");

			var expandableColMap = new List<Tuple<string, int>>();

			while(reader.Read())
			{
				Guid id = reader.GetGuid(c_id);
				int modSyncState = reader.GetInt32(c_modSyncState);
				Instant serverChangeDate = reader.GetDateTime(c_serverChangeDate).ToInstantFromUtc();
				bool isDeleted = reader.GetBoolean(c_isDeleted);
				
				// Both foreign keys are read with GetGuid, which does not accept a NULL column
				// value.
				var rd = new RoleAssessmentType_rowdata(id, modSyncState, serverChangeDate) {
					roleFk = reader.GetGuid(c_roleFk),
					assessmentTypeFk = reader.GetGuid(c_assessmentTypeFk),
					isDeleted = reader.GetBoolean(c_isDeleted),
				};
				
				resultList.Add(rd);
			}

			return resultList;
		}

		protected override string tableName
		{
			get { return "[RoleAssessmentType]"; }
		}

		protected override string tableNameAlias
		{
			get { return "[rat]"; }
		}

		protected override string standardColumns
		{
			// Qualified with [rat], matching tableNameAlias; these are the columns ReadRows
			// resolves.
			get { return " [rat].[id], [rat].[roleFk], [rat].[assessmentTypeFk], [rat].[modSyncState], [rat].[serverChangeDate], [rat].[isDeleted] "; }
		}

		protected override bool isSoftDelete
		{
			get { return true; }
		}
	}
}
