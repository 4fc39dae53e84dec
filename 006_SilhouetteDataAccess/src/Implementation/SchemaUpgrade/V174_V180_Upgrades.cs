/*
 * Moves a database from schema 174 to 180. Run calls each step in order. Most steps act only when
 * ctx.IsServer is true: they add email retry columns and an index, create tables and a trigger
 * from embedded SQL scripts, and make email attachments cascade on delete. The report tables are
 * dropped on every database. On servers, the machine settings XML is set to keep archived
 * databases for ten days.
 */
using log4net;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade
{
    internal class V174_V180_Upgrades
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(V174_V180_Upgrades));
        private readonly DatabaseUpgradeItem ctx;

        public V174_V180_Upgrades(DatabaseUpgradeItem ctx)
        {
            this.ctx = ctx;
        }

        public void Run()
        {
            RemoveReportRecords();
            SetDaysToKeepArchivedConnectDatabases();
            CreateAutoEmailTables();
            CreateSeriesTableTrigger();
            AddRetryColumnsToEmailTable();
            CreateEmailStatisticsTable();
            AddIndexToSystemEventTable();
            AddDeleteCascadeConstraintToEmailTable();
        }

        /// <summary>
        /// Drops and re-adds FK_EmailAttachment_Email with ON DELETE CASCADE, so deleting an Email
        /// row also deletes its attachment rows.
        /// </summary>
        private void AddDeleteCascadeConstraintToEmailTable()
        {
            if (ctx.IsServer)
            {
                ctx.ExecuteNonQuery("ALTER TABLE [EmailAttachment] DROP CONSTRAINT [FK_EmailAttachment_Email]");
                ctx.ExecuteNonQuery("ALTER TABLE [EmailAttachment] ADD CONSTRAINT [FK_EmailAttachment_Email] FOREIGN KEY (emailFk) REFERENCES Email(Id) ON DELETE CASCADE");
            }
        }

        private void AddIndexToSystemEventTable()
        {
            if (ctx.IsServer)
            {
                ctx.ExecuteNonQuery("CREATE NONCLUSTERED INDEX IX_SystemEvent_CreatedDate ON SystemEvent([CreatedDate])");
            }
        }

        private void CreateEmailStatisticsTable()
        {
            if (ctx.IsServer)
            {
                // The script is read from an embedded resource by its full manifest name, so the
                // name must match the resource's namespace and file name exactly.
                ctx.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V174_to_V180_CreateEmailStatisticsTables.sql");
            }
        }

        private void AddRetryColumnsToEmailTable()
        {
            if (ctx.IsServer)
            {
                ctx.ExecuteNonQuery("ALTER TABLE Email ADD retryFrequency INT NULL");
                ctx.ExecuteNonQuery("ALTER TABLE Email ADD nextRetryDate DATETIME NULL");
                ctx.ExecuteNonQuery("ALTER TABLE Email ADD lastRetryDate DATETIME NULL");
            }
        }

        private void CreateSeriesTableTrigger()
        {
            if (ctx.IsServer)
            {
                ctx.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V174_to_V180_CreateSeriesTableTrigger.sql");
            }
        }

        private void CreateAutoEmailTables()
        {
            if (ctx.IsServer)
            {
                ctx.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V174_to_V180_CreateAutoEmailTables.sql");
            }
        }

        /// <summary>
        /// Both tables are dropped on every database. Servers then get an empty SeriesReport with
        /// only id and isDeleted columns.
        /// </summary>
        private void RemoveReportRecords()
        {
            ctx.DropTable("SeriesReport");
            ctx.DropTable("ReportType");

            // All existing values are deleted
            if (ctx.IsServer)
                ctx.ExecuteNonQuery("CREATE TABLE SeriesReport (id INT, isDeleted INT)");
        }

        /// <summary>
        /// Server only. Sets DaysToKeepArchivedConnectDatabases to 10, adding the element under the
        /// root when none exists, then saves to MachineSettingsFilePath. A missing settings file is
        /// logged as a warning and skipped rather than failing the upgrade.
        /// </summary>
        private void SetDaysToKeepArchivedConnectDatabases()
        {
            if (!ctx.IsServer)
                return;

            var xmlDocument = ctx.GetMachineSettingsXmlFile();

            if (xmlDocument == null)
            {
                Log.Warn(@"Unable to locate the machine settings XML file and set the number of days to keep archived Connect databases.");
                return;
            }

            // The // path matches the first element with this name at any depth, not only directly
            // under the root.
            var keyNode = xmlDocument.SelectSingleNode("//DaysToKeepArchivedConnectDatabases");

            if (keyNode == null)
            {
                var childNode = xmlDocument.CreateElement("DaysToKeepArchivedConnectDatabases");
                childNode.InnerText = "10";
                xmlDocument.DocumentElement.AppendChild(childNode);
            }
            else
            {
                keyNode.InnerText = "10";
            }

            xmlDocument.Save(ctx.MachineSettingsFilePath);
        }
    }
}
