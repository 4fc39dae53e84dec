/*
 * Upgrades the base schema from 22.0 to 23.0 for connect and non-connect databases through a fixed
 * list of steps in OnUpgrade. Server databases alone get the identity client table and its rows.
 * Every database gains integration code columns, outline detection log, configuration and
 * integration events tables, and default configuration rows. Auto email configuration data is
 * moved by script on non-client databases before its three tables are dropped everywhere. Last,
 * AttributeType gains a required identifier flag that is set on one type by id.
 */
using System;

using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
    /// <summary>
    /// Upgrade code for 22.0 to 23.0.
    /// </summary>
    [DatabaseUpgradeItem(OriginalSchemaVersion = "22.0", UpgradedSchemaVersion = "23.0", IsConnect = false)]
    [DatabaseUpgradeItem(OriginalSchemaVersion = "22.0", UpgradedSchemaVersion = "23.0", IsConnect = true)]
    internal class V220_to_V230 : DatabaseUpgradeItem
    {
        /// <inheritdoc/>
        protected override Version OnUpgrade()
        {
            // The identity client table must exist before InsertIdentityClients fills it; both
            // steps do nothing on non-server databases.
            CreateIdentityClientTable();
            InsertIdentityClients();
            AddIntegrationCodeColumns();
            CreateOutlineDetectionLogTable();
            // The Configuration table is created before InsertSilhouetteConfigurationSettings
            // writes its default rows into it.
            CreateConfigurationTable();
            InsertSilhouetteConfigurationSettings();

            UpdateAssessmentActionSchema();
            
            CreateIntegrationEventsTable();

            // Data is migrated before DropAutoEmailConfigurationTables removes the source tables;
            // reversing these would lose it.
            MigrateAutoEmailConfigurationData();
            DropAutoEmailConfigurationTables();

            // The identifier column must exist and hold 0 on every row before one attribute type
            // is set to 1.
            AddIdentifierColumnToAttributeTypeTable();
            UpdatePatientIdAttributeTypeToIdentifier();

            return GetUpgradedSchemaVersion();
        }

        private void CreateIdentityClientTable()
        {
            if (IsServer)
            {
                ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V220_to_V230_CreateIdentityClientTable.sql");
            }
        }

        private void InsertIdentityClients()
        {
            if (IsServer)
            {
                ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V220_to_V230_InsertIdentityClients.sql");
            }
        }

        private void UpdateAssessmentActionSchema()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V220_to_V230_UpdateAssessmentActionSchema.sql");
        }

        private void MigrateAutoEmailConfigurationData()
        {
            // Downloads contain changedDate columns from 21.0 that were not cleaned up in the 22.0 upgrade.
            // Skip this step for downloads as will be dropped later
            if (IsClient)
            {
                return;
            }

            // Non-client databases run the migration script. Client databases go straight on to
            // DropAutoEmailConfigurationTables, so their auto email rows are not carried over.
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V220_to_V230_MigrateAutoEmailConfigurationData.sql");
        }

        private void DropAutoEmailConfigurationTables()
        {
            // The unit and recipient group tables are dropped before AutoEmailConfiguration
            // itself.
            DropTable("UnitAutoEmailConfiguration", "dbo");
            DropTable("AutoEmailConfigurationRecipientGroup", "dbo");
            DropTable("AutoEmailConfiguration", "dbo");
        }

        private void AddIntegrationCodeColumns()
        {
            // AttributeLookup.code allows attribute values to be mapped to other systems
            ExecuteNonQuery("ALTER TABLE [AttributeLookup] ADD [code] nvarchar(128) NULL");

            // Anatomy.code allows anatomy and anatomy variations to be mapped to other systems
            ExecuteNonQuery("ALTER TABLE [Anatomy] ADD [code] nvarchar(128) NULL");
        }

        private void CreateOutlineDetectionLogTable()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V220_to_V230_CreateOutlineDetectionLogTable.sql");
        }

        private void CreateConfigurationTable()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V220_to_V230_CreateConfigurationTable.sql");
        }

        /// <summary>
        /// Only automatic boundary detection is inserted with syncAllowed = 1. The integration
        /// settings start disabled, with empty host, port and credentials, auth type "none" and
        /// syncAllowed = 0.
        /// </summary>
        private void InsertSilhouetteConfigurationSettings()
        {
            ExecuteNonQuery("INSERT INTO Configuration (name, value, syncAllowed) VALUES ('automatic-boundary-detection.enabled', 'true', 1)");

            ExecuteNonQuery("INSERT INTO Configuration (name, value, syncAllowed) VALUES ('integration.enabled', 'false', 0)");
            ExecuteNonQuery("INSERT INTO Configuration (name, value, syncAllowed) VALUES ('integration.host-url', '', 0)");
            ExecuteNonQuery("INSERT INTO Configuration (name, value, syncAllowed) VALUES ('integration.host-port', '', 0)");
            ExecuteNonQuery("INSERT INTO Configuration (name, value, syncAllowed) VALUES ('integration.auth-type', 'none', 0)");
            ExecuteNonQuery("INSERT INTO Configuration (name, value, syncAllowed) VALUES ('integration.auth-basic-username', '', 0)");
            ExecuteNonQuery("INSERT INTO Configuration (name, value, syncAllowed) VALUES ('integration.auth-basic-password', '', 0)");
            ExecuteNonQuery("INSERT INTO Configuration (name, value, syncAllowed) VALUES ('integration.create-on-update-if-not-found', 'false', 0)");
        }

        /// <summary>
        /// The column is added as nullable, set to 0 on every existing row, then made NOT NULL;
        /// making it NOT NULL first would fail while rows still hold NULL.
        /// </summary>
        private void AddIdentifierColumnToAttributeTypeTable()
        {
            ExecuteNonQuery("ALTER TABLE [AttributeType] ADD [identifier] bit NULL");
            ExecuteNonQuery("UPDATE AttributeType SET identifier = 0");
            ExecuteNonQuery("ALTER TABLE [AttributeType] ALTER COLUMN [identifier] bit NOT NULL");
        }

        private void UpdatePatientIdAttributeTypeToIdentifier()
        {
            // Marks the attribute type with this id as an identifier, while every other type keeps
            // the 0 set in the previous step.
            ExecuteNonQuery("UPDATE dbo.AttributeType SET identifier = 1 WHERE id = '0A2C24C3-2D4B-412E-AB9A-60428E6F8FFF'");
        }

        private void CreateIntegrationEventsTable()
        {
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V220_to_V230_CreateIntegrationEventsTable.sql");
        }
    }
}
