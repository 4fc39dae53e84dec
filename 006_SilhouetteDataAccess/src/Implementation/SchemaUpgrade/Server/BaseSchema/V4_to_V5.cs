/*
 * Moves a server database from 4.0 to 5.0 in three ordered steps: a first script, C# code that
 * creates two staff groups and links staff users to them, and a second script.
 * UpgradeStaffGroupsAndUsers takes an organisation id from GetOrganisationIds, which reads on this
 * item's connection and transaction. It then inserts Admin and Default StaffGroup rows and sets
 * each matching StaffUser's staffGroupFk according to its access role's canConfigure flag.
 */
namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.SqlClient;
	using Silhouette.DataAccess.Framework;

	[DatabaseUpgradeItem(OriginalSchemaVersion = "4.0", UpgradedSchemaVersion = "5.0", IsConnect = false)]
	internal class V4_to_V5 : DatabaseUpgradeItem
	{
		protected override System.Version OnUpgrade()
		{
			// Order is important on this upgrade!
			ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V4_to_V5_part1.sql");
			this.UpgradeStaffGroupsAndUsers();
			ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V4_to_V5_part2.sql");

			return this.GetUpgradedSchemaVersion();
		}

		private void UpgradeStaffGroupsAndUsers()
		{
			// With no Organisation rows, both groups get Guid.Empty as organisationFk; with
			// several rows, only the first id read is used.
			Guid organisationId = Guid.Empty;
			var ids = this.GetOrganisationIds();
			if (ids != null && ids.Count > 0)
			{
				organisationId = ids[0];
			}

			var adminId = new Guid("3D364F5B-B5FF-456a-BF33-D8B48BF195B2");
			var defaultId = new Guid("DD539746-A5B1-40d7-A40B-6CD819087C19");
			string sqlPattern = "INSERT INTO [StaffGroup] ([id] ,[name] ,[organisationFk] ,[productRights] ,[patientRights] ,[userRights] ,[groupRights] ,[organizationRights] ,[unitRights]) VALUES ('{0}', '{1}', '{2}', {3}, {4}, {5}, {6}, {7}, {8})";
			string sql = string.Format(sqlPattern, adminId, "Admin", organisationId, 255, 131071, 7, 7, 7, 7);
			this.ExecuteNonQuery(sql);
			sql = string.Format(sqlPattern, defaultId, "Default", organisationId, 63, 131071, 0, 0, 0, 0);
			this.ExecuteNonQuery(sql);

			// Each update sets the group for users whose accessRoleFk equals the first AccessRole
			// id having the given canConfigure value: 1 links them to the Admin group, and 0 links
			// them to the Default group.
			string sql2Pattern = "update StaffUser set staffGroupFk = '{0}' where accessRoleFk = (select top (1) id from AccessRole where canConfigure = {1})";
			this.ExecuteNonQuery(string.Format(sql2Pattern, adminId, 1));
			this.ExecuteNonQuery(string.Format(sql2Pattern, defaultId, 0));
		}

		private List<Guid> GetOrganisationIds()
		{
			var result = new List<Guid>();
			using (var cmd = new SqlCommand("Select id from Organisation", (SqlConnection)this.Connection, (SqlTransaction)this.Transaction))
			{
				using (SqlDataReader r = cmd.ExecuteReader(CommandBehavior.Default))
				{
					while (r.Read())
					{
						result.Add(r.GetGuid(0));
					}

					r.Close();
				}
			}

			return result;
		}
	}
}
