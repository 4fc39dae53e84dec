/*
 * Upgrades the server schema from 29.0 to 30.0 through one fixed sequence in OnUpgrade, which
 * mixes embedded SQL scripts, helper DDL calls and row migrations, then returns the upgraded
 * version. The order of steps matters. RemapStaffGroupsToAccessGroups reads StaffGroupUnit and
 * StaffUser.staffGroupFk, so it runs before RemoveStaffGroupUnitTable and
 * DropStaffGroupColumnFromStaffUser remove them. In the staff-group merge block, several steps
 * filter on bit 16 of StaffGroup.unitRights before ClearUnitRightsCanAccessAll wipes that bit. The
 * class is registered for both IsConnect values, so the same steps run in either case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Common.Util;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "29.0",
                         UpgradedSchemaVersion = "30.0",
                         IsConnect = false)]
    [DatabaseUpgradeItem(OriginalSchemaVersion = "29.0",
                         UpgradedSchemaVersion = "30.0",
                         IsConnect = true)]
    internal class V290_to_V300 : DatabaseUpgradeItem
    {
        /// <summary>
        /// The steps run in sequence with no branching. An exception from any step propagates,
        /// stops the remaining steps and no version is returned.
        /// </summary>
        protected override Version OnUpgrade()
        {
            // Runs first, while StaffGroupUnit and StaffUser.staffGroupFk still exist; both are
            // removed later in this method.
            RemapStaffGroupsToAccessGroups();
            AddExifOrientationToImageSetTable();

            // The rename must come before CreatePatientShortlistCriteriaStaffUserUniqueIndex,
            // because that index names the new table and its staffUserFk column.
            RenamePatientFilterCriteriaTable();
            RenamePatientUnitFilterUserFkColumn();
            CreateViewLogIndexes();
            CreateIdTableType();
            CreatePatientLastViewedDateView();
            CreatePatientShortlistCriteriaStaffUserUniqueIndex();
            FiducialTableChanges();
            CreateExternalProviderAccessGroupKey();
            RemoveStaffGroupUnitTable();
            Insert3DMobileMeasurementsConfigurationSettings();
            CreateStaffUserSettingsTable();
            UpdateAttributeSetNames();
            RemoveFilterFromPatientTableIndexes();
            CreateStaffUserPatientShortlistPinTable();
            AddApplyShortlistColumnToDefaultUnitFilter();
            Insert3DMobileConfigurationSetting();
            AddImagingPermissions();
            
            // Feature/merge StaffGroup into AccessGroup ----------------

            CreateStaffUserStaffGroupMapping(); // Create link between StaffUser to StaffGroup, many-to-many

            // Joins on StaffUser.staffGroupFk, so it must run before
            // DropStaffGroupColumnFromStaffUser removes that column.
            AddUserTypeToStaffUserTable();// Add User Type ('staff', 'external') to replace application logic that is based on StaffGroup name

            // Also reads staffGroupFk; placed after the drop, its INSERT would fail because the
            // column is gone.
            MigrateToStaffUserStaffGroup(); // move data from old link in StaffUser to new Link

            DropStaffGroupColumnFromStaffUser(); // remove the old StaffGroup link column from StaffUser

            AddStaffGroupAssignableRolesTable(); 

            // AssignEmailRightToGlobalAdmins, AssignUserPermissionToGlobalAdmins and
            // SetAssignableRolesForLimitedAdmin all filter on bit 16 of unitRights, so they must
            // run before ClearUnitRightsCanAccessAll clears it.
            AssignEmailRightToGlobalAdmins();

            AssignUserPermissionToGlobalAdmins();

            SetAssignableRolesForLimitedAdmin();// Ensure all limited admin have permissions on themselves

            // Clears bit 16 on every StaffGroup row, deleted or not; no later step in this method
            // reads that bit.
            ClearUnitRightsCanAccessAll();// make all limited admins for some un restricted, as restrict will be taken from group membership

            // ---------------------------- end merge

            return GetUpgradedSchemaVersion();
        }

        /// <summary>
        /// Selects non-deleted groups whose unitRights bit 16 is clear and whose userRights bit 8
        /// is set, and gives each one a StaffGroupAssignableRoles row whose staffGroupFk and
        /// assignableRoleFk are both the group's own id. E.g. unitRights 3 and userRights 9: 3
        /// &amp; 16 = 0 and 9 &amp; 8 = 8, so the group qualifies.
        /// </summary>
        private void SetAssignableRolesForLimitedAdmin()
        {
            object[][] result = ExecuteQuery("SELECT sg.id from StaffGroup sg WHERE sg.isDeleted = 0 AND (sg.unitRights & 16) = 0 AND (sg.userRights & 8) = 8");
            foreach (var row in result)
            {
                var groupId = (Guid) row[0];
                // The row id is derived only from the group id string, the same input
                // RemapStaffGroupsToAccessGroups uses for the AccessGroup id of a group without
                // bit 16, but the two ids go into different tables.
                var sgarId = GuidDeterministic.Create(groupId.ToString());

                var args = new Dictionary<string, object>
                {
                    {"@RoleId", groupId},
                    {"@Id", sgarId}
                };

                ExecuteNonQuery("INSERT INTO StaffGroupAssignableRoles (id, staffGroupFk, assignableRoleFk) VALUES (@Id, @RoleId, @RoleId)", args);
            }
        }

        /// <summary>
        /// Creates the table that SetAssignableRolesForLimitedAdmin inserts into, which is why
        /// OnUpgrade calls it first.
        /// </summary>
        private void AddStaffGroupAssignableRolesTable()
        {
            ExecuteScriptResource(@"Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V290_to_V300_CreateStaffGroupLinkTable.sql");
        }
        /// <summary>
        /// Two passes: the first clears bits 2, 4, 32 and 64 (mask 102) on every group, and the
        /// second sets them back only where unitRights bit 16 and userRights bit 8 are both set.
        /// E.g. userRights 110 becomes 8 after the first pass and returns to 110 only for a
        /// qualifying group; other bits stay as they were.
        /// </summary>
        private void AssignUserPermissionToGlobalAdmins()
        {
            ExecuteNonQuery("UPDATE StaffGroup SET userRights = (userRights & (~(2 | 4 | 32 | 64)))"); //reset everybody to false
            ExecuteNonQuery("UPDATE StaffGroup SET userRights = (userRights | 2 | 4 | 32 | 64) WHERE (unitRights & 16) = 16 AND (userRights & 8) = 8");
        }

        /// <summary>
        /// Same clear-then-set pattern on organizationRights bit 4096. It is granted only where
        /// unitRights bit 16 is set, and userRights is not checked here.
        /// </summary>
        private void AssignEmailRightToGlobalAdmins()
        {
            ExecuteNonQuery("UPDATE StaffGroup SET organizationRights = (organizationRights & (~4096))"); // reset everybody to false
            ExecuteNonQuery("UPDATE StaffGroup SET organizationRights = (organizationRights | (4096)) WHERE (unitRights & 16) = 16");
        }
        
        private void ClearUnitRightsCanAccessAll()
        {
            ExecuteNonQuery("UPDATE StaffGroup SET unitRights = (unitRights & (~16))");// make all limited admins for some un restricted, as restrict will be taken from group membership
        }

        /// <summary>
        /// Adds type, then copies StaffGroup.type onto each user through an inner join on
        /// staffGroupFk. Users with a null or unmatched staffGroupFk are not updated and keep the
        /// value the new column was created with.
        /// </summary>
        private void AddUserTypeToStaffUserTable()
        {
            CreateColumn("StaffUser", "type", "smallint", true, @"0");
            ExecuteNonQuery(@"UPDATE StaffUser SET type = sg.type FROM StaffUser su INNER JOIN StaffGroup sg on sg.id = su.staffGroupFk");
        }

        private void AddExifOrientationToImageSetTable()
        {
            CreateColumn("SurfaceModelImageSet", "mainImageRotation", "smallint", true, "0");
        }

        /// <summary>
        /// Drops four Patient indexes and recreates them as plain single-column nonclustered
        /// indexes with no WHERE filter. The first two come back under new names
        /// (IDX_Patient_FirstName, IDX_Patient_LastName).
        /// </summary>
        private void RemoveFilterFromPatientTableIndexes()
        {
            DropIndex("Patient", "IDX_FirstName");
            DropIndex("Patient", "IDX_LastName");
            DropIndex("Patient", "IDX_Patient_Unit");
            DropIndex("Patient", "IDX_Patient_DomainId");

            ExecuteNonQuery(@"create nonclustered index [IDX_Patient_FirstName] on [dbo].[Patient]([firstName] ASC)");
            ExecuteNonQuery(@"create nonclustered index [IDX_Patient_LastName] on [dbo].[Patient]([lastName] ASC)");
            ExecuteNonQuery(@"create nonclustered index [IDX_Patient_Unit] on [dbo].[Patient]([unitFk] ASC)");
            ExecuteNonQuery(@"create nonclustered index [IDX_Patient_DomainId] on [dbo].[Patient]([domainId] ASC)");
        }

        private void RenamePatientFilterCriteriaTable()
        {
            // The table is renamed first so that the column rename can address it by its new name.
            RenameTableAndConstraints("PatientFilterCriteria", "PatientShortlistCriteria");
            RenameColumnAndConstraints("PatientShortlistCriteria", "userFk", "staffUserFk");
        }

        private void RenamePatientUnitFilterUserFkColumn()
        {
            RenameColumnAndConstraints("PatientUnitFilter", "userFk", "staffUserFk");
        }

        private void CreateViewLogIndexes()
        {
            ExecuteScriptResource(@"Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V290_to_V300_CreateViewLogIndices.sql");
        }

        private void CreateIdTableType()
        {
            ExecuteScriptResource(@"Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V290_to_V300_CreateIdTableType.sql");
        }

        private void CreatePatientLastViewedDateView()
        {
            ExecuteScriptResource(@"Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V290_to_V300_CreatePatientLastViewedDateView.sql");
        }

        private void CreatePatientShortlistCriteriaStaffUserUniqueIndex()
        {
            // Filtered unique index: at most one row with isDeleted = 0 per staffUserFk, while
            // deleted rows may repeat. Creating it fails if existing live rows already share a
            // staffUserFk.
            ExecuteNonQuery(@"CREATE UNIQUE INDEX UX_PatientShortlistCriteria_staffUserFk ON dbo.PatientShortlistCriteria (staffUserFk) WHERE isDeleted = 0");
        }

        private void FiducialTableChanges()
        {
            // Rename columns 
            RenameColumn("FiducialType", "make", "manufacturer");
            // Later statements in this method use the new names manufacturer and modelNumber, so
            // both renames must come first.
            RenameColumn("FiducialType", "model", "modelNumber");

            //add shortName (make it required)
            CreateColumn("FiducialType", "shortName", "nvarchar(20)");
            // Fills shortName for existing rows before the AlterColumn call. Manufacturer and
            // modelNumber are joined with a space, nulls become empty strings, and the result is
            // cut to 20 characters. E.g. a null manufacturer and model 'X1' gives ' X1'. Two live
            // rows whose joined text shares its first 20 characters end up equal, and the unique
            // index created at the end then fails.
            ExecuteNonQuery(@"Update FiducialType set shortName = LEFT(ISNULL(manufacturer, '') + ' ' + ISNULL(modelNumber, ''), 20)");
            AlterColumn("FiducialType", "shortName", "nvarchar(20)", true);

            //add additionalInformation
            CreateColumn("FiducialType", "additionalInformation", "nvarchar(500)");

            //add enabled (make it required)
            CreateColumn("FiducialType", "enabled", "bit");
            // Every existing fiducial type is marked enabled before the column is altered.
            ExecuteNonQuery(@"Update FiducialType set enabled = 1");
            AlterColumn("FiducialType", "enabled", "bit", true);

            //add isSystemDefault, required
            CreateColumn("FiducialType", "isSystemDefault", "bit", true, "0");

            //remove colour field
            DropColumn("FiducialType", "colour");

            //add index on short name so that it has to be unique across not deleted items
            ExecuteNonQuery(@"CREATE UNIQUE INDEX UX_FiducialType_shortName ON FiducialType (shortName) WHERE isDeleted = 0");
        }

        private void RemoveStaffGroupUnitTable()
        {
            // Dropped only after RemapStaffGroupsToAccessGroups has read its unit links and copied
            // them into AccessGroupUnit.
            DropTable("StaffGroupUnit");
        }

        private void CreateExternalProviderAccessGroupKey()
        {
            ExecuteScriptResource(@"Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V290_to_V300_ExternalProviderAccessGroup.sql");
        }

        private void CreateStaffUserStaffGroupMapping()
        {
            ExecuteScriptResource(@"Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V290_to_V300_CreateStaffUserStaffGroupMapping.sql");
        }

        private void MigrateToStaffUserStaffGroup()
        {
            // Copies every StaffUser row's staffGroupFk into the new link table, with no isDeleted
            // filter, so deleted users are copied too.
            ExecuteNonQuery(@"INSERT INTO [dbo].[StaffUserStaffGroup] ([staffUserFk], [staffGroupFk])
          SELECT[id], [staffGroupFk] FROM[dbo].[StaffUser]");
        }

        private void DropStaffGroupColumnFromStaffUser()
        {
            // The foreign-key constraint is dropped before its column, because SQL Server refuses
            // to drop a column that a constraint still references.
            DropConstraint("StaffUser", "FK_Staff_StaffGroup");
            DropColumn("StaffUser", "staffGroupFK");
        }
        /**
         * Map each existing StaffGroup to an AccessGroup with a consistent Id 
         * 
         * Delete all existing data
         * Insert map/link from known accessgroups to staffgroups
         * Create new access group for each existing staffgroup
         * add link between access group and unit if the unit is controlled by staffgroup
         * Add link between AccessGroup and Staff, E.g. map the staffgroup one to many to one to many
         */
        private void RemapStaffGroupsToAccessGroups()
        {
            // Clear any data that has been added to these tables so we can be sure they are reloaded with known id's
            ExecuteNonQuery("DELETE FROM dbo.AccessGroupUnit");
            // The link tables are emptied before AccessGroup, so no StaffUserAccessGroup or
            // AccessGroupUnit row is left pointing at a removed group id.
            ExecuteNonQuery("DELETE FROM dbo.StaffUserAccessGroup");
            ExecuteNonQuery("DELETE FROM dbo.AccessGroup");

            // Map some known staff groups to access groups with fixed Id 
            ExecuteScriptResource(@"Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V290_to_V300_ClinicalAccess.sql");

            // Only non-deleted groups of type 0 are migrated. Columns are read by position: 0 id,
            // 1 name, 2 description, 3 unitRights.
            var staffGroupRows = ExecuteQuery(@"SELECT id, name, description, unitRights
          FROM dbo.StaffGroup AS sg
          WHERE sg.isDeleted = 0 AND sg.type = 0");

            foreach (var staffGroupRow in staffGroupRows)
            {
                // insert link between staffgroup and access group, staffgroup effectively becomes access group for now
                var staffGroupId = (Guid)staffGroupRow[0];
                var name = staffGroupRow[1].ToString();
                // Unboxing to short requires unitRights to come back as smallint; any other column
                // type throws InvalidCastException here.
                var unitRights = (short)staffGroupRow[3];

                var restrictedAccessFlagSetForStaffGroup = (unitRights & 16) == 16;
                var createAccessGroup = restrictedAccessFlagSetForStaffGroup;

                // Groups with bit 16 set all share one fixed access group id and get no
                // AccessGroup or AccessGroupUnit row here, only staff links. Every other group
                // gets an id derived from its own id string.
                var accessGroupId = restrictedAccessFlagSetForStaffGroup ? new Guid("2d98aa28-245e-466f-ada6-da8224b7ca41") : GuidDeterministic.Create(staffGroupId.ToString());

                if (!restrictedAccessFlagSetForStaffGroup)
                {
                    var staffGroupUnitParam = new Dictionary<string, object>
                    {
                        {"@StaffGroupId", staffGroupId}
                    };
                    // Units are fetched per group. A group with no live StaffGroupUnit rows gets
                    // no access group, and because createAccessGroup stays false it gets no staff
                    // links either.
                    var staffGroupUnits = ExecuteQuery("SELECT id, unitFk FROM dbo.StaffGroupUnit where staffGroupFk = @StaffGroupId AND isDeleted = 0", staffGroupUnitParam);

                    if (staffGroupUnits.Any())
                    {
                        // E.g. a group named 'all access', in any letter case, becomes 'All Access
                        // 1'; every other name passes through unchanged.
                        if (name.Equals("All Access", StringComparison.OrdinalIgnoreCase))
                        {
                            // This name has a unique index on it, allowing us to do this
                            // can't modify within the loop that reads this table otherwise, attempts to prepare second command on command which still has unread data at the connection level.
                            name = "All Access 1";
                        }

                        createAccessGroup = true;
                        InsertAccessGroup(accessGroupId, name, staffGroupRow[2].ToString());

                        Log.Info("Migrated staff clinical access " + name + " from staff group.");

                        foreach (var staffGroupUnitRow in staffGroupUnits)
                        {
                            var unitId = (Guid)staffGroupUnitRow[1];
                            // E.g. access group A and unit U give the input string "A|U", so each
                            // pair gets its own row id.
                            var accessGroupUnitId = GuidDeterministic.Create($"{accessGroupId}|{unitId}");
                            InsertAccessGroupUnit(accessGroupUnitId, unitId, accessGroupId);
                        }
                    }
                }

                // now, link staff to this new access group
                if (createAccessGroup)
                {
                    var accessGroupParam = new Dictionary<string, object>
                    {
                        {"@StaffGroupId", staffGroupId}
                    };
                    // Staff are found through the old StaffUser.staffGroupFk column and limited to
                    // non-deleted users.
                    var staffIds = ExecuteQuery("SELECT id FROM dbo.StaffUser where staffGroupFk = @StaffGroupId AND isDeleted = 0", accessGroupParam)
                        .Select(userRow => (Guid) userRow[0]).ToArray();

                    foreach (var staffUserId in staffIds)
                    {
                        // The key string puts the user first and the group second, the reverse of
                        // the AccessGroupUnit key.
                        var staffUserAccessGroupId = GuidDeterministic.Create($"{staffUserId}|{accessGroupId}");
                        InsertStaffUserAccessGroup(staffUserAccessGroupId, staffUserId, accessGroupId);
                    }
                }
            }
        }

        private void InsertAccessGroup(Guid id, string name, string description)
        {
            var parameters = new Dictionary<string, object>
            {
                {"@id", id},
                {"@name", name},
                {"@description", description}
            };

            // canAccessAllUnits is always 0 here, so the group's units come only from its
            // AccessGroupUnit rows.
            ExecuteNonQuery(@"INSERT INTO dbo.AccessGroup (id, name, description, canAccessAllUnits)
	        VALUES(@id, @name, @description, 0)", parameters);
        }

        private void InsertAccessGroupUnit(Guid id, Guid unitId, Guid accessGroupId)
        {
            var parameters = new Dictionary<string, object>
            {
                {"@id", id},
                {"@unitId", unitId},
                {"@accessGroupId", accessGroupId}
            };

            ExecuteNonQuery(@"INSERT INTO dbo.AccessGroupUnit(id, unitFk, accessGroupFk)
          VALUES(@id, @unitId, @accessGroupId)", parameters);
        }

        private void InsertStaffUserAccessGroup(Guid id, Guid staffUserId, Guid accessGroupId)
        {
            var parameters = new Dictionary<string, object>
            {
                {"@id", id},
                {"@staffUserId", staffUserId},
                {"@accessGroupId", accessGroupId}
            };

            ExecuteNonQuery(@"INSERT INTO dbo.StaffUserAccessGroup(id, staffUserFk, accessGroupFk)
          VALUES(@id, @staffUserId, @accessGroupId)", parameters);
        }

        private void Insert3DMobileMeasurementsConfigurationSettings()
        {
            // Inserted unconditionally with syncAllowed 1; there is no existence check.
            ExecuteNonQuery("INSERT INTO Configuration (name, value, syncAllowed) VALUES ('3d-mobile.measurement-parameters.outline-context-inside-max-points', '500', 1)");
        }

        private void CreateStaffUserSettingsTable()
        {
            Log.Info("Create StaffUserSettings and migrate from StaffUser.");
            ExecuteScriptResource(@"Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V290_to_V300_CreateStaffUserSettingsAndMigrate.sql");
        }

        private void UpdateAttributeSetNames()
        {
            // Seven UPDATEs in one batch. Each renames attribute sets linked through
            // AttributeSetAssessmentType to one assessment type, chosen by name. They run in
            // order, so a 'Details' set linked to both Admission and Discharge Assessment is
            // renamed by the first statement and no longer matches the second.
            string script = @" UPDATE ats SET ats.name = 'Admission Details'
                              FROM   AssessmentType at
                              JOIN   AttributeSetAssessmentType asas on at.id = asas.assessmentTypeFk
                              JOIN   AttributeSet ats on ats.id = asas.attributeSetFk
                              WHERE  ats.name = 'Details' AND at.name = 'Admission Assessment'

                              UPDATE ats SET ats.name = 'Discharge Details'
                              FROM   AssessmentType at
                              JOIN   AttributeSetAssessmentType asas on at.id = asas.assessmentTypeFk
                              JOIN   AttributeSet ats on ats.id = asas.attributeSetFk
                              WHERE  ats.name = 'Details' AND at.name = 'Discharge Assessment'

                              UPDATE ats SET ats.name = 'Right Lower Limb'
                              FROM   AssessmentType at
                              JOIN   AttributeSetAssessmentType asas on at.id = asas.assessmentTypeFk
                              JOIN   AttributeSet ats on ats.id = asas.attributeSetFk
                              WHERE  ats.name = 'Right' AND at.name = 'Lower Limb Assessment'

                              UPDATE ats SET ats.name = 'Left Lower Limb'
                              FROM   AssessmentType at
                              JOIN   AttributeSetAssessmentType asas on at.id = asas.assessmentTypeFk
                              JOIN   AttributeSet ats on ats.id = asas.attributeSetFk
                              WHERE  ats.name = 'Left' AND at.name = 'Lower Limb Assessment'

                              UPDATE ats SET ats.name = 'SilhouetteLite Images'
                              FROM   AssessmentType at
                              JOIN   AttributeSetAssessmentType asas on at.id = asas.assessmentTypeFk
                              JOIN   AttributeSet ats on ats.id = asas.attributeSetFk
                              WHERE  ats.name = 'Details' AND at.name = 'SilhouetteLite Assessment'

                              UPDATE ats SET ats.name = 'Wound Images'
                              FROM   AssessmentType at
                              JOIN   AttributeSetAssessmentType asas on at.id = asas.assessmentTypeFk
                              JOIN   AttributeSet ats on ats.id = asas.attributeSetFk
                              WHERE  ats.name = 'Images' AND at.name = 'Wound Assessment'

                              UPDATE ats SET ats.name = 'Wound Details'
                              FROM   AssessmentType at
                              JOIN   AttributeSetAssessmentType asas on at.id = asas.assessmentTypeFk
                              JOIN   AttributeSet ats on ats.id = asas.attributeSetFk
                              WHERE  ats.name = 'Details' AND at.name = 'Wound Assessment'";

            ExecuteNonQuery(script);
        }

        private void CreateStaffUserPatientShortlistPinTable()
        {
            ExecuteScriptResource(@"Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V290_to_V300_CreateStaffUserPatientShortlistPinTable.sql");
        }

        private void AddApplyShortlistColumnToDefaultUnitFilter()
        {
            // The existence check lets this step run again without failing on a duplicate column.
            if (ColumnExists("DefaultUnitFilter", "ApplyShortlistFilter"))
            {
                return;
            }

            CreateColumn("DefaultUnitFilter", "ApplyShortlistFilter", "BIT", true, "0");
        }

        private void Insert3DMobileConfigurationSetting()
        {
            // Four settings are inserted with syncAllowed 0, with no check for existing rows.
            ExecuteNonQuery("INSERT INTO Configuration (name, value, syncAllowed) VALUES ('3d-mobile.processing-service.url', '', 0)");
            ExecuteNonQuery("INSERT INTO Configuration (name, value, syncAllowed) VALUES ('3d-mobile.processing-service.token-scope', '', 0)");
            ExecuteNonQuery("INSERT INTO Configuration (name, value, syncAllowed) VALUES ('3d-mobile.processing-service.authority-url', '', 0)");
            ExecuteNonQuery("INSERT INTO Configuration (name, value, syncAllowed) VALUES ('3d-mobile.processing-service.client-id', '', 0)");
        }

        private void AddImagingPermissions()
        {
            // When the column already exists, the type-0 backfill below is skipped as well.
            if (ColumnExists("StaffGroup", "imagingRights"))
            {
                return;
            }

            CreateColumn("StaffGroup", "imagingRights", "smallint", true, "0");
            // Only type-0 groups are set to 1; groups of other types keep the value the column was
            // created with.
            ExecuteNonQuery(@"update StaffGroup set imagingRights = 1 where type = 0");
        }
    }
}
