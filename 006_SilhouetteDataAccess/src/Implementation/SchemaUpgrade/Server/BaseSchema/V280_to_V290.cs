/*
 * Upgrades a database schema from version 28.0 to 29.0, for both Connect and non-Connect
 * databases. OnUpgrade first does work that depends on the upgrader type: for syncing Connect it
 * moves files from the common data root into a per-user folder, and for standalone Connect it
 * resets staff groups and runs a users script. It then runs a fixed sequence of SQL steps:
 * embedded scripts, configuration inserts, token-service client changes, and copying staff-group
 * unit access into access-group rows. Some steps check IsServer or IsCreatingNewDatabase
 * themselves and do nothing when those don't apply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dapper;
using Silhouette.Common;
using Silhouette.Common.Util;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
    /// <summary>
    /// The two attributes register the same upgrade for IsConnect false and true, so one class
    /// handles both kinds of database.
    /// </summary>
    [DatabaseUpgradeItemAttribute(OriginalSchemaVersion = "28.0", UpgradedSchemaVersion = "29.0", IsConnect = false)]
    [DatabaseUpgradeItemAttribute(OriginalSchemaVersion = "28.0", UpgradedSchemaVersion = "29.0", IsConnect = true)]
    class V280_to_V290 : DatabaseUpgradeItem
    {
        protected override Version OnUpgrade()
        {
            if (UpgradeType == DatabaseUpgraderType.SilhouetteConnectSyncing)
            {
                // A new database has no earlier files to relocate, and both directories are needed
                // to build the source and destination paths, so the move is skipped unless all
                // three conditions hold.
                if (!IsCreatingNewDatabase && DataRootDirectory != null && UserProgramDataDirectory != null)
                {
                    MoveSyncingConnectDataToUserFolder();
                }
            } else if (UpgradeType == DatabaseUpgraderType.SilhouetteConnectStandalone)
            {
                ConfigureStandaloneConnectUsersAndGroups();
            }

            // These steps run for every upgrader type in this order. Steps meant only for a server
            // return early inside themselves when IsServer is false.
            InsertPasswordResetEmailTemplate();
            CreatePasswordResetRequestTable();
            UpdateSilhouetteCentralClientUri();
            RemoveOldPasswordResetTables();
            AddAssignedToUnitDateColumn();
            AddSurfaceModelAuxiliaryTables();
            CreatePatientFilterCriteriaTable();
            CreatePatientUnitFilterTable();
            InsertSilhouetteConfigurationSettings();
            Insert3DMobileMeasurementsConfigurationSettings();
            Insert3DMobileParameterOverrideConfigurationSetting();
            Insert3DMobileImageResizingConfigurationSetting();
            // The access-group migration below writes to dbo.AccessGroup and dbo.AccessGroupUnit,
            // so it runs after this clinical access script.
            CreateClinicalAccessTables();
            MigrateAccessGroupFromStaffGroup();
            MakeImageCaptureWidthAndHeightNull();
            EnableApiCallFromCentralToTokenService();
            RemoveCanSyncPermissionFromExistingGroups();
            // The version returned comes from the base class. It is not computed from the steps
            // above.
            return GetUpgradedSchemaVersion();
        }

        private void MoveSyncingConnectDataToUserFolder()
        {
            // The user root must exist before anything is moved into it. CreateDirectory does
            // nothing if the folder is already there.
            Directory.CreateDirectory(UserProgramDataDirectory);

            // Each helper below takes care of its own missing sources. A failure in one of them
            // throws and stops the remaining moves.
            MoveClinicalDataToUserFolder();
            MoveCustomerLogoToUserFolder();
            MoveSyncedSettingsFilesToUserFolder();
            MoveReportTemplateFilesToUserFolder();
        }

        private void MoveReportTemplateFilesToUserFolder()
        {
            var reportsFolder = Path.Combine(DataRootDirectory, "Reports");
            var userReportsFolder = Path.Combine(UserProgramDataDirectory, "Reports");
            // Reports moves as a whole directory, so the upgrade throws if the user's Reports
            // folder already exists and holds anything.
            MoveDirectoryFromCommonToUserFolders(reportsFolder, userReportsFolder);
        }

        private void MoveSyncedSettingsFilesToUserFolder()
        {
            var settingsFolderUser = Path.Combine(UserProgramDataDirectory, "Settings");
            // File.Move does not create missing parent folders, so the Settings folder is created
            // before either file is moved into it.
            Directory.CreateDirectory(settingsFolderUser);

            var orgSettingsFileCommon = Path.Combine(DataRootDirectory, "Settings", "OrganisationSettings.xml");
            var orgSettingsFileUser = Path.Combine(UserProgramDataDirectory, "Settings", "OrganisationSettings.xml");
            MoveFileFromCommonToUserFolders(orgSettingsFileCommon, orgSettingsFileUser);

            var supportInfoCommon = Path.Combine(DataRootDirectory, "Settings", "support.txt");
            var supportInfoUser = Path.Combine(UserProgramDataDirectory, "Settings", "support.txt");
            MoveFileFromCommonToUserFolders(supportInfoCommon, supportInfoUser);
        }

        private void MoveCustomerLogoToUserFolder()
        {
            var customerLogoPathCommon = Path.Combine(DataRootDirectory, "customer-logo.png");
            var customerLogoPathUser = Path.Combine(UserProgramDataDirectory, "customer-logo.png");
            MoveFileFromCommonToUserFolders(customerLogoPathCommon, customerLogoPathUser);
        }

        /// <summary>
        /// Copy-then-overwrite semantics: a missing source file is skipped without error. An
        /// existing destination is deleted first, because File.Move throws when the target exists.
        /// Any exception is logged with both paths and rethrown, which aborts the upgrade.
        /// </summary>
        private static void MoveFileFromCommonToUserFolders(string commonFilePath, string userFilePath)
        {
            try
            {
                if (File.Exists(commonFilePath))
                {
                    if (File.Exists(userFilePath))
                    {
                        File.Delete(userFilePath);
                    }

                    File.Move(commonFilePath, userFilePath);
                }
            }
            catch
            {
                Log.ErrorFormat("Error moving file '{0}' to '{1}'", commonFilePath, userFilePath);
                throw;
            }
        }

        /// <summary>
        /// Does nothing when the source is absent. Directory.Move needs the destination not to
        /// exist, so an empty destination is deleted first. A non-empty destination causes an
        /// ApplicationException instead of a merge.
        /// </summary>
        private static void MoveDirectoryFromCommonToUserFolders(string commonDirectory, string userDirectory)
        {
            if (!Directory.Exists(commonDirectory))
            {
                return;
            }

            if (Directory.Exists(userDirectory))
            {
                // Despite the variable's name, this check is applied to any destination passed in,
                // such as Reports, not only clinical data.
                var clinicalDataFolderEmpty = !Directory.EnumerateFileSystemEntries(userDirectory).Any();
                if (clinicalDataFolderEmpty)
                {
                    Directory.Delete(userDirectory);
                }
                else
                {
                    throw new ApplicationException(
                        "Unable to move '" + commonDirectory + "' folder to '" + userDirectory +
                        "', as directory already exists.");
                }
            }

            Directory.Move(commonDirectory, userDirectory);
        }


        private void MoveClinicalDataToUserFolder()
        {
            var clinicalDataRootFolder = Path.Combine(DataRootDirectory, "Data");
            var userClinicalDataFolder = Path.Combine(UserProgramDataDirectory, "Data");

            // If there is no common Data folder, nothing is created or deleted in the user folder.
            if (Directory.Exists(clinicalDataRootFolder))
            {
                Directory.CreateDirectory(userClinicalDataFolder);

                // Only these three subfolders are carried over into the user's Data folder.
                var clinicalSubFolders = new[]
                {
                    "Sdrs",
                    "Backup",
                    "Exports"
                };

                foreach (var clinicalSubFolderName in clinicalSubFolders)
                {
                    var commonFolderPath = Path.Combine(clinicalDataRootFolder, clinicalSubFolderName);
                    var userFolderPath = Path.Combine(userClinicalDataFolder, clinicalSubFolderName);
                    MoveDirectoryFromCommonToUserFolders(commonFolderPath, userFolderPath);
                }
                // The common Data folder is then deleted recursively. Anything in it other than
                // the three moved subfolders is removed too, for example a Data/Logs folder would
                // be lost.
                Directory.Delete(clinicalDataRootFolder, true);
            }
        }

        private void MakeImageCaptureWidthAndHeightNull()
        {
            // After this, ImageCapture rows can be stored without a known width or height.
            ExecuteNonQuery("ALTER TABLE ImageCapture ALTER COLUMN width int NULL");
            ExecuteNonQuery("ALTER TABLE ImageCapture ALTER COLUMN height int NULL");
        }


        private void RemoveOldPasswordResetTables()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V280_to_V290_RemoveOldPasswordResetTables.sql");
        }

        private void UpdateSilhouetteCentralClientUri()
        {
            // Runs only on a server upgrading an existing database. It copies the RootUrl
            // environment variable into the silhouette_central client's ClientUri.
            if (IsServer && !IsCreatingNewDatabase)
            {
                var rootUrl = this.ExecuteScalar<string>("SELECT value From dbo.EnvironmentVariable WHERE name = 'RootUrl'");
                // When RootUrl is null or empty, the client row is left unchanged.
                if (!string.IsNullOrEmpty(rootUrl))
                {
                    var parameters = new Dictionary<string, object> {{"@rootUrl", rootUrl}};
                    ExecuteNonQuery("UPDATE sts.Clients SET ClientUri = @rootUrl WHERE ClientId = 'silhouette_central'", parameters);
                }
            }
        }

        private void CreatePasswordResetRequestTable()
        {
            if (!IsServer) { return; }

            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V280_to_V290_PasswordResetRequest.sql");
        }

        private void InsertPasswordResetEmailTemplate()
        {
            if (!IsServer) { return; }

            // The id comes from DataAccessConstants and the row's fileName is
            // PasswordResetEmailTemplate. The template file written below uses that name with a
            // .cshtml extension.
            ExecuteNonQuery($@"INSERT INTO EmailTemplateFile (id, fileName, createdDate, displayFilename, subject)
                             VALUES('{DataAccessConstants.EmailTemplateFilePasswordReset}', 'PasswordResetEmailTemplate', GETUTCDATE(), 'DefaultPasswordResetTemplate.cshtml', 'Reset your Silhouette password')");

            // Without a DataRootDirectory, this relative path resolves against the process's
            // current working directory.
            var filePath = "EmailTemplates";
            if (!string.IsNullOrEmpty(DataRootDirectory))
            {
                filePath = Path.Combine(DataRootDirectory, "EmailTemplates");
            }

            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }

            var resourceName = "Silhouette.DataAccess.Email.DefaultPasswordResetTemplate.cshtml";
            // The embedded template's contents are read as text. WriteAllText then creates the
            // file, or replaces it if it already exists.
            var contents = GetManifestResourceStream(resourceName);
            var fullFilePath = Path.Combine(filePath, "PasswordResetEmailTemplate.cshtml");
            File.WriteAllText(fullFilePath, contents);
        }

        private void AddAssignedToUnitDateColumn()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V280_to_V290_AddAssignedToUnitDateColumn.sql");
        }

        private void AddSurfaceModelAuxiliaryTables()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V280_to_V290_AddSurfaceModelAuxiliaryTables.sql");
        }

        private void CreatePatientFilterCriteriaTable()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V280_to_V290_CreatePatientFilterCriteriaTable.sql");
        }

        private void CreatePatientUnitFilterTable()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V280_to_V290_CreatePatientUnitFilterTable.sql");
        }

        private void ConfigureStandaloneConnectUsersAndGroups()
        {
            // remove existing groups and units
            if (IsCreatingNewDatabase){
                // These statements only flag rows as deleted: every staff group, unit link and
                // assessment-type link is marked isDeleted, and nothing is removed. On an existing
                // database this reset is skipped and only the script below runs.
                ExecuteNonQuery("UPDATE dbo.StaffGroup SET isDeleted = 1");
                ExecuteNonQuery("UPDATE dbo.StaffGroupUnit SET isDeleted = 1");
                ExecuteNonQuery("UPDATE dbo.StaffGroupAssessmentType SET isDeleted = 1");
            }
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V280_to_V290_StandaloneConnectUsers.sql");
        }

        private void InsertSilhouetteConfigurationSettings()
        {
            // Each value is read from the organisation settings XML. When a node is missing, its
            // default is used instead: 120, 5 and 900.
            var document = GetOrganisationSettingsXmlFile();

            string idleTimeNoImages = HelperMethods.GetValueFromOrgSettingsXml(document, "//M2IdleTimeNoImages") ?? "120";
            string idleTimeWithImagesCount = HelperMethods.GetValueFromOrgSettingsXml(document, "//M2IdleTimeoutWithImagesCount") ?? "5";
            string sleepTimeBeforeTurnOff = HelperMethods.GetValueFromOrgSettingsXml(document, "//M2SleepTimeBeforeTurnOff") ?? "900";

            // Values are passed as parameters, not concatenated into the SQL. syncAllowed is 1 for
            // all three settings.
            ExecuteNonQuery("INSERT INTO Configuration (name, value, syncAllowed) VALUES ('star2.idle-time-no-images-seconds', @value, 1)", new Dictionary<string, object> { { "@value", idleTimeNoImages } });
            ExecuteNonQuery("INSERT INTO Configuration (name, value, syncAllowed) VALUES ('star2.idle-timeout-with-images-count', @value, 1)", new Dictionary<string, object> { { "@value", idleTimeWithImagesCount } });
            ExecuteNonQuery("INSERT INTO Configuration (name, value, syncAllowed) VALUES ('star2.sleep-time-before-turn-off-seconds', @value, 1)", new Dictionary<string, object> { { "@value", sleepTimeBeforeTurnOff } });
        }

        private void Insert3DMobileMeasurementsConfigurationSettings()
        {
            // These measurement defaults are inserted with syncAllowed 1. The outside keep radius
            // starts as an empty string rather than a number.
            ExecuteNonQuery("INSERT INTO Configuration (name, value, syncAllowed) VALUES ('3d-mobile.measurement-parameters.outline-outside-keep-radius-pixels', '', 1)");
            ExecuteNonQuery("INSERT INTO Configuration (name, value, syncAllowed) VALUES ('3d-mobile.measurement-parameters.outline-outside-max-points', '500', 1)");
            ExecuteNonQuery("INSERT INTO Configuration (name, value, syncAllowed) VALUES ('3d-mobile.measurement-parameters.outline-outside-resample-maxspacing-pixels', '50', 1)");
            ExecuteNonQuery("INSERT INTO Configuration (name, value, syncAllowed) VALUES ('3d-mobile.measurement-parameters.ruler-outside-keep-radius-pixels', '5', 1)");
            ExecuteNonQuery("INSERT INTO Configuration (name, value, syncAllowed) VALUES ('3d-mobile.measurement-parameters.ruler-outside-max-points', '500', 1)");
            ExecuteNonQuery("INSERT INTO Configuration (name, value, syncAllowed) VALUES ('3d-mobile.measurement-parameters.measurement-1d-resample-max-spacing-mm', '3', 1)");
            ExecuteNonQuery("INSERT INTO Configuration (name, value, syncAllowed) VALUES ('3d-mobile.measurement-parameters.max-depth-percentile', '99', 1)");
        }

        private void Insert3DMobileParameterOverrideConfigurationSetting()
        {
            // syncAllowed 0 keeps the JSON overrides setting out of syncing. Its value starts
            // empty.
            ExecuteNonQuery("INSERT INTO Configuration (name, value, syncAllowed) VALUES ('3d-mobile.processing-overrides.all-as-json', '', 0)");
        }

        private void Insert3DMobileImageResizingConfigurationSetting()
        {
            // The client threshold and the secondary pixel count both start at 3145728, while the
            // primary pixel count starts empty. All three settings have syncAllowed 0.
            ExecuteNonQuery("INSERT INTO Configuration (name, value, syncAllowed) VALUES ('3d-mobile.upload-image-resize.client-size-threshold', '3145728', 0)");
            ExecuteNonQuery("INSERT INTO Configuration (name, value, syncAllowed) VALUES ('3d-mobile.upload-image-resize.primary-max-pixel-count', '', 0)");
            ExecuteNonQuery("INSERT INTO Configuration (name, value, syncAllowed) VALUES ('3d-mobile.upload-image-resize.secondary-max-pixel-count', '3145728', 0)");
        }

        private void CreateClinicalAccessTables()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V280_to_V290_ClinicalAccess.sql");
        }

        private void MigrateAccessGroupFromStaffGroup()
        {
            // Selects clinical user groups (type 0) that are not deleted, lack bit 16 in
            // unitRights, and have at least one live unit link. For example, unitRights 18
            // includes bit 16 and is skipped, while unitRights 2 is migrated.
            var groups = ExecuteQuery(@"SELECT id, name, description
          FROM dbo.StaffGroup AS sg
          WHERE (16 & unitRights) != 16 AND -- no all unit access
	          sg.isDeleted = 0 AND
	          sg.type = 0 AND -- Clinical User Group
            EXISTS (SELECT * FROM dbo.StaffGroupUnit AS sgu WHERE sg.id = sgu.staffGroupFk AND sgu.isDeleted = 0)");

            foreach (var group in groups)
            {
                // Row columns are read by position: 0 is id, 1 is name, 2 is description.
                var groupId = (Guid)group[0];
                var nameStaffGroupToMigrate = group[1].ToString();
                // The name "All Access" is matched case-insensitively and migrated as "All Access
                // 1". The upgrade fails if another selected group already uses that name. Only the
                // groups returned by the query are checked.
                if (String.Equals(nameStaffGroupToMigrate, "All Access", StringComparison.OrdinalIgnoreCase))
                {
                    var newNameAccessGroup = "All Access 1";
                    if (groups.Any(s => String.Equals(s[1].ToString(), newNameAccessGroup, StringComparison.OrdinalIgnoreCase)))
                    {
                        throw new InvalidOperationException("Cannot migrate " + nameStaffGroupToMigrate + " staff group to "+ newNameAccessGroup + " clinical access group. Please make sure the name " + newNameAccessGroup + " is not being used in staff group.");
                    }
                    nameStaffGroupToMigrate = newNameAccessGroup;
                }

                // The access group id is derived from the staff group id, so the same staff group
                // always maps to the same access group id. Each unit link id is built the same
                // way, from the string "accessGroupId|unitId".
                Guid accessGroupId = GuidDeterministic.Create(groupId.ToString());
                // canAccessAllUnits is false because the query excluded groups that have the
                // all-units bit.
                InsertAccessGroup(accessGroupId, nameStaffGroupToMigrate, group[2].ToString(), false);

                // Only the group's live unit links are copied. Column 1 (unitFk) becomes the
                // access group's unit.
                var units = ExecuteQuery($@"SELECT id, unitFk FROM dbo.StaffGroupUnit where staffGroupFk = '{groupId}' AND isDeleted = 0");

                Log.Info("Migrated staff clinical access " + nameStaffGroupToMigrate + " from staff group.");

                foreach (var unit in units)
                {
                    var unitId = (Guid)unit[1];
                    Guid accessGroupUnitId = GuidDeterministic.Create($"{accessGroupId}|{unitId}");
                    InsertAccessGroupUnit(accessGroupUnitId, unitId, accessGroupId);
                }
            }
        }

        private void InsertAccessGroup(Guid id, string name, string description, bool canAccessAllUnits)
        {
            var paramsList = new Dictionary<string, object>
            {
                {"@id", id},
                {"@name", name},
                {"@description", description},
                {"@canAccessAllUnits", canAccessAllUnits}
            };

            ExecuteNonQuery(@"INSERT INTO dbo.AccessGroup (id, name, description, canAccessAllUnits)
	        VALUES(@id, @name, @description, @canAccessAllUnits)", paramsList);
        }

        private void InsertAccessGroupUnit(Guid id, Guid unitId, Guid accessGroupId)
        {
            var paramsList = new Dictionary<string, object>
            {
                {"@id", id},
                {"@unitId", unitId},
                {"@accessGroupId", accessGroupId}
            };

            ExecuteNonQuery(@"INSERT INTO dbo.AccessGroupUnit(id, unitFk, accessGroupFk)
          VALUES(@id, @unitId, @accessGroupId)", paramsList);
        }

        private void EnableApiCallFromCentralToTokenService()
        {
            if (IsServer)
            {
                // Reads the integer row Id of the silhouette_central client. The scope, grant type
                // and lifetime changes below all refer to this Id.
                var centralClientId = this.ExecuteScalar<int>("SELECT Id From sts.Clients WHERE ClientId = 'silhouette_central'");
                var paramsList = new Dictionary<string, object> { { "@centralClientId", centralClientId } };

                // Adds the IdentityServerApi scope, then grants that scope and the refresh_token
                // grant type to the central client.
                ExecuteNonQuery(@"INSERT INTO sts.ApiScopes (Enabled, Name, DisplayName, Description, Required, Emphasize, ShowInDiscoveryDocument)
            VALUES (1, N'IdentityServerApi', N'Identity Server Local Api', N'Identity Server Local Api', 0, 0, 1)");

                ExecuteNonQuery(@"INSERT INTO sts.ClientScopes (Scope, ClientId)
            VALUES(N'IdentityServerApi', @centralClientId)", paramsList);

                ExecuteNonQuery(@"INSERT INTO sts.ClientGrantTypes (GrantType, ClientId)
            VALUES('refresh_token', @centralClientId)", paramsList);

                // AbsoluteRefreshTokenLifetime is in seconds, so 2592000 is 30 days (2592000 /
                // 86400).
                ExecuteNonQuery("UPDATE sts.Clients SET AbsoluteRefreshTokenLifetime = 2592000 WHERE Id = @centralClientId", paramsList);
            }
        }

        private void RemoveCanSyncPermissionFromExistingGroups()
        {
            // Clears the CanSync bit in productRights on every StaffGroup row, including deleted
            // ones, and leaves all other bits as they are. A row holding CanSync plus one other
            // right keeps only that other right. The flag value is cast to long and concatenated
            // into the SQL.
            ExecuteNonQuery("UPDATE dbo.StaffGroup SET productRights = productRights & ~"+(long)ClinicalProductPermissions.CanSync);
        }
    }
}
