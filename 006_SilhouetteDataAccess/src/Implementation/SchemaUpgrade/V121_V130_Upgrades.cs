using Dapper;
using Silhouette.AuditLog;
using Silhouette.Common;
using Silhouette.DataAccess.Framework;
using Silhouette.Security.Cryptography;
using log4net;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade
{
  class V121_V130_Upgrades
  {
    private readonly DatabaseUpgradeItem ctx;
    private static readonly ILog Log = LogManager.GetLogger(typeof(V121_V130_Upgrades));
    /// <summary>
    /// Both built-in accounts get the same stored password bytes, together with a password-change
    /// date that forces a change at next login.
    /// </summary>
    private static readonly byte[] DefaultPasswordBytes = Convert.FromBase64String("PasswordHashPlaceholder=");

    public V121_V130_Upgrades(DatabaseUpgradeItem ctx)
    {
      this.ctx = ctx;
    }

    public void Run()
    {
      // Order of operations is important.
      if (!ctx.IsCreatingNewDatabase)
      {
        // Repairs to existing data are skipped on a fresh database, which has no such data yet.
        CorrectUpgradeErrorsFromPreviousUpgrades();
      }

      // Every file move below needs the data root. Without it the files stay where they are, and
      // the database upgrade still goes ahead.
      if (ctx.DataRootDirectory != null)
      {
        if (ctx.IsServer)
        {
          MoveCentralFiles();
        }
        else
        {
          MoveConnectFiles();
        }
      }
      else
      {
        if (!ctx.IsCreatingNewDatabase)
        {
          Log.Error("Files are not being moved as the DataRootDirectory is null. This should not occur when upgrading an actual version of SilhouetteCentral.");
        }
      }

      // RemoveOrganisationTable must run before MergeStaffAndStaffUserTables, because it drops
      // Staff.organisationFk and Staff is dropped during the merge. It also reads
      // Settings\OrganisationSettings.xml, which the file moves above put in place.
      RemoveOrganisationTable();
      MergeStaffAndStaffUserTables();
      CleanupShoulderPointsTable();


      // Create GALTETEC support staff user
      if (ctx.IsCreatingNewDatabase)
        CreateGaltetecSupportStaffUser();

      FixLowerLegAnatomyEnteries();

      RemovePredebridementImageSupport();
      CleanupCalibrationCheckTable();
      CleanupReportTable();

      if (ctx.IsServer)
        CleanupSeriesEmailTemplateRecipients();

      CleanupNoteFields();
      CleanupSeriesOrderTable();
      CleanupMiscTables();
      // This drops AuditLogControl.staffUserFk. It runs after the merge so that StaffUser has its
      // final shape.
      CleanupAuditLogTables();
      // Runs on every upgrade, not only on a new database. The fixed ids mean a second insert
      // would clash on the primary key.
      CreateImportStaffUser();
    }

    private void CorrectUpgradeErrorsFromPreviousUpgrades()
    {
      FixDuplicateHl7PatientAccountNumbers();
    }

    private void FixDuplicateHl7PatientAccountNumbers()
    {
      // Clean up problem in billing system where HL7 MRN's were being added twice for some patients

      var patients = ctx.ExecuteQuery(@"select entityId from ExtendedProperty
                                          where metadataFk = '719ab829-be33-459f-852c-cd0ca8e4e07e' and isDeleted = 0
                                          group by entityId
                                          having count(id) > 1")
        .Select(p => (Guid)p[0]);

      foreach (var patient in patients)
      {
        var props = ctx.ExecuteQuery(@"select id from ExtendedProperty 
                                  where metadataFk = '719ab829-be33-459f-852c-cd0ca8e4e07e' and isDeleted = 0 
                                        and EntityId = @PatientId
                                  order by serverchangedate desc", 
          new Dictionary<string, object> { { "@PatientId", patient } });

        // Rows are ordered newest server change date first, so Skip(1) keeps the latest account
        // number and soft-deletes only the older duplicates.
        var idsToDelete = props.Select(a => (Guid) a[0]).Skip(1).ToList();

        foreach (var id in idsToDelete)
        {
          ctx.ExecuteNonQuery("update ExtendedProperty set isdeleted = 1 where id = @Id", new Dictionary<string, object> {{ "@Id", id }});
        }
      }
    }

    private void CleanupSeriesEmailTemplateRecipients()
    {
      // Clean up typos where people have acidentially been entering 'email@somewhere.com ' instead of 'email@somewhere.com' in Series Email Templates
      ctx.ExecuteNonQuery("update SeriesEmailTemplateRecipient set emailAddress=LTRIM(RTRIM(emailAddress)) where emailAddress <> LTRIM(RTRIM(emailAddress))");
    }


    private void FixLowerLegAnatomyEnteries()
    {
      // These entries are for bad abbreviation. There is no usage of them so safely update.
      ctx.ExecuteNonQuery("update Anatomy set abbreviation='' where id='FE888149-5887-426A-B86E-C8531B2BB06D'");
      ctx.ExecuteNonQuery("update anatomy set abbreviation='' where id='90FA53FF-1089-46D8-8511-555496D815E2'");
      ctx.ExecuteNonQuery("update anatomy set abbreviation='' where id='2DF9FCA5-F453-4861-946C-FF5EA0D3CA89'");

      // Retain different names for different description (which are still in use) and merge it as a single anatomy entry.
      ctx.ExecuteNonQuery("update Anatomy set abbreviation='Lower left leg, Medial' where id='FB94064D-95E0-4CAD-8C34-9EA9651EB59A'");
      ctx.ExecuteNonQuery("update Anatomy set abbreviation='Lower left leg, Lateral' where id='066A421B-E4CD-49E8-84BE-F962958EF0FB'");
      ctx.ExecuteNonQuery("update Anatomy set abbreviation='Left Shin' where id='07F8647E-EEDF-4EA5-92D1-F7C7F0A69854'");
      ctx.ExecuteNonQuery("update Anatomy set abbreviation='Lower left leg, Circumferential' where id='A6FBB491-994C-405E-BE4C-67336516B618'");
      ctx.ExecuteNonQuery("update Anatomy set abbreviation='Left Calf' where id='3C7AF44E-C9A3-4FFC-8F52-1C5E6389AD06'");
      ctx.ExecuteNonQuery("update Anatomy set abbreviation='Lower right leg, Medial' where id='F530CE50-C7F0-45F4-9BC8-405D3CB8268A'");
      ctx.ExecuteNonQuery("update Anatomy set abbreviation='Lower right leg, Lateral' where id='F7705416-CBD0-4703-B6BE-AF9E399A73C9'");
      ctx.ExecuteNonQuery("update Anatomy set abbreviation='Right Shin' where id='6ED9BD7B-1C31-4864-93A1-B31E7705FB8D'");
      ctx.ExecuteNonQuery("update Anatomy set abbreviation='Lower right leg, Circumferential' where id='B8D05425-B11D-4508-94DD-2056B19389DB'");
      ctx.ExecuteNonQuery("update Anatomy set abbreviation='Right Calf' where id='D4859801-9221-4166-9388-B9B3A0742DE9'");
    }

    private void MoveConnectFiles()
    {
      string originalSettingsFile = Path.Combine(ctx.DataRootDirectory, "Settings", "OrganisationalSettings.xml");
      if (File.Exists(originalSettingsFile))
      {
        // Both the move and the delete have been included, even though the manager will likely save the second.

        string settingsLocations = Path.Combine(ctx.DataRootDirectory, "Settings", "OrganisationSettings.xml");
        // If both the old and new settings file names exist, the new one is kept and the old one
        // is deleted.
        if (!File.Exists(settingsLocations))
        {
          File.Move(originalSettingsFile, settingsLocations);
        }
        else
        {
          File.Delete(originalSettingsFile);
        }
      }

      string originalSdrDirectory = Path.Combine(ctx.DataRootDirectory, "Data", "Images", "ScanDataRecord");
      MoveImages(originalSdrDirectory);
    }

    private void MoveImages(string originalSdrDirectory)
    {
      string sdrDirectory = Path.Combine(ctx.DataRootDirectory, "Data", "Sdrs");
      var imgprops = ctx.ExecuteQuery("select filename from imagecapture");
      foreach (object[] row in imgprops)
      {
        var filename = (string)row[0];
        var originalSdrFile = Path.Combine(originalSdrDirectory, filename);
        // Only image rows whose file is still in the old folder are moved. Files already moved are
        // skipped.
        if (File.Exists(originalSdrFile))
        {
          string sdrFileDirectory = GetDirectoryFromFilename(sdrDirectory, filename);
          MoveFileWithinDataDirectory(originalSdrFile, Path.Combine(sdrFileDirectory, filename));
        }
      }
    }

    private void MoveCentralFiles()
    {
      string downloadsDirectory = Path.Combine(ctx.DataRootDirectory, "Downloads");
      string settingsDirectory = Path.Combine(ctx.DataRootDirectory, "Settings");
      string reportTemplatesDirectory = Path.Combine(ctx.DataRootDirectory, "ReportTemplates");
      string imagesDirectory = Path.Combine(ctx.DataRootDirectory, "Images");
      MoveFileWithinDataDirectory(Path.Combine(downloadsDirectory, "privacy.txt"), Path.Combine(settingsDirectory, "privacy.txt"));
      MoveFileWithinDataDirectory(Path.Combine(downloadsDirectory, "support.txt"), Path.Combine(settingsDirectory, "support.txt"));
      MoveFileWithinDataDirectory(Path.Combine(downloadsDirectory, "OrganisationSettings.xml"), Path.Combine(settingsDirectory, "OrganisationSettings.xml"));
      MoveFileWithinDataDirectory(Path.Combine(downloadsDirectory, "Report-SingleAssessment.xml"), Path.Combine(reportTemplatesDirectory, "Report-SingleAssessment.xml"));
      MoveFileWithinDataDirectory(Path.Combine(downloadsDirectory, "customer-logo.png"), Path.Combine(imagesDirectory, "customer-logo.png"));
      MoveFileWithinDataDirectory(Path.Combine(ctx.DataRootDirectory, "MachineSettings.xml"), Path.Combine(settingsDirectory, "MachineSettings.xml"));

      MoveImages(downloadsDirectory);

      string originalReportDirectory = Path.Combine(ctx.DataRootDirectory, "Data", "Reports");
      var reportprops = ctx.ExecuteQuery("select filename from Report");
      foreach (object[] row in reportprops)
      {
        var filename = (string)row[0];
        var originalReportFile = Path.Combine(downloadsDirectory, filename);
        if (File.Exists(originalReportFile))
        {
          string pdfDirectory = GetDirectoryFromFilename(originalReportDirectory, filename);
          MoveFileWithinDataDirectory(originalReportFile, Path.Combine(pdfDirectory, filename));
        }
      }

      if (Directory.Exists(downloadsDirectory))
      {
        string logDirectory = Path.Combine(ctx.DataRootDirectory, "Data", "ConnectLogs");
        // Only Connect log files move here. Anything else left in Downloads stays.
        foreach (string logFile in Directory.EnumerateFiles(downloadsDirectory, "*_SilhouetteConnect.log*"))
        {
          bool moved = false;
          string logFileExt = Path.GetExtension(logFile);
          if (logFileExt != null && logFileExt.StartsWith(".log", StringComparison.OrdinalIgnoreCase))
          {
            // Strip ".log" so that only the date suffix is left. For example,
            // "x_SilhouetteConnect.log20190305" gives "20190305", which moves to
            // ConnectLogs\2019\03. A bare ".log" leaves an empty string, which fails to parse.
            logFileExt = logFileExt.Substring(4);

            DateTime logFileDate;
            if (DateTime.TryParseExact(logFileExt, "yyyyMMdd", null, DateTimeStyles.None, out logFileDate))
            {
              string destFileDirectory = Path.Combine(logDirectory, logFileDate.Year.ToString("####"), logFileDate.Month.ToString("00"));
              MoveFileWithinDataDirectory(logFile, Path.Combine(destFileDirectory, Path.GetFileName(logFile)));
              moved = true;
            }
          }

          // Logs without a parseable date suffix go flat into ConnectLogs, so every matching file
          // still leaves Downloads.
          if (!moved)
          {
            MoveFileWithinDataDirectory(logFile, Path.Combine(logDirectory, Path.GetFileName(logFile)));
          }
        }
      }
    }

    private void MoveFileWithinDataDirectory(string sourceFile, string destinationFile)
    {
      // A missing source is skipped without error, so re-running after a partial move, or meeting
      // a file that never existed, doesn't fail.
      if (File.Exists(sourceFile))
      {
        string destinationDir = Path.GetDirectoryName(destinationFile);
        if (!Directory.Exists(destinationDir))
        {
          Directory.CreateDirectory(destinationDir);
        }

        try
        {
          // If the destination fileall already exists, we will take out any previous version from previous upgrades, and use the recent one.
          if (File.Exists(destinationFile))
          {
            File.Delete(destinationFile);
          }

          File.Move(sourceFile, destinationFile);
        }
        catch
        {
          Log.ErrorFormat("Failed to move file '{0}' to directory '{1}'", sourceFile, destinationDir);
          // The error is logged with both paths and then rethrown, so a failed move stops the
          // upgrade.
          throw;
        }
      }
    }

    private void CreateGaltetecSupportStaffUser()
    {
      // Create staff group for GALTETEC Support staff user
      var staffGroupId = Guid.Parse("627BE3E3-7481-4EBF-8037-5849904C3675");
      var staffUserId = Guid.Parse("89B9EAED-33BF-4E0D-9F2D-5EAF307DB290");
      var staffGroupReportPermissionId = Guid.Parse("3E711086-B5FA-4375-AF6B-659D1102A0B4");

      // GALTETEC Support staff group
      const string galtetecSupportStaffGroupSql = @"INSERT INTO StaffGroup(id, name, description, productRights, patientRights, userRights, groupRights, organizationRights, unitRights, forcePasswordReset) VALUES (@staffGroupId, 'GALTETEC Medical Support', 'For use by GALTETEC Medical Support staff', 8191, 208518398, 7, 7, 511, 7, 0)";
      ctx.ExecuteNonQuery(galtetecSupportStaffGroupSql, new Dictionary<string, object> { { "@staffGroupId", staffGroupId } });

      // GALTETEC Support staff can view Clinical Support Audit Log data
      const string galtetecSupportStaffGroupRepPermSql = "INSERT INTO StaffGroupReportPermission(id, reportTypeFk, staffGroupFk, rights) VALUES (@staffGroupReportPermissionId, '1EBBD192-1B28-DC11-B27D-0017A4363EE8', @staffGroupId, 1)";
      ctx.ExecuteNonQuery(galtetecSupportStaffGroupRepPermSql, new Dictionary<string, object> { { "@staffGroupReportPermissionId", staffGroupReportPermissionId }, { "@staffGroupId", staffGroupId } });

      // GALTETEC Support staff user
      // User is in StaffUser table, creating a random staff user name.  This could be an issue on an actual upgrade, which it won't.
      const string sql = @"INSERT INTO StaffUser(id, login, password, staffGroupFk, lastPasswordChangeDate, status, statusChangeDate, timeZoneId, email, phone, middleName, firstName, lastName, detailsChangeDate) VALUES (@staffUserId, 'galtetec', @password, @staffGroupId, @lastPasswordChangeDate, @status, @utcnow, 'New Zealand Standard Time', 'support@medicalvendor.example', null, null, 'GALTETEC', 'Support', @utcnow)";
      ctx.ExecuteNonQuery(sql, new Dictionary<string, object>
	        {
	            { "@staffUserId", staffUserId },
	            { "@staffGroupId", staffGroupId },
	            { "@password", DefaultPasswordBytes },
              { "@lastPasswordChangeDate", StaffUserPassword.ChangePasswordOnNextLoginDate },
              { "@status", StaffUserStatus.Enabled },
	            { "@utcNow", DateTime.UtcNow }
	        });
    }

    private void CreateImportStaffUser()
    {
      // Create staff group for GALTETEC Medical Import staff user
      var staffUserId = Guid.Parse("43cea529-3a6b-45d6-9e89-b2f52b69709b");
      var staffGroupId = Guid.Parse("8e8588b4-8c60-4090-99aa-a10b705f9150");

      // GALTETEC Import staff group
      const string galtetecSupportStaffGroupSql = @"INSERT INTO StaffGroup(id, name, description, productRights, patientRights, userRights, groupRights, organizationRights, unitRights, forcePasswordReset, isdeleted) VALUES (@staffGroupId, 'GALTETEC Medical Data Importer', 'For automatic data import', 8191, 208518398, 7, 7, 511, 7, 0, 1)";
      ctx.ExecuteNonQuery(galtetecSupportStaffGroupSql, new Dictionary<string, object> { { "@staffGroupId", staffGroupId } });

      // GALTETEC Import staff user
      // User is in StaffUser table, creating a random staff user name.  This could be an issue on an actual upgrade, which it won't.
      const string sql = @"INSERT INTO StaffUser(id, login, password, staffGroupFk, lastPasswordChangeDate, status, statusChangeDate, timeZoneId, email, phone, middleName, firstName, lastName, detailsChangeDate) VALUES (@staffUserId, 'galtetecImporter', @password, @staffGroupId, @lastPasswordChangeDate, @status, @utcnow, 'New Zealand Standard Time', null, null, null, 'GALTETEC', 'Importer', @utcnow)";
      ctx.ExecuteNonQuery(sql, new Dictionary<string, object>
	{
	  { "@staffUserId", staffUserId },
	  { "@staffGroupId", staffGroupId },
	  { "@password", DefaultPasswordBytes },
	  { "@lastPasswordChangeDate", StaffUserPassword.ChangePasswordOnNextLoginDate },
	  { "@status", StaffUserStatus.Enabled },
		{ "@utcNow", DateTime.UtcNow }
	});
    }


    // Add via trick to convert staffFk (staff id) to staffUserFk (staff user id) and retain foreign key
    // After we add staffUserFk we enable enable constraint, drop staffFk column, and drop Staff & Organisation tables
    // where staffFk (staff id) pointed to Staff table
    private void MergeStaffAndStaffUserTables()
    {
      // Foreign keys (must already that staffUserFk exists in StaffUser table)
      ConvertStaffFkIntoStaffUserFk("CalibrationCheck", "staffFk", "staffUserFk");
      ConvertStaffFkIntoStaffUserFk("DeviceSynchronisation", "syncStaffFk", "staffUserFk");
      ConvertStaffFkIntoStaffUserFk("DevicePatient", "transferStaffFk", "staffUserFk");
      
      // PasswordResetHistory only exists in connect
      if (ctx.IsServer)
      {
        ConvertStaffFkIntoStaffUserFk("PasswordResetHistory", "staffFk", "staffUserFk");
      }
      
      // Removing backwards compatibility with unused Staff table
      ctx.DropConstraint("BoundryFragment", "FK_BoundryFragment_Staff", "dbo");
      ctx.DropColumn("BoundryFragment", "staffFk", "dbo");
      
      ctx.DropConstraint("ImageCapture", "FK_ImageCapture_Staff", "dbo");
      ctx.DropColumn("ImageCapture", "staffFk", "dbo");

      ctx.DropConstraint("ShoulderPoints", "FK_ShoulderPoints_Staff", "dbo");
      ctx.DropColumn("ShoulderPoints", "staffFk", "dbo");


      // Add required columns to StaffUser table
      // Default value copied from original creation of Silhouette DB
      ctx.ExecuteNonQuery("ALTER TABLE StaffUser ADD timeZoneId nvarchar(100) NOT NULL DEFAULT 'New Zealand Standard Time'");
      ctx.ExecuteNonQuery("ALTER TABLE StaffUser ADD email nvarchar(255) NULL");
      ctx.ExecuteNonQuery("ALTER TABLE StaffUser ADD phone nvarchar(50) NULL");
      ctx.ExecuteNonQuery("ALTER TABLE StaffUser ADD middleName nvarchar(128) NULL");
      ctx.ExecuteNonQuery("ALTER TABLE StaffUser ADD firstName nvarchar(128) NULL"); // Replace later with NOT NULL
      ctx.ExecuteNonQuery("ALTER TABLE StaffUser ADD lastName nvarchar(128) NULL");  // Replace later with NOT NULL

      // Default temporary value copied from original creation of Silhouette DB
      ctx.ExecuteNonQuery(
        "ALTER TABLE StaffUser ADD detailsChangeDate datetime NOT NULL DEFAULT (CONVERT([datetime],'1980-01-01',(0)))");


      // Copy Data from Staff table (soon to be dropped) to related StaffUser rows (entries are 1:1)
      object[][] properties = ctx.ExecuteQuery(
        @"SELECT su.id, s.timeZoneId, s.email, s.phone, s.middleName, s.firstName, s.lastName, s.isdeleted, su.isdeleted
                                               FROM StaffUser AS su
                                               INNER JOIN Staff AS s ON s.id = su.staffFk");
      foreach (var row in properties)
      {
        // A user is marked deleted if either the Staff row or the StaffUser row was deleted.
        var deleted = (bool)row[7] || (bool)row[8];
        ctx.ExecuteQuery(
          @"update staffuser
            set timezoneid = @timeZoneId, email = @email, phone = @phone,
                middleName = @middleName, firstName = @firstName, lastName = @lastName, isdeleted = @isdeleted
            WHERE id = @staffUserId",
          new Dictionary<string, object>
          {
            {"@staffUserId", (Guid) row[0]},
            {"@timeZoneId", row[1]},
            {"@email", row[2]},
            {"@phone", row[3]},
            {"@middleName", row[4]},
            {"@firstName", row[5]},
            {"@lastName", row[6]},
            {"@isdeleted", deleted},
          });
      }

      // Drop stafffk column
      ctx.DropConstraint("StaffUser", "FK_User_Staff", "dbo");
      // The index must go before the staffFk column can be dropped.
      ctx.DropIndex("StaffUser", "IX_StaffUser_StaffFk");
      ctx.DropColumn("StaffUser", "staffFk", "dbo");


      // Drop static defaults
      ctx.DropDefault("Staff", "timeZoneId");

      // Drop Staff table, which contains the user details
      ctx.ExecuteNonQuery("DROP TABLE Staff");

      // NOT NULL makes replacing and Deleteing column easier
      ctx.ExecuteNonQuery("ALTER TABLE StaffUser ALTER COLUMN firstName nvarchar(128) NOT NULL");
      ctx.ExecuteNonQuery("ALTER TABLE StaffUser ALTER COLUMN lastName nvarchar(128) NOT NULL");
    }


    private void ConvertStaffFkIntoStaffUserFk(string tableName, string staffFkColumnName, string staffUserFkColumnName)
    {
      // For functional data migration to staff user, rather than a staff.

      // Add column, for safety, wait until everything copied before making column non-null
      ctx.ExecuteNonQuery("ALTER TABLE " + tableName + " ADD " + staffUserFkColumnName + " UNIQUEIDENTIFIER NULL");

      // Only rows whose staff has a matching StaffUser get a value. Any row left null makes the
      // NOT NULL alter below fail and stops the upgrade.
      object[][] properties = ctx.ExecuteQuery(string.Format(
        @"SELECT s.id, su.id
          FROM {0} AS e
          INNER JOIN Staff AS s ON s.id = e.{1}                                                             
          INNER JOIN StaffUser AS su ON su.staffFk = s.id", tableName, staffFkColumnName));
      foreach (var row in properties)
      {
        ctx.ExecuteQuery(string.Format("UPDATE {0} SET {2} = @staffUserId WHERE {1} = @staffId", tableName,
          staffFkColumnName, staffUserFkColumnName),
          new Dictionary<string, object>
	        {
	            { "@staffId", (Guid)row[0] },
	            { "@staffUserId", (Guid)row[1] }
	        });
      }


      // Add back column with correct reference.  Test when embedded binaries try to setup funcitonal tests

      ctx.ExecuteNonQuery("ALTER TABLE " + tableName + " ALTER COLUMN " + staffUserFkColumnName + " UNIQUEIDENTIFIER NOT NULL");
      ctx.ExecuteNonQuery("ALTER TABLE " + tableName + " ADD CONSTRAINT FK_" + tableName + "_StaffUser FOREIGN KEY (" + staffUserFkColumnName + ") REFERENCES StaffUser(id)");

      // removed unecessary columns
      ctx.DropConstraint(tableName, "FK_" + tableName + "_staff", "dbo");
      ctx.DropColumn(tableName, staffFkColumnName, "dbo");
    }

    private void RemoveOrganisationTable()
    {
      int numberOfOrgRows = ctx.ExecuteScalar<int>("SELECT COUNT(ID) FROM Organisation WHERE isDeleted = 0");
      // Exactly one live organisation is required. Zero rows also stops the upgrade, not only more
      // than one.
      if (numberOfOrgRows != 1)
      {
        throw new DatabaseSchemaException("More than one organisation has been detected in the database you are trying to upgrade. This is not supported in this version of SilhouetteConnect or SilhouetteCentral, so the upgrade has not been performed.");
      }

      ctx.DropIndex("AnatomySets", "IX_AnatomySets_OrganisationFk");
      ctx.DropConstraint("AnatomySets", "FK_AnatomySets_Organisation", "dbo");
      ctx.DropColumn("AnatomySets", "organisationFk", "dbo");

      ctx.DropIndex("attributesets", "IX_attributesets_OrganisationFk");
      ctx.DropConstraint("attributesets", "FK_attributesets_Organisation", "dbo");
      ctx.DropColumn("attributesets", "organisationFk", "dbo");

      // Removing it now has probably created unused data
      ctx.DropIndex("AuditLogControl", "IX_AuditLogControl_OrganisationFk");
      ctx.DropConstraint("AuditLogControl", "FK_AuditLogControl_Organisation", "dbo");
      ctx.DropColumn("AuditLogControl", "organisationFk", "dbo");

      ctx.DropConstraint("Protocol", "FK_Protocol_Organisation", "dbo");
      ctx.DropColumn("Protocol", "organisationFk", "dbo");

      ctx.DropIndex("Unit", "IX_Unit_OrganisationFk");
      ctx.DropConstraint("Unit", "FK_Unit_Organisation", "dbo");
      ctx.DropColumn("Unit", "organisationFk", "dbo");

      if (ctx.ForeignKeyExists("Staff", "FK_Organisation"))
        ctx.DropConstraint("Staff", "FK_Organisation", "dbo");

      if (ctx.ForeignKeyExists("Staff", "FK_Staff_Organisation"))
        ctx.DropConstraint("Staff", "FK_Staff_Organisation", "dbo");

      ctx.DropColumn("Staff", "organisationFk", "dbo");
      
      ctx.DropConstraint("StaffGroup", "FK_StaffGroup_Organisation", "dbo");

      ctx.DropColumn("StaffGroup", "organisationFk", "dbo");

      // The organisation name is copied into the settings file before the Organisation table is
      // dropped, because after that it can't be read.
      if (!string.IsNullOrWhiteSpace(ctx.DataRootDirectory))
      {
        // Move orginisation name setting into settings file so that it isn't lost
        string settingsDir = Path.Combine(ctx.DataRootDirectory, "Settings");
        string orgSettingFile = Path.Combine(settingsDir, "OrganisationSettings.xml");

        if (File.Exists(orgSettingFile))
        {
          var orgNames = ctx.ExecuteQuery("select name from Organisation WHERE isDeleted = 0");
          if (orgNames.Any())
          {
            XmlDocument doc = new XmlDocument();
            // With a null resolver, no external DTDs or entities are fetched while loading the
            // settings file.
            doc.XmlResolver = null;
            doc.Load(orgSettingFile);

            var node = doc.SelectSingleNode("//OrganisationName");
            if (node == null)
            {
              XmlElement el = doc.CreateElement("OrganisationName");
              // Only the first live organisation's name is used. The count check above has already
              // ensured there is exactly one.
              el.InnerText = orgNames[0][0].ToString();
              doc.DocumentElement.AppendChild(el);
            }
            else
            {
              node.InnerText = orgNames[0][0].ToString();
            }

            doc.Save(orgSettingFile);
          }
        }
      }

      ctx.DropTable("Organisation", "dbo");
    }

    private void RemovePredebridementImageSupport()
    {
      ctx.DropDefault("ImageCapture", "preDebridement");
      ctx.DropColumn("ImageCapture", "preDebridement", "dbo");
    }

    private void CleanupShoulderPointsTable()
    {
      ctx.DropDefault("ShoulderPoints", "depthMeasurementMethod");
      ctx.DropColumn("ShoulderPoints", "depthMeasurementMethod", "dbo");
      ctx.DropColumn("ShoulderPoints", "shoulderTop", "dbo");
      ctx.DropColumn("ShoulderPoints", "shoulderBottom", "dbo");
      ctx.DropColumn("ShoulderPoints", "averageDepthLimiterTop", "dbo");
      ctx.DropColumn("ShoulderPoints", "averageDepthLimiterBottom", "dbo");
      ctx.DropColumn("ShoulderPoints", "userMaxDepthLine", "dbo");
      ctx.DropColumn("ShoulderPoints", "minDepth", "dbo");
      // we left this column in accidentally, so to be consistent we'll remove it in all schemas
      ctx.DropColumn("ShoulderPoints", "date", "dbo");
    }

    private void CleanupCalibrationCheckTable()
    {
      ctx.DropColumn("CalibrationCheck", "areaUnits", "dbo");
    }

    private void CleanupReportTable()
    {
      // remove patient and study columns
      ctx.DropIndex("Report", "IX_Report_PatientFk");
      ctx.DropConstraint("Report", "FK_Report_Patient", "dbo");
      ctx.DropColumn("Report", "patientFk", "dbo");

      ctx.DropIndex("Report", "IX_Report_StudyFk");
      ctx.DropConstraint("Report", "FK_Report_Study", "dbo");
      ctx.DropColumn("Report", "studyFk", "dbo");

      // rename to cater for both Connect and Cenrtal reports
      ctx.RenameTable("Report", "SeriesReport");

      // The index on seriesFk is dropped before the column becomes NOT NULL, since SQL Server
      // can't alter an indexed column. It is then recreated under the new table name.
      ctx.DropIndex("SeriesReport", "IX_Report_SeriesFk");
      ctx.ExecuteNonQuery("ALTER TABLE SeriesReport ALTER COLUMN seriesFK UNIQUEIDENTIFIER NOT NULL");
      ctx.ExecuteNonQuery("CREATE INDEX IX_SeriesReport_SeriesFk ON SeriesReport(seriesFk ASC)");
    }

    private void CleanupNoteFields()
    {
      // Change all attribute types and name to remove whitespace issue: Replace multiple spaces, or spaces at end and beginning of name
      // Replacing all spaces works, but add a space value removed spaces once, then remove second space 
      // This is a complicated procedure due to the SQL server being SQL Server 2000 with limited string functions
      ctx.ExecuteNonQuery(@"update AttributeType set name=REPLACE(REPLACE(REPLACE(name, '  ', ' ' + NCHAR(1)), NCHAR(1) + ' ', ''), NCHAR(1), '') where name like '%  %'");

      // Replace remaining standard strings globally. The pattern for leading and trailing spaces can be written like [ ]xxx%[ ] (i.e. start with space, any characters, end with a space)
      ctx.ExecuteNonQuery("update AttributeType set name=LTRIM(RTRIM(name)) where name <> LTRIM(RTRIM(name))");

      // These use the same pattern but named differently, use the same pattern with different aliases
      ctx.ExecuteNonQuery(@"update AttributeType set unitString=REPLACE(REPLACE(REPLACE(unitString, '  ', ' ' + NCHAR(1)), NCHAR(1) + ' ', ''), NCHAR(1), '') where unitString like '%  %'");
      ctx.ExecuteNonQuery("update AttributeType set unitString=LTRIM(RTRIM(unitString)) where unitString <> LTRIM(RTRIM(unitString))");
      
      ctx.ExecuteNonQuery(@"update AttributeSet set name=REPLACE(REPLACE(REPLACE(name, '  ', ' ' + NCHAR(1)), NCHAR(1) + ' ', ''), NCHAR(1), '') where name like '%  %'");
      ctx.ExecuteNonQuery("update AttributeSet set name=LTRIM(RTRIM(name)) where name <> LTRIM(RTRIM(name))");

      ctx.ExecuteNonQuery(@"update AttributeSetValidation set validationErrorMessage=REPLACE(REPLACE(REPLACE(validationErrorMessage, '  ', ' ' + NCHAR(1)), NCHAR(1) + ' ', ''), NCHAR(1), '') where validationErrorMessage like '%  %'");
      ctx.ExecuteNonQuery("update AttributeSetValidation set validationErrorMessage=LTRIM(RTRIM(validationErrorMessage)) where validationErrorMessage <> LTRIM(RTRIM(validationErrorMessage))");

      ctx.ExecuteNonQuery(@"update AttributeLookup set text=REPLACE(REPLACE(REPLACE(text, '  ', ' ' + NCHAR(1)), NCHAR(1) + ' ', ''), NCHAR(1), '') where text like '%  %'");
      ctx.ExecuteNonQuery("update AttributeLookup set text=LTRIM(RTRIM(text)) where text <> LTRIM(RTRIM(text))");
      
      // Fix integer/lookup table attribute types 
      
      // Int32 types can't have units
      ctx.ExecuteNonQuery("UPDATE AttributeType SET unitString = NULL WHERE dataType = 1004");

      // clean up the abbreviation where there are some historical ones
      ctx.ExecuteNonQuery("UPDATE AttributeLookup SET text = 'HbA1c' WHERE id = '250f5c2a-953e-4ed2-9454-1f7ea5a5ff91'");

      // Fix incorrect units being used for certain units
      ctx.ExecuteNonQuery("UPDATE AttributeType SET unitString = NULL, name = 'At dressing change (0-10)' WHERE id='1BC048ED-0356-494E-88A2-14725154331E'");
      ctx.ExecuteNonQuery("UPDATE AttributeType SET unitString = NULL, name = 'Night pain (0-10)'         WHERE id='FB07BF56-D15D-43F0-AEFC-FFB7DB825D26'");
      ctx.ExecuteNonQuery("UPDATE AttributeType SET unitString = NULL, name = 'On walking (0-10)'         WHERE id='68970EBD-4543-4C62-8A40-1DA30EE58FBB'");
      ctx.ExecuteNonQuery("UPDATE AttributeType SET unitString = NULL, name = 'On elevation (0-10)'       WHERE id='3F73375D-1BF5-4960-AE7E-C37CDB027891'");
      ctx.ExecuteNonQuery("UPDATE AttributeType SET unitString = NULL, name = 'Dependent (0-10)'          WHERE id='95AAB88F-0009-4A3A-AF46-0E6E0AFBCFC2'");
      ctx.ExecuteNonQuery("UPDATE AttributeType SET unitString = NULL, name = 'Other (0-10)'              WHERE id='8E8B5E12-9BE5-41AE-869D-B24E2E7B8D26'");

      // Only rows with no maxLength are filled. Existing limits are kept.
      ctx.ExecuteNonQuery( "update attributetype set maxLength = 255 where dataType = 231 and maxLength is null");
      
      // Get rid of lookup types where the lookup values are consecutive ints, and replace with int types.
      // We could have done this even where values do not start at zero or one, but they don't exist, so leaving it there for now.
      object[][] lookupAttributes = ctx.ExecuteQuery(@"SELECT id FROM AttributeType WHERE dataType = 1000 AND (unitString IS NULL or unitString = '') AND isDeleted = 0");
      foreach (object[] lookupAttribute in lookupAttributes)
      {
        Guid attributeTypeId = (Guid)lookupAttribute[0];
        try
        {
          object[][] lookups = ctx.ExecuteQuery("SELECT id, text, value FROM AttributeLookup WHERE attributeTypeFk = @attributeTypeId AND isDeleted = 0", new Dictionary<string, object> { { "@attributeTypeId", attributeTypeId } });
          // The lookup's text column is parsed as the integer and sorted by it. A null value
          // column marks the entry as literal. For example, texts "1", "2" and "3" with null
          // values become an int type with range 1 to 3. Text that isn't numeric throws
          // FormatException, and the attribute type is skipped.
          var sortedLookups = lookups.Select(li => new { li, value = int.Parse((string)li[1]) }).OrderBy(a => a.value).Select(a => new { Id = (Guid)a.li[0], a.value, valueIsLiteral = a.li[2] == DBNull.Value }).ToArray();
          // An attribute type with no live lookups is left unchanged.
          if (sortedLookups.Length > 0)
          {
            // Start one below the lowest value, so each entry must equal the previous one plus
            // one. For example, 0,1,2 passes, but 1,3 throws ApplicationException and leaves that
            // attribute type as a lookup.
            int currentValue = sortedLookups[0].value - 1;
            foreach (var lookup in sortedLookups)
            {
              if (!lookup.valueIsLiteral || lookup.value != currentValue + 1)
                throw new ApplicationException();
              currentValue++;
            }
            // The type and its range change only after every lookup has passed the check above, so
            // a rejected attribute type keeps all its lookups.
            ctx.ExecuteNonQuery("UPDATE AttributeType SET dataType = 56, minValue = @minValue, maxValue = @maxValue, step = 1 WHERE id = @attributeTypeId", 
              new Dictionary<string, object> { { "@minValue", sortedLookups[0].value }, { "@maxValue", sortedLookups.Last().value }, { "@attributeTypeId", attributeTypeId } });
            foreach (var lookup in sortedLookups)
            {
              ctx.ExecuteNonQuery("DELETE FROM AttributeLookup WHERE id = @attributeLookupId", new Dictionary<string, object> { { "@attributeLookupId", lookup.Id } });
            }
          }
        }
        catch (ApplicationException) { }
        catch (FormatException) { }
      }
    }

    private void CleanupSeriesOrderTable()
    {
      // query old description metadata id while we still can
      Guid originalDescriptionMetadataId = ctx.ExecuteScalar<Guid>("SELECT id FROM MetaData WHERE entityName = 'SeriesOrder' AND propertyName = 'Description' AND isDeleted = 0");
      
      
      // move SeriesOrder description to match the order form field, which was wrongly implemented as an extended description
      ctx.ExecuteNonQuery("ALTER TABLE SeriesOrder ADD description NVARCHAR(256) NOT NULL DEFAULT ''");
      // move values from extended properties
      object[][] orderDescriptions = ctx.ExecuteQuery(@"SELECT entityId, value FROM ExtendedProperty WHERE metadataFk = @metadataId AND isDeleted = 0",
        new Dictionary<string, object> { { "@metadataId", originalDescriptionMetadataId } });
      foreach (var orderDescription in orderDescriptions)
      {
        ctx.ExecuteNonQuery("UPDATE SeriesOrder SET Description = @description WHERE id = @id", 
          new Dictionary<string, object> { { "@id", (Guid)orderDescription[0] }, { "@description", (string)orderDescription[1] } });
      }
      // remove old description metadata and extended properties
      ctx.ExecuteNonQuery("DELETE FROM ExtendedProperty WHERE metadataFk = @metadataId", new Dictionary<string, object> { { "@metadataId", originalDescriptionMetadataId } });
      ctx.ExecuteNonQuery("DELETE FROM Metadata WHERE id = @metadataId", new Dictionary<string, object> { { "@metadataId", originalDescriptionMetadataId } });
    }

    private void CleanupMiscTables()
    {
      ctx.DropColumn("BoundryFragment", "Date", "dbo");
      ctx.DropColumn("BoundryFragment", "deletedDate", "dbo");

      // Removing unused ruler table as we don't think we ever used it... but not 100% sure
      ctx.DropIndex("Ruler", "IX_Ruler_WoundFk");
      ctx.DropConstraint("Ruler", "FK_Ruler_Wound", "dbo");
      ctx.DropColumn("Ruler", "woundFk", "dbo");
    }

    private void CleanupAuditLogTables()
    {
      ctx.DropConstraint("AuditLogControl", "FK_AuditLogControl_StaffUser", "dbo");
      ctx.DropColumn("AuditLogControl", "staffUserFk", "dbo");
      ctx.DropColumn("AuditLogControl", "logChanges", "dbo");
      ctx.DropColumn("AuditLogControl", "displayFunction", "dbo");

      // Migrating Data
      if (!ctx.IsCreatingNewDatabase)
      {
        // Dropping keys for adding new auditLogControl data and updating existing
        ctx.DropIndex("AuditLog", "IX_AuditLogcontrolFkObject");
        ctx.DropConstraint("AuditLog", "FK_AuditLog_AuditControl", "dbo");

        // Establish mapping table to keep note of IDs that change
        if (ctx.IsServer)
        {
          // On the server, each old and new control id pair is recorded here while the ids are
          // rewritten below.
          ctx.ExecuteNonQuery("create table AuditLogControlMap (originalId uniqueidentifier not null, newId uniqueidentifier not null)");
        }
      }

      // Update old audit log controls (which has clientId's not being synced, making primary keys conflict, with classes relying on unique ids for auto-migration
      object[][] auditRows = ctx.ExecuteQuery("select id, objectType, objectProperty from AuditLogControl");
      foreach (var auditRow in auditRows)
      {
        var existingId = (Guid)auditRow[0];
        var objectType = (string)auditRow[1];
        var objectProperty = (string)auditRow[2];

        // The id is derived from the object type and property, so every database gets the same id
        // for the same control.
        Guid fixedId = AuditLogControlId.Get(objectType, objectProperty);

        var parameters = new Dictionary<string, object> { { "@OriginalId", existingId }, { "@NewId", fixedId } };

        if (!ctx.IsCreatingNewDatabase && ctx.IsServer)
        {
          ctx.ExecuteNonQuery("insert into AuditLogControlMap(originalId, newId) values(@OriginalId, @NewId)", parameters);
        }

        // If another row already holds the derived id, the old row is deleted instead of renamed,
        // which avoids a primary key clash. This collapses duplicate controls into one.
        int count = ctx.ExecuteScalar<int>("select count(*) from AuditLogControl where id = @NewId and id <> @OriginalId", parameters);
        if (count > 0)
        {
          // delete old 
          ctx.ExecuteNonQuery("delete from AuditLogControl where id = @OriginalId", parameters);
        }
        else
        {
          // we can rename the existing one to is
          ctx.ExecuteNonQuery("update AuditLogControl set id = @NewId where id = @OriginalId", parameters);
        }

        // If connect, establish migration path for audits
        if (!ctx.IsCreatingNewDatabase && ctx.IsClient)
        {
          // On the client, audit rows are repointed straight away. The foreign key is added back
          // further down, after all the ids have changed.
          ctx.ExecuteNonQuery("update auditlog set auditlogcontrolfk = @newId where auditlogcontrolfk = @originalId", parameters);
        }
      }

      if (ctx.IsServer)
      {
        // Drop processed table, since a new one will be created on central, but not used.
        ctx.DropConstraint("AuditLogProcessed", "FK_AuditLogProcessed_AuditLog", "dbo");
        ctx.DropIndex("AuditLogProcessed", "IDX_AuditLogFk");
        ctx.DropDefault("AuditLogProcessed", "id");
        ctx.DropConstraint("AuditLogProcessed", "PK_AuditLogProcessed", "dbo");

        ctx.DropIndex("AuditLog", "IX_AuditLog_ObjectID");
        // The primary key and defaults are removed so the renamed old table doesn't clash by name
        // with the new table the script creates.
        ctx.DropConstraint("AuditLog", "PK_AuditLog", "dbo");
        ctx.DropDefault("AuditLog", "Id");
        ctx.DropDefault("AuditLog", "ModSyncState");
        ctx.DropDefault("AuditLog", "ServerChangeDate");

        if (ctx.IsCreatingNewDatabase)
        {
          // On a fresh schema remove the processed tables, don't bother aliasing them to
          // 'old' because they won't exist.
          // The Audit Log table assume it's empty and does not perform data migration.
          ctx.DropTable("AuditLogProcessed", "dbo");
          ctx.DropTable("AuditLog", "dbo");
        }
        else
        {
          // Alias the tables to disable the constraints whilst allowing the tables
          // to be used in the 'migration plan' as we cannot modify the primary
          // keys of these tables so we cannot have Guid.Empty for any one.
          ctx.RenameTable("AuditLogProcessed", "AuditLogProcessedOld");
          ctx.RenameTable("AuditLog", "AuditLogOld");
        }

        // Now create the new up to date 
        // AuditLog, AuditLogUpgradeInfo, and AuditLogLastSynchronised
        ctx.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V121_to_V130_AuditTable.sql");

        if (!ctx.IsCreatingNewDatabase)
        {
          // Move the data from the Old version of the AuditLog into the new version of AuditLog.
          ctx.ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V121_to_V130_AuditLogRestore.sql");
        }
      }
      else
      {
        ctx.DropTable("AuditLogProcessed", "dbo");
        // NOT NULL with default 0 lets the column be added to a table that already holds rows.
        ctx.ExecuteNonQuery("alter table auditlog add archived bit not null default(0)");
        ctx.ExecuteNonQuery("alter table auditlog add newValueObjectId uniqueidentifier null default(null)");
        
        if (!ctx.IsCreatingNewDatabase)
        {
          object[][] properties = ctx.ExecuteQuery("select id, newValue from AuditLog");
          foreach (var row in properties)
          {
            var value = (string)row[1];
            Guid id;
            // Only new values that parse as a GUID fill newValueObjectId. Other values leave it
            // null.
            if (Guid.TryParse(value, out id))
            {
              ctx.ExecuteNonQuery("update auditlog set newValueObjectId = @ObjectId where id = @Id", new Dictionary<string, object>
              {
                {"@ObjectId", id},
                {"@Id", (Guid)row[0]}
              });
            }
          }

          // Re-added only after all control ids have been rewritten. Any audit row still pointing
          // at a removed control id makes this fail.
          ctx.ExecuteNonQuery(@"ALTER TABLE [AuditLog] ADD CONSTRAINT [FK_AuditLog_AuditControl] FOREIGN KEY ([auditLogControlFK]) REFERENCES [AuditLogControl]([id]) ON DELETE NO ACTION ON UPDATE NO ACTION");
          ctx.ExecuteNonQuery(@"CREATE INDEX [IX_AuditLog_AuditLogcontrolFkObject] ON [AuditLog] ([auditLogControlFK] ASC,[objectId] ASC)");
        }
      }
    }

    #region MoveConnectFiles Helper methods

    string GetDirectoryFromFilename(string baseDirectory, string filename)
    {
      // A null base is rejected here, before Path.Combine is called with it.
      if (baseDirectory == null) throw new ArgumentNullException("baseDirectory");

      Guid guid = Guid.Empty;
      var sdrName = Path.GetFileNameWithoutExtension(filename);
      if (Guid.TryParse(sdrName, out guid))
      {
        string directory = baseDirectory;
        // The subfolder comes from the first four characters of the GUID's standard lower-case
        // form. For example, "3f2a0c..." goes to base\3\f\2\a. File names that aren't GUIDs stay
        // directly in the base directory.
        string guidString = guid.ToString();
        for (int i = 0; i < 4; i++)
        {
          char c = guidString[i];
          directory = Path.Combine(directory, c.ToString(CultureInfo.InvariantCulture));
        }
        // The folder is created here, so the move that follows can rely on it existing.
        if (!Directory.Exists(directory))
          Directory.CreateDirectory(directory);
        return directory;
      }
      else
      {
        return baseDirectory;
      }
    }

    #endregion
  }
}
