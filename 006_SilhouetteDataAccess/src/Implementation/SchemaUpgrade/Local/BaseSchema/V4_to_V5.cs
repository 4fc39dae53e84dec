/*
 * Upgrades schema 4.0 to 5.0 with code steps placed between two scripts. After the part1 script,
 * staff users are moved into two new staff groups. Next, patient organisations without a unit are
 * given one, and then the part2 script runs. The AccessRole table decides the group: users of the
 * first configuring role join Admin, and users of the first non-configuring role join Default.
 * Every read and write goes through the item's connection and transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "4.0", UpgradedSchemaVersion = "5.0", IsConnect = true)]
	class V4_to_V5 : DatabaseUpgradeItem
	{
        protected override Version OnUpgrade()
		{
            ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V4_to_V5_part1.sql");

            UpgradeStaffGroupsAndUsers();
            UpgradePatientOrganisations();

            ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V4_to_V5_part2.sql");

			return GetUpgradedSchemaVersion();
		}
        
        /// <summary>
        /// Creates the Admin and Default staff groups under one organisation, then assigns
        /// StaffUser rows to a group according to their access role.
        /// </summary>
        private void UpgradeStaffGroupsAndUsers()
        {
            Guid fitHostOrgId = Guid.Empty;

            List<Guid> organisationIds = GetOrganisationIds();
            if (organisationIds != null && organisationIds.Count > 0)
            {
                // Only the first id is used. With several organisations, which one comes first
                // depends on the row order the query returns, since it has no ORDER BY.
                fitHostOrgId = organisationIds[0];
            }

            Guid adminStaffGroupId = new Guid("3D364F5B-B5FF-456a-BF33-D8B48BF195B2");
            Guid defaultStaffGroupId = new Guid("DD539746-A5B1-40d7-A40B-6CD819087C19");

            // Placeholders 0 to 2 are the quoted id, name and organisation. Placeholders 3 to 8
            // are unquoted integer rights, in the column order productRights, patientRights,
            // userRights, groupRights, organizationRights, unitRights.
            string commandString = @"INSERT INTO [StaffGroup] ([id] ,[name] ,[organisationFk] ,[productRights] ,[patientRights] ,[userRights] ,[groupRights] ,[organizationRights] ,[unitRights]) VALUES ('{0}', '{1}', '{2}', {3}, {4}, {5}, {6}, {7}, {8})";
			
            //create admin staff group
			string createQuery = string.Format(commandString,
			    adminStaffGroupId,
			    "Admin",
			    fitHostOrgId,
			    255,
			    131071,
			    7,
			    7,
			    7,
			    7
			);
            ExecuteNonQuery(createQuery);
			
			
            //Create default staff group
			createQuery = string.Format(commandString,
			    defaultStaffGroupId,
			    "Default",
			    fitHostOrgId,
			    63,
			    131071,
			    0,
			    0,
			    0,
			    0
			);
            ExecuteNonQuery(createQuery);
        
        
            //get admin roles
            Guid adminStaffGroupRoleId = Guid.Empty;
            Guid defaultStaffGroupRoleId = Guid.Empty;

            // Picks one role of each kind: the first row with canConfigure true becomes the admin
            // role, and the first row with it false becomes the default role. Later rows of the
            // same kind are ignored. For example, rows (A,true), (B,false), (C,true) give admin A
            // and default B.
            using (SqlCeCommand cmd = new SqlCeCommand("select id, canConfigure from AccessRole", (SqlCeConnection)Connection, (SqlCeTransaction)Transaction))
            {
                using (SqlCeDataReader cdr = cmd.ExecuteReader(CommandBehavior.Default))
                {
                    while (cdr.Read())
                    {
                        Guid id = cdr.GetGuid(0);
                        bool canConfigure = cdr.GetBoolean(1);
                        if (canConfigure && adminStaffGroupRoleId == Guid.Empty)
                        {
                            adminStaffGroupRoleId = id;
                        }
                        else if (!canConfigure && defaultStaffGroupRoleId == Guid.Empty)
                        {
                            defaultStaffGroupRoleId = id;
                        }
                    }
                }
            }
            
            //set admin role staff users
            string updateQuery = @"update StaffUser set staffGroupFk = '{0}' where accessRoleFk = '{1}'";

		    // Only users whose access role is one of the two chosen roles are moved. Users of any
		    // other role, such as C in the example above, keep their current staffGroupFk.
		    ExecuteNonQuery(string.Format(updateQuery, adminStaffGroupId, adminStaffGroupRoleId));
            
            ExecuteNonQuery(string.Format(updateQuery, defaultStaffGroupId, defaultStaffGroupRoleId));
        }
        
        /// <summary>
        /// For each PatientOrganisation row whose unitFk is null or empty, looks up one unit of the
        /// same organisation and writes it into that row. Rows that already have a unit are left as
        /// they are.
        /// </summary>
        private void UpgradePatientOrganisations()
        {
            using (SqlCeCommand cmd = new SqlCeCommand("Select id, organisationFk, unitFk from PatientOrganisation", (SqlCeConnection)Connection, (SqlCeTransaction)Transaction))
            {
                using (SqlCeDataReader reader = cmd.ExecuteReader(CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        Guid patientOrgId = reader.GetGuid(0);
                        Guid orgId = reader.GetGuid(1);
                        
                        Guid unitFk = Guid.Empty;
                        // A NULL unitFk leaves unitFk as Guid.Empty, so NULL and empty both go
                        // through the unit lookup below.
                        if (!reader.IsDBNull(2))
                        {
                            unitFk = reader.GetGuid(2);
                        }

                        if (unitFk.Equals(Guid.Empty))
                        {
                            //use the first unit of the organisation
                            Guid defaultUnitId = Guid.Empty;
                            // TOP (1) has no ORDER BY, so it takes whichever unit of the
                            // organisation the engine returns first.
                            using (SqlCeCommand cmd2 = new SqlCeCommand(string.Format("Select top (1) id from Unit where organisationFk = '{0}'", orgId), (SqlCeConnection)Connection, (SqlCeTransaction)Transaction))
                            {
                                object defaultUnitIdObj = cmd2.ExecuteScalar();
                                if (defaultUnitIdObj != null && defaultUnitIdObj != DBNull.Value)
                                {
                                    // The scalar is turned into a Guid by parsing its string form.
                                    defaultUnitId = new Guid(defaultUnitIdObj.ToString());
                                }
                            }

                            // This update runs on the same connection and transaction while the
                            // outer reader is still open over PatientOrganisation.
                            using (SqlCeCommand cmd2 = new SqlCeCommand(string.Format("Update patientOrganisation set unitFk = '{0}' where id = '{1}'", defaultUnitId, patientOrgId), (SqlCeConnection)Connection, (SqlCeTransaction)Transaction))
                            {
                                cmd2.ExecuteNonQuery();
                            }
                        }
                    }
                    reader.Close();
                }
            }
        }
        
        /// <summary>
        /// Collects every Organisation id into a list and closes the reader before returning. It is
        /// the same as the copy in V2_to_V3.
        /// </summary>
        private List<Guid> GetOrganisationIds()
        {
            List<Guid> orgIds = new List<Guid>();

            //Get the organisations
            using (SqlCeCommand cmd = new SqlCeCommand("Select id from Organisation", (SqlCeConnection)Connection, (SqlCeTransaction)Transaction))
            {
                SqlCeDataReader cdr = cmd.ExecuteReader(CommandBehavior.Default);
                while (cdr.Read())
                {
                    orgIds.Add(cdr.GetGuid(0));
                }
                cdr.Close();
            }
            
            return orgIds;
        }
	}
}
