/*
 * Upgrades a database from schema version 36.0 to 37.0 for both IsConnect values. OnUpgrade first
 * clears message links to deleted or reassigned assessments. It then adds indexes, configuration
 * values, tables and columns in the dbo, sts and rpt schemas, clones reporting data, and finally
 * checks email template files on disk. Steps that touch the sts and rpt schemas, the dashboard
 * index and the email templates run only when IsServer is true. The reporting tables are created
 * before the clone step, and the work is done through inline SQL, base-class column helpers and
 * embedded script resources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dapper;
using HtmlAgilityPack;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V370
{
  [DatabaseUpgradeItem(OriginalSchemaVersion = "36.0", UpgradedSchemaVersion = "37.0", IsConnect = false)]
  [DatabaseUpgradeItem(OriginalSchemaVersion = "36.0", UpgradedSchemaVersion = "37.0", IsConnect = true)]
  internal class V360_to_V370 : DatabaseUpgradeItem
  {
    protected override Version OnUpgrade()
    {
      CleanUpBadMessageData();
      AddDashboardIndexes();
      AddSyncImageLimitConfigurations();
      AddSecurityStampTable();
      UpgradeToDuendeServer7();
      CreateAllowBarcodeColumn();
      AlterEncounterTable();
      AddBarcodeConfigurations();
      AddImageStatusTable();
      CreateMessageTablesInReportingSchema();
      CreateProgressNoteTablesInReportingSchema();
      CloneMessageAndProgressNoteReportingData();

      UpdateEmailTemplatesIfRequired();

      return GetUpgradedSchemaVersion();
    }

    private void CleanUpBadMessageData()
    {
      // Each returned row holds the message id in column 0 and the Series id in column 1; only
      // messages that are not deleted but point at a deleted Series are selected.
      var deletedAssessmentMessages = ExecuteQuery(
        @"select m.id, s.id from dbo.Message m inner join dbo.Series s on m.assessmentFk = s.id where m.isDeleted = 0 and s.isDeleted = 1"
      );
      foreach (var messageRow in deletedAssessmentMessages)
      {
        var messageId = (Guid)messageRow[0];
        var assessmentId = (Guid)messageRow[1];
        Log.InfoFormat("Unlinking assessment '{0}' from message {1} as the assessment is deleted", assessmentId, messageId);
        var dbParams = new Dictionary<string, object> { { "messageId", messageId } };
        // Only assessmentFk is cleared, one message per statement; the message row itself stays
        // and is not marked deleted.
        ExecuteNonQuery(
          @"update dbo.Message set assessmentFk = null where id = @messageId",
          dbParams
        );
      }

      // there's a small chance that somebody might move an assessment to a different patient. If there's any bad data now
      // just unlink them.
      var moveAssessmentMessages = ExecuteQuery(string.Format(
        @"select m.id, s.id from dbo.Message m inner join dbo.Series s on m.assessmentFk = s.id where m.isDeleted = 0 and s.isDeleted = 0 and m.patientFk <> s.patientFk"
      ));
      // The second pass finds live messages whose linked live Series belongs to another patient,
      // for example a message for patient A still pointing at a Series now under patient B; that
      // link is cleared the same way.
      foreach (var messageRow in moveAssessmentMessages)
      {
        var messageId = (Guid)messageRow[0];
        var assessmentId = (Guid)messageRow[1];
        Log.InfoFormat("Unlinking assessment '{0}' from message {1} as the assessment has been moved to a different patient.", assessmentId, messageId);
        var dbParams = new Dictionary<string, object> { { "messageId", messageId } };
        ExecuteNonQuery(
          @"update dbo.Message set assessmentFk = null where id = @messageId",
          dbParams
        );
      }
    }

    private bool IsEmailTemplateValid(string emailTemplateFilepath)
    {
      string html;
      // The whole file is read into memory and decoded by StreamReader, which detects a byte order
      // mark and otherwise reads it as UTF-8.
      using (var templateBytes = new MemoryStream(File.ReadAllBytes(emailTemplateFilepath)))
      using (var emailTemplateStream = new StreamReader(templateBytes))
      {
        html = emailTemplateStream.ReadToEnd();
      }

      var document = new HtmlDocument();
      document.LoadHtml(html);
      // A template counts as valid only when HtmlAgilityPack reports no parse errors; a single
      // error makes it invalid.
      return !document.ParseErrors.Any();
    }

    private void UpdateEmailTemplatesIfRequired()
    {
      // Skipped entirely unless IsServer is true and DataRootDirectory is set; a template file
      // that does not exist is left alone.
      if (!IsServer || string.IsNullOrEmpty(DataRootDirectory))
      {
        return;
      }

      var emailTemplatesPath = Path.Combine(DataRootDirectory, "EmailTemplates");
      var homeUserTemplateFile = Path.Combine(emailTemplatesPath, "HomeUserEmailTemplate.cshtml");
      if (File.Exists(homeUserTemplateFile))
      {
        var valid = IsEmailTemplateValid(homeUserTemplateFile);
        if (!valid)
        {
          // The invalid file is renamed first so the default template can be written under the
          // original name, while the old content is kept beside it with the _pre420 suffix.
          File.Move(homeUserTemplateFile, Path.Combine(emailTemplatesPath, "HomeUserEmailTemplate_pre420.cshtml"));
          CreateDefaultEmailTemplate(DefaultEmailTemplate.HomeUser, "HomeUserEmailTemplate.cshtml");
          // The EmailTemplateFile row for the home user template then gets the default display
          // filename and subject, so the stored record changes along with the file.
          ExecuteNonQuery(string.Format(@"UPDATE EmailTemplateFile
                                   SET displayFilename='DefaultHomeTemplate.cshtml', subject='Welcome to Silhouette'
                                   where id='{0}'", DataAccessConstants.EmailTemplateFileHomeUser));
        }
      }

      // Same sequence as the home user template, with its own backup name, default template and
      // EmailTemplateFile row.
      var clinicalUserTemplateFile = Path.Combine(emailTemplatesPath, "ClinicalUserEmailTemplate.cshtml");
      if (File.Exists(clinicalUserTemplateFile))
      {
        var valid = IsEmailTemplateValid(clinicalUserTemplateFile);
        if (!valid)
        {
          File.Move(clinicalUserTemplateFile, Path.Combine(emailTemplatesPath, "ClinicalUserEmailTemplate_pre420.cshtml"));
          CreateDefaultEmailTemplate(DefaultEmailTemplate.ClinicalUser, "ClinicalUserEmailTemplate.cshtml");
          ExecuteNonQuery(string.Format(@"UPDATE EmailTemplateFile
                                   SET displayFilename='DefaultClinicalTemplate.cshtml', subject='Welcome to Silhouette'
                                   where id='{0}'", DataAccessConstants.EmailTemplateFileClinicalUser));
        }
      }
    }

    private void AddSecurityStampTable()
    {
      // Created only when dbo.SecurityStamp is absent; unless values are given, new rows get
      // NEWID() as id, modSyncState 2 and the current UTC time as serverChangeDate.
      if (!TableExists("SecurityStamp", "dbo"))
      {
        ExecuteScript(@"
CREATE TABLE SecurityStamp
(
  id UNIQUEIDENTIFIER NOT NULL CONSTRAINT [PK_SecurityStamp] PRIMARY KEY CONSTRAINT [DF_SecurityStamp_id] DEFAULT (NEWID()),
  staffUserFk UNIQUEIDENTIFIER NOT NULL CONSTRAINT [FK_SecurityStamp_StaffUser] FOREIGN KEY REFERENCES dbo.StaffUser(id),
  modSyncState INT NOT NULL CONSTRAINT [DF_SecurityStamp_modSyncState] DEFAULT (2),
  serverChangeDate DATETIME NOT NULL CONSTRAINT [DF_SecurityStamp_serverChangDate] DEFAULT (GETUTCDATE())
)

CREATE NONCLUSTERED INDEX [IX_SecurityStamp_staffUserFk] ON [dbo].[SecurityStamp] ([staffUserFk] ASC)"
        );
      }
    }

    private void AddDashboardIndexes()
    {
      // Server only; the index is on rpt.Note and is skipped when IX_Note_attributeTypeFk already
      // exists.
      if (!IsServer)
      {
        return;
      }

      if (!IndexExists("IX_Note_attributeTypeFk"))
      {
        ExecuteNonQuery(@"CREATE NONCLUSTERED INDEX [IX_Note_attributeTypeFk] ON [rpt].[Note] ([attributeTypeFk] ASC)");
      }
    }

    private void AddImageStatusTable()
    {
      ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V370.V360_to_V370_CreateImageStatusTable.sql");
    }

    private void UpgradeToDuendeServer7()
    {
      if (!IsServer)
      {
        return;
      }
      // SQL Server will not alter a column that is part of a primary key, so the key is dropped,
      // Id becomes bigint and the key is added back, in that order; this block runs whenever
      // sts.ServerSideSessions exists.
      if (TableExists("ServerSideSessions", "sts"))
      {
        DropConstraint("ServerSideSessions", "PK_ServerSideSessions", "sts");
        AlterColumn("ServerSideSessions", "Id", "bigint", true, "sts");
        ExecuteQuery(@"ALTER TABLE sts.ServerSideSessions ADD CONSTRAINT PK_ServerSideSessions PRIMARY KEY (Id)");
      }
      // The two sts.Clients columns are added independently, each only if it is missing.
      if (!ColumnExists("Clients", "PushedAuthorizationLifetime", "sts"))
      {
        CreateColumn("Clients", "PushedAuthorizationLifetime", "int", false, null, "sts");
      }

      if (!ColumnExists("Clients", "RequirePushedAuthorization", "sts"))
      {
        CreateColumn("Clients", "RequirePushedAuthorization", "bit", true, "0", "sts");
      }
    }

    private void AddSyncImageLimitConfigurations()
    {
      // Values are stored as strings: 30 days for non-pinned and 90 days for pinned patients, plus
      // the two flags as "false" and "true".
      AddOrUpdateConfigurationValue("sync-image-limit.days-for-non-pinned-patients", "30", syncAllowed: true);
      AddOrUpdateConfigurationValue("sync-image-limit.days-for-pinned-patients", "90", syncAllowed: true);
      AddOrUpdateConfigurationValue("sync-image-limit.include-inactive-wounds", "false", syncAllowed: true);
      AddOrUpdateConfigurationValue("sync-image-limit.always-download-baseline-images", "true", syncAllowed: true);
    }

    private void CreateAllowBarcodeColumn()
    {
      CreateColumnIfNotExists("AttributeType", "allowBarcode", "bit", true, "0", "dbo");
    }

    private void AlterEncounterTable()
    {
      // An existing encounterId column ends the method, so the backfill, index creation and
      // attribute soft-delete below only ever run together.
      if (ColumnExists("Encounter", "encounterId", "dbo"))
      {
        return;
      }

      CreateColumn("Encounter", "encounterId", "nvarchar(256)", false, null, "dbo");
      // Copies the value of each encounter's EncounterAttribute with that attribute type key into
      // encounterId, then sets '' on encounters without one, so no row is left NULL before
      // AlterColumn runs.
      ExecuteScript(@"
        UPDATE Encounter
        SET encounterId = EncounterAttribute.[value]
        FROM dbo.Encounter
        INNER JOIN dbo.EncounterAttribute
            ON Encounter.id = EncounterAttribute.encounterFk
        INNER JOIN dbo.AttributeType
            ON EncounterAttribute.attributeTypeFk = AttributeType.id
            AND AttributeType.attributeTypeKey = '45CF35AD-FEE5-4B95-8EF3-7CEC1994C837'

        UPDATE dbo.Encounter
        SET encounterId = ''
        WHERE encounterId IS NULL
      ");
      AlterColumn("Encounter", "encounterId", "nvarchar(256)", true, "dbo");
      ExecuteScript(@"
        CREATE NONCLUSTERED INDEX [IX_Encounter_encounterId] ON [dbo].[Encounter]
        (
            [encounterId] ASC
        )
        WHERE ([isDeleted] = (0))
        WITH (SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF)
        ON [PRIMARY]
        GO
      ");
      // Runs after the copy: every EncounterAttribute of that attribute type is marked deleted
      // with a fresh serverChangeDate. For example, an encounter whose attribute held E-17 ends
      // with encounterId E-17 and that attribute row deleted.
      ExecuteScript(@"
        UPDATE EncounterAttribute
        SET isDeleted = 1,
            serverChangeDate = GETUTCDATE()
        FROM dbo.EncounterAttribute
        INNER JOIN dbo.AttributeType
            ON EncounterAttribute.attributeTypeFk = AttributeType.id
            AND AttributeType.attributeTypeKey = '45CF35AD-FEE5-4B95-8EF3-7CEC1994C837'
      ");
    }

    private void AddBarcodeConfigurations()
    {
      AddOrUpdateConfigurationValue("barcode.regular-expression", string.Empty, syncAllowed: true);
      AddOrUpdateConfigurationValue("barcode.regular-expression-replacement", string.Empty, syncAllowed: true);
    }

    private void CreateMessageTablesInReportingSchema()
    {
      // Server only, and skipped when rpt.Message already exists, unlike the progress note step
      // below, which has no existence check here.
      if (!IsServer || TableExists("Message", "rpt"))
      {
        return;
      }

      ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V370.V360_toV370_CreateMessageTablesInReportingSchema.sql");
    }

    private void CreateProgressNoteTablesInReportingSchema()
    {
      if (!IsServer)
      {
        return;
      }

      ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V370.V360_to_V370_CreateReportProgressNoteTables.sql");
    }

    private void CloneMessageAndProgressNoteReportingData()
    {
      if (!IsServer)
      {
        return;
      }

      // The rpt_fn_getDimDateId function script runs before the clone script, and OnUpgrade calls
      // this step after both reporting table steps.
      ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Functions.CentralOnly.rpt_fn_getDimDateId.sql");
      ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Upgrades.V370.V360_to_V370_CloneMessageAndProgressNoteReportingData.sql");
    }
  }
}
