/*
 * Upgrades the base schema from 27.0 to 28.0 for both IsConnect values. Before the upgrade,
 * OnMissingUpgradePrecondition makes a server upgrade of an existing database require an absolute
 * OpenIdConnectAuthority URI in the machine settings XML. OnUpgrade then runs a fixed sequence. It
 * widens the log tables, soft-deletes LDAP users and groups before dropping their LDAP columns,
 * and creates and fills the security token service tables. It also registers the redirect URIs,
 * drops IdentityClient, and moves password data into its own tables. Many steps run only when
 * IsServer is true, and the order matters because later steps read tables and columns that earlier
 * steps create or still need.
 */
using System;
using System.Xml;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "27.0", UpgradedSchemaVersion = "28.0", IsConnect = false)]
    [DatabaseUpgradeItem(OriginalSchemaVersion = "27.0", UpgradedSchemaVersion = "28.0", IsConnect = true)]
    internal class V270_to_V280 : DatabaseUpgradeItem
    {
        protected override MissingUpgradePrecondition OnMissingUpgradePrecondition()
        {
            // New databases and non-server installs have nothing to migrate, so they never need
            // the authority.
            if (IsCreatingNewDatabase || !IsServer)
            {
                return Framework.MissingUpgradePrecondition.None;
            }

            // Check that the machine.settings.xml file has a valid OpenIdConnectAuthority
            // needed to fill the tables with Silhouette Central data
            var machineSettings = GetMachineSettingsXmlFile();
            // The "//" XPath matches the element anywhere in the file and takes the first match.
            XmlNode oidcAuthorityNode = machineSettings.SelectSingleNode("//OpenIdConnectAuthority");
            if (oidcAuthorityNode != null && Uri.TryCreate(oidcAuthorityNode.InnerText, UriKind.Absolute, out _))
            {
                return Framework.MissingUpgradePrecondition.None;
            }

            return Framework.MissingUpgradePrecondition.SecurityTokenServiceAuthority;
        }

        protected override Version OnUpgrade()
        {
            UpdateAuditLogTable();
            UpdateViewLogTable();
            UpdateLoginAttemptLogTable();

            if (IsServer)
            {
                // This updates IdentityClient while it still exists, before
                // RemoveIdentityClientTable drops it.
                UpdateIntegrationEngineClient();
            }

            // This runs before DropLdapConcerns because it filters on ldapDirectoryFk, which that
            // step removes.
            DeleteLdapGroupsAndUsers();
            DropLdapConcerns();
            CreateSecurityTokenServiceTables();
            FillSecurityTokenTables();

            // This reads sts.Clients, so it must follow the create and fill steps above.
            SetSecurityTokenServiceRedirectUrisOnUpgrade();

            RemoveIdentityClientTable();

            CreateSfmTables();

            UpdateTablesWithNewPasswordFormatColumns();

            SupportExternalLogin();

            CreateKeyManagementTables();

            MovePasswordColumnsToSeperateTable();

            InsertSilhouetteConfigurationSettings();

            EnsureNoUnitUsersDoNotHaveManageUsersGroupsPermission();

            CreateDefaultUnitFilterTable();

            return GetUpgradedSchemaVersion();
        }

        private void MovePasswordColumnsToSeperateTable()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V270_to_V280_StaffUserPassword.sql");

            if (IsServer)
            {
                // Each staff user with a non-null password gets one StaffUserPassword row with a
                // new id. Users without a password get none.
                ExecuteNonQuery("INSERT INTO dbo.StaffUserPassword (id, staffUserFk, password, passwordSalt, passwordVersion, lastPasswordChangeDate) " +
                                "SELECT NEWID(), id, password, passwordSalt, passwordVersion, lastPasswordChangeDate " +
                                "FROM dbo.StaffUser WHERE password IS NOT NULL;");

                // Copy the password hashes into the password history table
                ExecuteNonQuery("INSERT INTO dbo.PasswordHistory (staffUserFk, password, passwordSalt, passwordVersion, lastUsed) " +
                                "SELECT staffUserFk, password, passwordSalt, passwordVersion, lastPasswordChangeDate " +
                                "FROM dbo.StaffUserPassword");

                // The default constraint is dropped first, because SQL Server won't drop
                // lastPasswordChangeDate while a default is bound to it.
                DropConstraint("StaffUser", "DF__StaffUser__lastPasswordChangeDate", "dbo");
            }
            else
            {
                // Information that should not be carried over, so delete
                ExecuteNonQuery("DELETE FROM [dbo].[PasswordHistory]");
            }

            // Both server and clients drop these columns, so on a client the password data is not
            // kept.
            DropColumn("StaffUser", "password", "dbo");
            DropColumn("StaffUser", "lastPasswordChangeDate", "dbo");
            DropColumn("StaffUser", "passwordSalt", "dbo");
            DropColumn("StaffUser", "passwordVersion", "dbo");
        }

        private void EnsureNoUnitUsersDoNotHaveManageUsersGroupsPermission()
        {
            // This clears the value-8 bit in userRights for type 0 groups whose unitRights lacks
            // the value-16 bit and which have no non-deleted StaffGroupUnit rows. For example,
            // userRights 12 becomes 12 & ~8 = 4. Groups with a live unit link are untouched.
            ExecuteNonQuery("UPDATE StaffGroup SET userRights = userRights & (~8) WHERE id in " +
                "(SELECT id FROM StaffGroup WHERE unitRights & 16 = 0 AND [type] = 0 AND userRights & 8 = 8 AND (SELECT COUNT(*) FROM StaffGroupUnit WHERE StaffGroup.id = StaffGroupUnit.staffGroupFk AND StaffGroupUnit.isDeleted = 0) = 0)");
        }

        private void SupportExternalLogin()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V270_to_V280_ExternalLogin.sql");

            // The index is rebuilt with an extra externalAuthenticationProviderFk IS NULL filter,
            // so uniqueness applies only to users without an external provider. It is created
            // after the script, because the filter names that column.
            DropIndex("StaffUser", "IX_StaffUser_email");
            ExecuteNonQuery("CREATE UNIQUE NONCLUSTERED INDEX [IX_StaffUser_email] ON [StaffUser] (email) WHERE email IS NOT NULL AND email <> '' AND isdeleted = 0 AND [externalAuthenticationProviderFk] IS NULL");
        }

        private void SetSecurityTokenServiceRedirectUrisOnUpgrade()
        {
            // Only existing server databases are changed, and new databases and clients return at
            // once.
            if (!IsServer || IsCreatingNewDatabase)
            {
                return;
            }

            var existingUrl = ExecuteScalar<string>("SELECT value from EnvironmentVariable WHERE name = 'RootUrl'").Trim();
            existingUrl = System.Web.VirtualPathUtility.AppendTrailingSlash(existingUrl);

            var parameters = new System.Collections.Generic.Dictionary<string, object>();
            parameters.Add("Url", existingUrl);

            // The normalised URL is written back, so RootUrl and the redirect entries below hold
            // the same string.
            ExecuteNonQuery("UPDATE EnvironmentVariable SET value = @Url WHERE name = 'RootUrl'", parameters);

            // This looks up the numeric Id of the silhouette_central client filled earlier. The
            // same dictionary is reused, so @Url is still present for both inserts.
            int silhouetteCentralClientId = ExecuteScalar<int>("SELECT Id From sts.Clients WHERE ClientId = 'silhouette_central'");
            parameters.Add("ClientId", silhouetteCentralClientId);

            ExecuteNonQuery("INSERT INTO sts.ClientRedirectUris (RedirectUri, ClientId) VALUES (@Url, @ClientId)", parameters);
            ExecuteNonQuery("INSERT INTO sts.ClientPostLogoutRedirectUris (PostLogoutRedirectUri, ClientId) VALUES (@Url, @ClientId)", parameters);
        }

        private void RemoveIdentityClientTable()
        {
            if (IsServer)
            {
                DropTable("IdentityClient", "dbo");
            }
        }

        private void UpdateLoginAttemptLogTable()
        {
            // Making login NOT NULL requires every existing row to have a login, or SQL Server
            // rejects the change.
            ExecuteNonQuery("ALTER TABLE [LoginAttemptLog] ALTER COLUMN [method] int NULL");
            ExecuteNonQuery("ALTER TABLE [LoginAttemptLog] ALTER COLUMN [login] nvarchar(128) NOT NULL");
            ExecuteNonQuery("ALTER TABLE [LoginAttemptLog] ADD [clientId] nvarchar(64) NULL");
            ExecuteNonQuery("ALTER TABLE [LoginAttemptLog] ADD [provider] nvarchar(64) NULL");
        }

        private void UpdateAuditLogTable()
        {
            // Making staffUserFk nullable lets audit rows be written without a staff user.
            ExecuteNonQuery("ALTER TABLE [AuditLog] ALTER COLUMN [staffUserFk] uniqueidentifier NULL");
            ExecuteNonQuery("ALTER TABLE [AuditLog] ADD [clientId] nvarchar(64) NULL");

            if (IsServer)
            {
                // This default for archived is added only on the server.
                ExecuteNonQuery("ALTER TABLE [dbo].[AuditLog] ADD CONSTRAINT [DF_AuditLog_archived] DEFAULT (0) FOR [archived]");
            }
        }

        private void UpdateViewLogTable()
        {
            ExecuteNonQuery("ALTER TABLE [ViewLog] ALTER COLUMN [staffUserFk] uniqueidentifier NULL");
            ExecuteNonQuery("ALTER TABLE [ViewLog] ADD [clientId] nvarchar(64) NULL");
        }

        private void UpdateIntegrationEngineClient()
        {
            ExecuteNonQuery("UPDATE dbo.IdentityClient SET flow = 3, alwaysSendClientClaims = 1 where clientId = 'integration_engine'");
        }

        private void DeleteLdapGroupsAndUsers()
        {
            // ExecuteNonQuery returns the affected row count. If 3 active LDAP users are flagged,
            // the log reads "Deleted 3 LDAP users."; users that are already deleted are not
            // counted.
            int numUsersDeleted = ExecuteNonQuery("UPDATE StaffUser SET isDeleted = 1 WHERE ldapDirectoryFk IS NOT NULL AND isDeleted = 0");
            Log.Info($"Deleted {numUsersDeleted} LDAP users.");

            int numGroupsDeleted = ExecuteNonQuery("UPDATE StaffGroup SET isDeleted = 1 WHERE ldapDirectoryFk IS NOT NULL AND isDeleted = 0");
            Log.Info($"Deleted {numGroupsDeleted} LDAP groups.");
        }

        private void DropLdapConcerns()
        {
            // The foreign key is dropped before its column, and LDAPDirectory is dropped last,
            // after nothing references it.
            DropConstraint("StaffUser", "FK_StaffUser_LDAPDirectory", "dbo");
            DropColumn("StaffUser", "ldapDirectoryFk", "dbo");
            DropColumn("StaffUser", "authenticationId", "dbo");
            DropColumn("StaffUser", "distinguishedName", "dbo");
            DropColumn("StaffGroup", "ldapDirectoryFk", "dbo");
            DropColumn("StaffGroup", "authenticationId", "dbo");
            DropTable("LDAPDirectory", "dbo");
        }

        private void CreateSecurityTokenServiceTables()
        {
            if (IsServer)
            {
                ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V270_to_V280_CreateSecurityTokenServiceTables.sql");
            }
        }

        private void FillSecurityTokenTables()
        {
            if (IsServer)
            {
                ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V270_to_V280_FillSecurityTokenServiceTables.sql");
            }
        }

        private void CreateKeyManagementTables()
        {
            if (IsServer)
            {
                ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V270_to_V280_KeyManagement.sql");
            }
        }

        private void CreateSfmTables()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V270_to_V280_CreateStructureFromMotionTables.sql");
        }

        private void UpdateTablesWithNewPasswordFormatColumns()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V270_to_V280_UpdateTablesWithNewPasswordFormatColumns.sql");
        }

        private void InsertSilhouetteConfigurationSettings()
        {
            // string.Format writes the numbers as text, so the value is stored as '10'. The
            // central idle timeout is the only setting here with syncAllowed 0, and
            // features.help-url is stored as an empty string.
            ExecuteNonQuery(string.Format(@"INSERT INTO Configuration (name, value, syncAllowed) VALUES ('pattern-hiding.timeout-minutes', '{0}', 1)",
                10));
            ExecuteNonQuery(string.Format(@"INSERT INTO Configuration (name, value, syncAllowed) VALUES ('login.connect-max-offline-time', '{0}', 1)",
                48));
            ExecuteNonQuery(string.Format(@"INSERT INTO Configuration (name, value, syncAllowed) VALUES ('login.central-idle-session-timeout-minutes', '{0}', 0)",
                10));
            ExecuteNonQuery(@"INSERT INTO Configuration (name, value, syncAllowed) VALUES ('login-screen.product-identification', 'Wound Management System', 1)");
            ExecuteNonQuery(@"INSERT INTO Configuration (name, value, syncAllowed) VALUES ('login-screen.banner-text', 'This system is intended to be used by authorized users only. Unauthorized access to this system may result in criminal, civil, or administrative penalties. Usage of the system is recorded and may be subject to audit. Logging in to the system constitutes unconditional acceptance of these terms.', 1)");
            ExecuteNonQuery(@"INSERT INTO Configuration (name, value, syncAllowed) VALUES ('features.help-url', '', 1)");
        }

        private void CreateDefaultUnitFilterTable()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V270_to_V280_CreateDefaultUnitFilterTable.sql");
        }
    }
}
