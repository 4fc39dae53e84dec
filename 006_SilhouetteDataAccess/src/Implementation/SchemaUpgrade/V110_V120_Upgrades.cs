/*
 * Upgrades a database schema and its data in one pass, driven by Run, which calls each step in a
 * fixed order against the DatabaseUpgradeItem held in ctx. Steps branch on two flags from ctx:
 * IsServer selects server-only drops, the function rewrite and audit handling, and
 * IsCreatingNewDatabase swaps the repair of carried-over rows for fixed seed corrections. Most
 * steps follow the same shape: add columns as nullable, fill them row by row with parameterised
 * statements, then make them NOT NULL or drop the old columns after removing their defaults,
 * constraints and indexes. Body parts are replaced by anatomy references on wounds, and image
 * captures are re-pointed from body parts to wounds. Data problems are logged through log4net and
 * the upgrade carries on, except for a wound whose body part cannot be found, which throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using log4net;

using Silhouette.Common;
using Silhouette.DataAccess.Framework;


namespace Silhouette.DataAccess.Implementation.SchemaUpgrade
{
    /// <summary>
    /// Holds one DatabaseUpgradeItem and issues every statement through it; it keeps no other state
    /// between steps.
    /// </summary>
    class V110_V120_Upgrades
    {
        /// <summary>
        /// Shared by all instances; receives consistency warnings, per-row matching outcomes and
        /// audit conversion failures.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(V110_V120_Upgrades));

        /// <summary>
        /// Upgrade context for one database: supplies the IsServer and IsCreatingNewDatabase flags
        /// and every query, non-query, scalar and constraint, default or index drop this class
        /// issues.
        /// </summary>
        private readonly DatabaseUpgradeItem ctx;

        public V110_V120_Upgrades(DatabaseUpgradeItem ctx)
        {
            this.ctx = ctx;
        }

        /// <summary>
        /// Runs the steps in a fixed sequence: the server-only table drop, the four schema steps
        /// for every database, then either seed corrections for a new database or repair of
        /// existing rows, and finally the rights bit and release-note reset for all.
        /// </summary>
        public void Run()
        {
            // The ErrorMessage drop is limited to server databases; client databases skip it.
            if (ctx.IsServer)
            {
                DropErrorMessageTable();
            }

            CleanUpSchema();
            UpgradeLDAPConfiguration();
            RemoveBodyPartTable();
            InsertNewNotes();

            // A freshly created database gets fixed corrections to its seed rows instead of the
            // repair passes, which only act on data carried over from before.
            if (ctx.IsCreatingNewDatabase)
            {
                // No WHERE clause: every StaffUser row gets the same fixed lastPasswordChangeDate.
                ctx.ExecuteNonQuery("update staffUser set lastPasswordChangeDate='01-01-1753'");
                // The StaffUser row is deleted before the Staff row, since StaffUser rows point at
                // Staff through staffFk (see the time zone copy in CleanUpSchema).
                ctx.ExecuteNonQuery("DELETE FROM StaffUser WHERE id = 'c23f816a-4e30-4758-8d1f-a7e4bb4c0f0f'");
                ctx.ExecuteNonQuery("DELETE FROM Staff WHERE id='0a24422d-b2eb-476f-b2e5-2c46b8d53ea1'");
                // Grants the all-units product right to one seeded staff group by its fixed id,
                // using the same bit as the existing-database path.
                MarkStaffGroupAsHavingAccessToAllUnits(new Guid("3D364F5B-B5FF-456A-BF33-D8B48BF195B2"));
                // Links one seeded staff group to one unit through a StaffGroupUnit row whose
                // three ids are all fixed.
                ctx.ExecuteNonQuery("INSERT INTO StaffGroupUnit(id, staffGroupFk, unitFk) VALUES ('7E54383B-9B33-421F-AAEB-7DC40D2AF909', 'dd539746-a5b1-40d7-a40b-6cd819087c19', '678b89e5-5c3d-db11-a865-0017a4363ee8')");
            }
            else
            {
                // Existing groups without unit links get the all-units bit first, then empty or
                // 'Not Set' attribute values are soft-deleted.
                ApplyNewAccessToAllUnitsToExistingStaffGroups();
                RemoveNotSetAttributeValues();

                // Audit handling differs: servers record every unprocessed entry as processed,
                // while clients rewrite wound-state date values in place.
                if (ctx.IsServer)
                {
                    MarkAuditLogEntriesAsProcessed();
                }
                else
                {
                    ConvertWoundStateAuditLogEntries();
                }
            }

            // Applies to every StaffGroup row on both paths. 134217728 is 2^27, so the bitwise OR
            // sets that single bit and leaves the others as they were; running it twice gives the
            // same result.
            ctx.ExecuteNonQuery("UPDATE StaffGroup SET PatientRights = PatientRights | 134217728");


            // Remove all release notes entries so users don't see them in this release.
            ctx.ExecuteNonQuery("DELETE FROM SoftwareVersion");
        }

        /// <summary>
        /// Reshapes LDAPDirectory and drops directory-related columns from StaffGroup, StaffUser
        /// and Unit. The domain value survives as server, and the flag useUserPrincipalName becomes
        /// the string loginNameProperty. The NOT NULL alteration of server fails if any row had a
        /// NULL domain, since the copy carries the NULL across.
        /// </summary>
        private void UpgradeLDAPConfiguration()
        {
            ctx.ExecuteNonQuery("ALTER TABLE StaffGroup DROP COLUMN distinguishedName");
            ctx.ExecuteNonQuery("ALTER TABLE StaffUser DROP COLUMN distinguishedName");

            // Add a server column, copy the old domain column, then drop it and set the column as
            // not nullable to match the new model.
            ctx.ExecuteNonQuery("ALTER TABLE LDAPDirectory ADD server NVARCHAR(100) NULL");
            ctx.ExecuteNonQuery("UPDATE LDAPDirectory SET server=domain");
            ctx.ExecuteNonQuery("ALTER TABLE LDAPDirectory DROP COLUMN domain");
            ctx.ExecuteNonQuery("ALTER TABLE LDAPDirectory ALTER COLUMN server NVARCHAR(100) NOT NULL");

            ctx.ExecuteNonQuery("ALTER TABLE LDAPDirectory DROP COLUMN type");
            ctx.ExecuteNonQuery("ALTER TABLE LDAPDirectory DROP COLUMN netBiosDomain");

            // The foreign key goes before organisationFk, because SQL Server refuses to drop a
            // column that a constraint still references.
            ctx.DropConstraint("LDAPDirectory", "FK_LDAPDirectory_Organisation");
            ctx.ExecuteNonQuery("ALTER TABLE LDAPDirectory DROP COLUMN organisationFk");

            // Adding a NOT NULL column with a DEFAULT fills existing rows with that default, so
            // every current directory gets authenticationMethod 1.
            ctx.ExecuteNonQuery("ALTER TABLE LDAPDirectory ADD authenticationMethod INT NOT NULL DEFAULT 1");
            ctx.ExecuteNonQuery("ALTER TABLE LDAPDirectory ADD basedn NVARCHAR(512) NULL");

            // Every existing row starts as sAMAccountName; the next statement switches rows with
            // useUserPrincipalName = 1 to userPrincipalName. A directory with the flag at 0 keeps
            // sAMAccountName.
            ctx.ExecuteNonQuery("ALTER TABLE LDAPDirectory ADD loginNameProperty NVARCHAR(64) NOT NULL DEFAULT 'sAMAccountName'");
            ctx.ExecuteNonQuery("UPDATE LDAPDirectory SET loginNameProperty = 'userPrincipalName' WHERE useUserPrincipalName = 1");
            // The default constraint on the flag column is removed first, as SQL Server will not
            // drop a column that still has a default.
            ctx.DropDefault("LDAPDirectory", "useUserPrincipalName");
            ctx.ExecuteNonQuery("ALTER TABLE LDAPDirectory DROP COLUMN useUserPrincipalName");

            // These three Unit columns are dropped without their data being copied anywhere.
            ctx.ExecuteNonQuery("alter table unit drop column authenticationSource");
            ctx.ExecuteNonQuery("alter table unit drop column authenticationPath");
            ctx.ExecuteNonQuery("alter table unit drop column authenticationId");
        }

        /// <summary>
        /// Per-body-part pair read by UpdateWoundData: Id holds the body part's anatomyFk and Text
        /// its text, both later copied onto each wound as anatomyFk and auxText.
        /// </summary>
        private class AnatomyDetails
        {
            public Guid Id { get; set; }
            public string Text { get; set; }
        }

        /// <summary>
        /// Soft-deletes wound, study and patient attribute rows whose value is empty or the literal
        /// 'Not Set' by setting isdeleted = 1; no rows are removed. Called only for existing
        /// databases.
        /// </summary>
        private void RemoveNotSetAttributeValues()
        {
            // Server, and Client use different collations for the attribute.value field and to
            // preserve migration functionality, we have to compare differently.
            if (ctx.IsServer)
            {
                ctx.ExecuteNonQuery("Update WoundAttribute set isdeleted = 1 where value = '' or value = 'Not Set'");
                ctx.ExecuteNonQuery("Update StudyAttribute set isdeleted = 1 where value = '' or value = 'Not Set'");
                ctx.ExecuteNonQuery("Update PatientAttribute set isdeleted = 1 where value = '' or value = 'Not Set'");
            }
            else
            {
                // LIKE patterns without wildcards match the same literal strings as the server
                // branch's equality test.
                ctx.ExecuteNonQuery("Update WoundAttribute set isdeleted = 1 where value like '' or value like 'Not Set'");
                ctx.ExecuteNonQuery("Update StudyAttribute set isdeleted = 1 where value like '' or value like 'Not Set'");
                ctx.ExecuteNonQuery("Update PatientAttribute set isdeleted = 1 where value like '' or value like 'Not Set'");
            }
        }

        /// <summary>
        /// Finds every non-deleted staff group with no non-deleted StaffGroupUnit row and gives
        /// each the all-units product right. A group linked only through deleted rows counts as
        /// having none. The id list is materialised with ToList before any update is sent.
        /// </summary>
        private void ApplyNewAccessToAllUnitsToExistingStaffGroups()
        {
            var staffGroupIdsWithoutUnits = ctx.ExecuteQuery(
                @"select sg.id from staffgroup sg 
                           where sg.isdeleted = 0 and
                                 not exists (select sgu.id from staffgroupunit sgu where sgu.isdeleted = 0 and sgu.staffGroupFk = sg.id)")
                        .Select(r => new { Id = (Guid)r[0] })
                        .ToList();

            foreach (var staffGroup in staffGroupIdsWithoutUnits)
            {
                MarkStaffGroupAsHavingAccessToAllUnits(staffGroup.Id);
            }
        }

        private void MarkStaffGroupAsHavingAccessToAllUnits(Guid staffGroupId)
        {
            // 2048 is 2^11; OR-ing it into productrights sets that bit and leaves the others
            // unchanged, so a group already holding it is unaffected.
            var accessHealedWoundsWithoutUnits = $"update staffgroup set productrights = (productrights | 2048) where id = '{staffGroupId}'";

            ctx.ExecuteNonQuery(accessHealedWoundsWithoutUnits);
        }

        /// <summary>
        /// Drops the default constraints on id, date, modSyncState and serverChangeDate through
        /// ctx, then the table itself. Called only for server databases.
        /// </summary>
        private void DropErrorMessageTable()
        {
            ctx.DropDefault("ErrorMessage", "id");
            ctx.DropDefault("ErrorMessage", "date");
            ctx.DropDefault("ErrorMessage", "modSyncState");
            ctx.DropDefault("ErrorMessage", "serverChangeDate");

            ctx.ExecuteNonQuery("DROP TABLE ErrorMessage");
        }

        /// <summary>
        /// Drops unused SurfaceImage columns and the ObjectType table, reworks AttributeType
        /// through CleanupAttributeTypeData, moves time zones from StaffUser to Staff and detaches
        /// Report from Wound.
        /// </summary>
        private void CleanUpSchema()
        {
            // Delete these, they are no longer being set anywhere and have been hidden for a long time.
            ctx.DropDefault("SurfaceImage", "unwrappedImageResolution");
            // unwrappedImageResolution had a default constraint, cleared just above, which must go
            // before the column; the other three columns are dropped directly.
            ctx.ExecuteNonQuery("ALTER TABLE SurfaceImage DROP COLUMN unwrappedImageResolution");
            ctx.ExecuteNonQuery("ALTER TABLE SurfaceImage DROP COLUMN processImageFilename");
            ctx.ExecuteNonQuery("ALTER TABLE SurfaceImage DROP COLUMN leftProfilePoints");
            ctx.ExecuteNonQuery("ALTER TABLE SurfaceImage DROP COLUMN rightProfilePoints");

            // Delete the object type table, it is no longer used.
            ctx.DropConstraint("AttributeSets", "FK_AttributeSets_ObjectType");
            // FK_AttributeSets_ObjectType is dropped first because SQL Server will not drop a
            // table that a foreign key still references.
            ctx.ExecuteNonQuery("DROP TABLE ObjectType");

            CleanupAttributeTypeData();

            //couple of columns being removed from staff user, need to move the data to Staff table before dropping columns
            ctx.ExecuteNonQuery("ALTER TABLE Staff ADD timeZoneId nvarchar(100) NOT NULL DEFAULT 'New Zealand Standard Time'");
            // The new Staff column was added NOT NULL with a default, so every staff row holds
            // that default before the copy. Each StaffUser row then overwrites its own Staff row's
            // timeZoneId; a staff row with no staff user keeps the default, and if several staff
            // users share a staffFk the last one processed wins.
            var staffUserTimeZones = ctx.ExecuteQuery("select staffFk, timezoneId from staffuser");
            foreach (var staffUserTz in staffUserTimeZones)
            {
                ctx.ExecuteQuery(
                    "update staff set timezoneid = @TimeZoneId where id = @StaffId",
                    new Dictionary<string, object> { { "@TimeZoneId", ((string)staffUserTz[1]).ToString() }, { "@StaffId", (Guid)staffUserTz[0] } });
            }
            // Default removed before the column drop, as SQL Server requires.
            ctx.DropDefault("StaffUser", "timeZoneId");
            ctx.ExecuteNonQuery("ALTER TABLE StaffUser DROP COLUMN timeZoneId");

            // Report loses its wound link entirely; the foreign key is dropped before the WoundFk
            // column it covers.
            ctx.DropConstraint("Report", "FK_Report_Wound");
            ctx.ExecuteNonQuery("alter table Report drop column WoundFk");
        }

        /// <summary>
        /// Reworks AttributeType in three stages. Numeric columns become DECIMAL(18, 4) and
        /// percentage flags are folded into min, max, step and unit values. Image-capture types
        /// (dataType 1004) get ImageCaptureValidation rows built from their old minValue, maxValue
        /// and numberPerObject, and lookup-backed 231 types are reclassified. numberPerObject is
        /// read by these stages and copied into maxValue before it is dropped at the end, so any
        /// new read of it must come above that drop.
        /// </summary>
        private void CleanupAttributeTypeData()
        {
            // Comments and DefaultValue are no longer being set anywhere and are just unused
            // columns in the DB, remove them.
            ctx.ExecuteNonQuery("ALTER TABLE AttributeType DROP COLUMN comments");
            ctx.ExecuteNonQuery("ALTER TABLE AttributeType DROP COLUMN defaultValue");

            // Cannot have a default to convert these columns to decimal so just go and alter the
            // columns to decimal and allow NULL, then go and fixup the data.
            ctx.ExecuteNonQuery("ALTER TABLE AttributeType ALTER COLUMN minValue DECIMAL(18, 4)");
            ctx.ExecuteNonQuery("ALTER TABLE AttributeType ALTER COLUMN maxValue DECIMAL(18, 4)");
            ctx.ExecuteNonQuery("ALTER TABLE AttributeType ALTER COLUMN step DECIMAL(18, 4)");

            // Data consistency, any percentage record set with a datatype that cannot be a percentage
            // should get corrected here (some legacy people out there).
            ctx.ExecuteNonQuery("UPDATE AttributeType SET isPercentage = 0 WHERE isPercentage = 1 AND dataType != 56");

            // Percentage types need a min and max value.
            ctx.ExecuteNonQuery("UPDATE AttributeType SET minValue = 0 WHERE isPercentage = 1 AND minValue IS NULL");
            // Example: a percentage type with min, max and step all NULL ends as 0, 100 and 5 with
            // unitString '%'; a type already holding maxValue 50 keeps 50.
            ctx.ExecuteNonQuery("UPDATE AttributeType SET maxValue = 100 WHERE isPercentage = 1 AND maxValue IS NULL");

            // If a percentage type doesn't have its units set correct that as well.
            ctx.ExecuteNonQuery("UPDATE AttributeType SET step = 5 WHERE isPercentage = 1 AND step IS NULL");
            ctx.ExecuteNonQuery("UPDATE AttributeType SET unitString = '%' WHERE isPercentage = 1 AND (unitString IS NULL OR unitString = '')");

            // isPercentage must be read by every update above before it is dropped; its default
            // constraint goes first.
            ctx.DropDefault("AttributeType", "isPercentage");
            ctx.ExecuteNonQuery("ALTER TABLE AttributeType DROP COLUMN isPercentage");

            // Added here because the image-capture loops below write validationErrorMessage.
            ctx.ExecuteNonQuery("ALTER TABLE AttributeType add validationErrorMessage nvarchar(255) NULL");

            // Reference image dataType is now 1004 and is just a text box with a max and 'ReferenceImage' imagecapturevalidation rule
            IEnumerable<object[]> refImgAttrs = ctx.ExecuteQuery("select id, numberPerObject, maxValue from attributeType where unitString = 'REFERENCE_IMAGE' and datatype = 1004");
            // Each reference-image type gets one validation row: imageMin 0, imageMax from
            // numberPerObject, boundaryMin, boundaryMax and rulerMin 0, and rulerMax derived from
            // its old maxValue. Its unitString is then cleared, so the type no longer carries the
            // REFERENCE_IMAGE marker.
            foreach (var refImgAttr in refImgAttrs)
            {
                var id = (Guid)refImgAttr[0];
                // A NULL numberPerObject passes through as a NULL imageMax; otherwise it is read
                // as an int.
                var imgMaxValue = refImgAttr[1] != DBNull.Value ? (int?)(int)refImgAttr[1] : null;
                int? refImgRuleVal = 0;

                // maxValue is already DECIMAL after the earlier ALTER, hence unboxing to decimal
                // before truncating to int. Example: maxValue 1.0000 gives 1, so rulerMax becomes
                // NULL; maxValue 3 or NULL leaves rulerMax at 0.
                if (refImgAttr[2] != DBNull.Value && (int)(decimal)refImgAttr[2] == 1)
                {
                    refImgRuleVal = null;
                }

                string createImgCapRuleSql = @"INSERT INTO [ImageCaptureValidation]
                                     ([id]
                                     ,[attributeTypeFk]
                                     ,[imageMin]
                                     ,[imageMax]
                                     ,[boundaryMin]
                                     ,[boundaryMax]
                                     ,[rulerMin]
                                     ,[rulerMax])
                               VALUES
                                     (@id
                                     ,@AttributeTypeId
                                     ,0
                                     ,@IMax
                                     ,0
                                     ,0
                                     ,0
                                     ,@RMax)";

                // The row id comes from HelperMethods.GeneratePseudoGuid over a fixed prefix plus
                // the lower-case attribute type id, so each attribute type supplies different
                // input text.
                this.ctx.ExecuteNonQuery(
                    createImgCapRuleSql,
                    new Dictionary<string, object>
                    {
                        { "@id", HelperMethods.GeneratePseudoGuid($"ReferenceImage-{id.ToString().ToLowerInvariant()}") },
                        { "@AttributeTypeId", id },
                        { "@IMax", imgMaxValue },
                        { "@RMax", refImgRuleVal }
                    });

                this.ctx.ExecuteNonQuery(
                    "update attributeType set unitString = null where id = @AttributeTypeId",
                    new Dictionary<string, object>
                    {
                        { "@AttributeTypeId", id }
                    });
            }

            // Image Capture with min value of 0 >>> One image must have an outline.
            IEnumerable<object[]> imgAttrsMv0 = ctx.ExecuteQuery("select id, numberPerObject from attributeType where minValue = 0 and datatype = 1004");
            // A 1004 type with minValue 0 gets two rules. The first requires at least one image
            // and one boundary (imageMin 1, boundaryMin 1) with no upper limits; the second allows
            // 0 up to numberPerObject images with no boundary requirement. minValue is then
            // cleared and the matching error message set.
            foreach (var imgAttrMv0 in imgAttrsMv0)
            {
                var id = (Guid)imgAttrMv0[0];
                var imgMaxValue = imgAttrMv0[1] != DBNull.Value ? (int?)(int)imgAttrMv0[1] : null;

                string createImgCapRuleSql = @"INSERT INTO [ImageCaptureValidation]
                                     ([id]
                                     ,[attributeTypeFk]
                                     ,[imageMin]
                                     ,[imageMax]
                                     ,[boundaryMin]
                                     ,[boundaryMax]
                                     ,[rulerMin]
                                     ,[rulerMax])
                               VALUES
                                     (@id
                                     ,@AttributeTypeId
                                     ,1
                                     ,null
                                     ,1
                                     ,null
                                     ,0
                                     ,null)";

                this.ctx.ExecuteNonQuery(
                    createImgCapRuleSql,
                    new Dictionary<string, object>
                    {
                        { "@id", HelperMethods.GeneratePseudoGuid($"OneImageMustHaveOutline1-{id.ToString().ToLowerInvariant()}") },
                        { "@AttributeTypeId", id }
                    });

                // Second rule: image count capped by numberPerObject through @IMax, boundaryMin 0,
                // no other maximums.
                createImgCapRuleSql = @"INSERT INTO [ImageCaptureValidation]
                                     ([id]
                                     ,[attributeTypeFk]
                                     ,[imageMin]
                                     ,[imageMax]
                                     ,[boundaryMin]
                                     ,[boundaryMax]
                                     ,[rulerMin]
                                     ,[rulerMax])
                               VALUES
                                     (@id
                                     ,@AttributeTypeId
                                     ,0
                                     ,@IMax
                                     ,0
                                     ,null
                                     ,0
                                     ,null)";

                this.ctx.ExecuteNonQuery(
                    createImgCapRuleSql,
                    new Dictionary<string, object>
                    {
                        { "@id", HelperMethods.GeneratePseudoGuid($"OneImageMustHaveOutline2-{id}") },
                        { "@AttributeTypeId", id },
                        { "@IMax", imgMaxValue }
                    });

                this.ctx.ExecuteNonQuery(
                    "update attributeType set minValue = null, validationErrorMessage = 'At least one image must have an outline.' where id = @AttributeTypeId",
                    new Dictionary<string, object>
                    {
                        { "@AttributeTypeId", id }
                    });
            }

            // Image Capture with min value of 1 >>> ALL images must have an outline.
            IEnumerable<object[]> imgAttrsMv1 = ctx.ExecuteQuery("select id, numberPerObject from attributeType where minValue = 1 and datatype = 1004");
            // A 1004 type with minValue 1 gets a single rule with boundaryMin 1 and the image
            // count limited only by numberPerObject, then the same clearing of minValue with its
            // own message.
            foreach (var imgAttrMv1 in imgAttrsMv1)
            {
                var id = (Guid)imgAttrMv1[0];
                var imgMaxValue = imgAttrMv1[1] != DBNull.Value ? (int?)(int)imgAttrMv1[1] : null;

                string createImgCapRuleSql = @"INSERT INTO [ImageCaptureValidation]
                                     ([id]
                                     ,[attributeTypeFk]
                                     ,[imageMin]
                                     ,[imageMax]
                                     ,[boundaryMin]
                                     ,[boundaryMax]
                                     ,[rulerMin]
                                     ,[rulerMax])
                               VALUES
                                     (@id
                                     ,@AttributeTypeId
                                     ,0
                                     ,@IMax
                                     ,1
                                     ,null
                                     ,0
                                     ,null)";

                this.ctx.ExecuteNonQuery(
                    createImgCapRuleSql,
                    new Dictionary<string, object>
                    {
                        { "@id", HelperMethods.GeneratePseudoGuid($"AllImagesMustHaveOutline-{id}") },
                        { "@AttributeTypeId", id },
                        { "@IMax", imgMaxValue }
                    });

                this.ctx.ExecuteNonQuery(
                    "update attributeType set minValue = null, validationErrorMessage = 'All images must have outlines.'  where id = @AttributeTypeId",
                    new Dictionary<string, object>
                    {
                        { "@AttributeTypeId", id }
                    });
            }

            // Attribute types that were of dataType = 231 but have entries in the AttributeLookup are treated as normal SingleLookup/MultiLookup attributes
            foreach (var attr in ctx.ExecuteQuery(@"SELECT at.id, at.numberPerObject
                                                  FROM AttributeType AS at
                                                  LEFT JOIN AttributeLookup AS al ON al.attributeTypeFk = at.id
                                                  WHERE at.dataType = 231
                                                  GROUP BY at.id, at.numberPerObject
                                                  HAVING COUNT(al.id) > 0"))
            {
                // The LEFT JOIN with HAVING COUNT(al.id) > 0 keeps only 231 types with at least
                // one AttributeLookup row, since COUNT skips the NULLs left by unmatched joins.
                var id = (Guid)attr[0];
                // A NULL numberPerObject, or one above 1, selects MultiSelectList; 0 or 1 selects
                // SingleSelectList. Example: numberPerObject 3 gives multi, 1 gives single.
                bool isMultiLookup = attr[1] == DBNull.Value || (int)attr[1] > 1;
                ctx.ExecuteNonQuery("UPDATE AttributeType SET datatype=@datatype WHERE id = @attributeTypeId",
                    new Dictionary<string, object>
                    {
                        { "@attributeTypeId", id },
                        { "@datatype", isMultiLookup ? (int)DataTypes.AttributeTypeDataType.MultiSelectList : (int)DataTypes.AttributeTypeDataType.SingleSelectList }
                    });
            }

            // After the validation rows are built, every image-capture type's maxValue takes its
            // numberPerObject, overwriting the maxValue the reference-image loop read; a NULL
            // numberPerObject leaves maxValue NULL.
            ctx.ExecuteNonQuery("update attributeType set maxValue = numberPerObject where dataType = 1004");

            // The default is dropped only on server databases; the column drop below runs on both
            // kinds.
            if (ctx.IsServer)
            {
                ctx.DropDefault("AttributeType", "numberPerObject");
            }

            ctx.ExecuteNonQuery("alter table AttributeType drop column numberPerObject");
        }

        /// <summary>
        /// Adds Treating Physician and Referring Physician, both dataType 231, to the attribute set
        /// with the fixed id, after its current highest orderIndex. Nothing happens if that set is
        /// absent, and each type is inserted only when its fixed id is not already present, so
        /// rerunning adds no duplicates. Example: with a highest orderIndex of 7 they get 8 and 9;
        /// the maximum is read once, so a skipped first insert still leaves the second at 9.
        /// </summary>
        private void InsertNewNotes()
        {
            var notesSetExists = ctx.ExecuteScalar<int>("select count(*) from attributeSet where id = '83993A3D-B4FB-4A0D-93C7-19B835C8C3CC'") == 1;

            if (notesSetExists)
            {
                var notesMaxIndex = ctx.ExecuteScalar<int>("select max(orderIndex) from attributeType where attributeSetFk = '83993A3D-B4FB-4A0D-93C7-19B835C8C3CC'");

                if (ctx.ExecuteScalar<int>("select count(id) from attributeType where id = '9A50B8E7-882E-448F-8B0A-F2AFA0B45C1D'") == 0)
                {
                    ctx.ExecuteNonQuery(string.Format(@"insert into attributeType(id, name, dataType, attributeSetFk, orderIndex, isRequired, isReadonly, isVisible, persistValueRule) values(
             '9A50B8E7-882E-448F-8B0A-F2AFA0B45C1D',
              'Treating Physician',
              231,
              '83993A3D-B4FB-4A0D-93C7-19B835C8C3CC',
              {0},
              0,
              0,
              1,
              'true')", notesMaxIndex + 1));
                }

                if (ctx.ExecuteScalar<int>("select count(id) from attributeType where id = 'B7B10878-34F4-46AA-9B58-A350C4965255'") == 0)
                {
                    ctx.ExecuteNonQuery(string.Format(@"insert into attributeType(id, name, dataType, attributeSetFk, orderIndex, isRequired, isReadonly, isVisible, persistValueRule) values(
             'B7B10878-34F4-46AA-9B58-A350C4965255',
              'Referring Physician',
              231,
              '83993A3D-B4FB-4A0D-93C7-19B835C8C3CC',
              {0},
              0,
              0,
              1,
              'true')", notesMaxIndex + 2));
                }
            }
        }

        /// <summary>
        /// Replaces BodyPart with anatomy references: wounds gain anatomyFk and auxText from their
        /// body part and image captures gain woundFk, and only after both are filled are the new
        /// columns made NOT NULL, foreign keys added and bodyPartFk and the BodyPart table dropped.
        /// The ImageCapture NOT NULL alteration fails if UpdateImageCaptureData left any capture
        /// unmatched.
        /// </summary>
        private void RemoveBodyPartTable()
        {
            // Check there are no ImageCaptures were not upgraded correctly, do this in the client database before proceeding as
            // once the wound fk column is non nullable it is harder to check.
            if (!ctx.IsCreatingNewDatabase)
            {
                // Lists live image captures in live series whose linked live series wound is not a
                // non-deleted wound on the capture's own body part. The results are only logged;
                // nothing is changed here.
                object[][] wCap = ctx.ExecuteQuery(@"select ic.id as ImageCaptureId, ic.seriesFk as SeriesId, sw.woundfk as SeriesWoundWoundId, ic.bodyPartFk as BodyPartId
                           from imagecapture ic
                           inner join series s on s.id = ic.seriesfk
                           inner join serieswound sw on sw.seriesfk = s.id
                           where s.isdeleted = 0 and sw.isdeleted = 0 and ic.isdeleted = 0 and
                                  sw.woundFk not in (select w.id from wound w where w.bodyPartFk = ic.bodypartfk and w.isdeleted = 0)");

                if (wCap.Any())
                {
                    Log.Warn("Errors found in BodyPart data consistency. You will want to check that the wound is correct for the listed image captures.");
                }
                else
                {
                    Log.Info("No errors found in BodyPart data consistency");
                }

                // Each suspicious capture is logged with its series, wound and body part ids so it
                // can be checked by hand.
                foreach (var w in wCap)
                {
                    Guid imageCaptureId = (Guid)w[0];
                    Guid seriesId = (Guid)w[1];
                    Guid seriesWoundWoundId = (Guid)w[2];
                    Guid bodyPartId = (Guid)w[3];

                    Log.WarnFormat("Suspicious ImageCapture Id: '{0}'  SeriesId: '{1}'  WoundId (from series): '{2}' BodyPartId: '{3}'", imageCaptureId, seriesId, seriesWoundWoundId, bodyPartId);
                }
            }

            // Both columns start nullable so they can be added to a populated table and filled by
            // UpdateWoundData.
            ctx.ExecuteNonQuery("ALTER TABLE Wound add anatomyFk uniqueidentifier NULL");
            ctx.ExecuteNonQuery("ALTER TABLE Wound add auxText nvarchar(255) NULL");

            UpdateWoundData();

            // Added after wounds are filled; UpdateImageCaptureData still reads
            // ImageCapture.bodyPartFk and Wound.bodyPartFk, so both must exist until it finishes.
            ctx.ExecuteNonQuery("ALTER TABLE ImageCapture add woundFk uniqueidentifier null");

            UpdateImageCaptureData();

            // Tightened only after the per-row updates; a row left NULL would make this statement
            // fail.
            ctx.ExecuteNonQuery("ALTER TABLE Wound ALTER COLUMN anatomyFk uniqueidentifier NOT NULL");
            ctx.ExecuteNonQuery("ALTER TABLE Wound ALTER COLUMN auxText nvarchar(255) NOT NULL");

            // The foreign key is added once every wound holds an anatomyFk, and before bodyPartFk
            // is dropped.
            ctx.ExecuteNonQuery("ALTER TABLE Wound ADD CONSTRAINT FK_Wound_Anatomy FOREIGN KEY (anatomyFk) REFERENCES Anatomy(id) ON UPDATE  NO ACTION ON DELETE  NO ACTION");

            // Constraint and index on bodyPartFk are removed first; SQL Server will not drop a
            // column they depend on.
            ctx.DropConstraint("Wound", "FK_Wound_BodyPart");
            ctx.DropIndex("Wound", "IX_Wound_BodyPartFk");
            ctx.ExecuteNonQuery("ALTER TABLE Wound DROP column bodyPartFk");

            ctx.ExecuteNonQuery("ALTER TABLE ImageCapture ALTER COLUMN woundFk uniqueidentifier NOT NULL");
            ctx.ExecuteNonQuery("ALTER TABLE ImageCapture ADD CONSTRAINT FK_ImageCapture_Wound FOREIGN KEY (woundFk) REFERENCES Wound(id) ON UPDATE  NO ACTION ON DELETE  NO ACTION");
            ctx.DropConstraint("ImageCapture", "FK_ImageCapture_BodyPart");
            ctx.ExecuteNonQuery("ALTER TABLE ImageCapture DROP column bodyPartFk");

            // Dropped last, once neither Wound nor ImageCapture has a foreign key to it.
            ctx.ExecuteNonQuery("DROP table bodypart");

            // On servers GetWoundLocation is rewritten to walk the Anatomy parent chain from the
            // wound's anatomyFk and return the text of the first entry, the starting one included,
            // whose level is 1, or NULL if the loop ends without one.
            if (ctx.IsServer)
            {
                ctx.ExecuteNonQuery(@"ALTER FUNCTION dbo.GetWoundLocation(@WoundId uniqueidentifier)
                                    returns nvarchar(255)
                                    as
                                    begin
	                                    declare @woundLocation nvarchar(255) 
	                                    set @woundLocation = null

	                                    declare @anatomyLevel int
	                                    declare @anatomyText nvarchar(255)
	                                    declare @anatomy uniqueidentifier
	
	                                    select @anatomy = anatomyFk from Wound where id = @WoundId
	 
	                                    while @woundLocation is null and not @anatomy = '00000000-0000-0000-0000-000000000000' 
	                                    begin
		                                    select @anatomy = parentId, @anatomyLevel = [level], @anatomyText = [text] from Anatomy where id = @anatomy
			 
		                                    if @anatomyLevel = 1 set @woundLocation = @anatomyText	 
	                                    end

	                                    return @WoundLocation
                                    end");
            }
        }

        /// <summary>
        /// Sets woundFk on every image capture, deleted or not, trying in turn: a non-deleted
        /// SeriesWound of its series; else a wound on the same body part; else, when the capture or
        /// its series, study or patient is deleted, a deleted SeriesWound of the series. A capture
        /// matching none is logged as an error and keeps a NULL woundFk.
        /// </summary>
        private void UpdateImageCaptureData()
        {
            object[][] tmp = ctx.ExecuteQuery("select id, bodyPartFk, seriesFk, isDeleted from ImageCapture");

            foreach (var imageCapture in tmp)
            {
                var imageCaptureId = (Guid)imageCapture[0];
                var bodyPartId = (Guid)imageCapture[1];
                var seriesId = (Guid)imageCapture[2];
                var isDeleted = (bool)imageCapture[3];

                // top(1) has no ORDER BY here, so when a series has several live wounds the
                // database decides which one is returned.
                var seriesMatch = ctx.ExecuteQuery(@"select top(1) woundFk from SeriesWound where seriesFk = @SeriesId and isdeleted = 0", new Dictionary<string, object> { { "@SeriesId", seriesId } })
                    .FirstOrDefault();

                if (seriesMatch != null)
                {
                    var seriesWoundWoundId = (Guid)seriesMatch[0];
                    UpdateImageCaptureWound(imageCaptureId, seriesWoundWoundId);
                }
                else
                {
                    // ORDER BY isdeleted puts non-deleted wounds (0) ahead of deleted ones (1),
                    // and label breaks ties. Example: a deleted wound labelled A and a live one
                    // labelled B give B.
                    var bodyPartWoundMatch = ctx.ExecuteQuery(@"select top(1) w.id, w.isDeleted from wound w where w.bodypartFk = @BodyPartId order by w.isdeleted, w.label", new Dictionary<string, object> { { "@BodyPartID", bodyPartId } })
                        .FirstOrDefault();

                    if (bodyPartWoundMatch != null)
                    {
                        var woundId = (Guid)bodyPartWoundMatch[0];
                        var woundIsDeleted = (bool)bodyPartWoundMatch[1];

                        UpdateImageCaptureWound(imageCaptureId, woundId);

                        // The body-part fallback is warned about only for live captures; deleted
                        // captures are reassigned without a log line.
                        if (!isDeleted)
                        {
                            Log.WarnFormat("Missing SeriesWound record. Updated imagecapture ('{0}') set wound based on bodypart to '{1}'. {2}", imageCaptureId, woundId, woundIsDeleted ? "THIS WOUND IS DELETED." : string.Empty);
                        }
                    }
                    else
                    {
                        var seriesIsDeleted = false;
                        var studyIsDeleted = false;
                        var patientIsDeleted = false;

                        // The hierarchy lookup is skipped for a deleted capture because its own
                        // flag already selects the deleted-series path below.
                        if (!isDeleted)
                        {
                            object[] heirMatch = ctx.ExecuteQuery(@"select s.isdeleted, st.isdeleted, p.isdeleted from series s inner join study st on st.id = s.studyFk inner join patient p on p.id = st.patientFk where s.id = @SeriesId", new Dictionary<string, object> { { "@SeriesId", seriesId } })
                                .FirstOrDefault();

                            if (heirMatch != null)
                            {
                                seriesIsDeleted = (bool)heirMatch[0];
                                studyIsDeleted = (bool)heirMatch[1];
                                patientIsDeleted = (bool)heirMatch[2];
                            }
                        }

                        if (isDeleted || patientIsDeleted || studyIsDeleted || seriesIsDeleted)
                        {
                            seriesMatch = ctx.ExecuteQuery(@"select top(1) woundFk from SeriesWound where seriesFk = @SeriesId and isdeleted = 1", new Dictionary<string, object> { { "@SeriesId", seriesId } })
                                .FirstOrDefault();

                            if (seriesMatch != null)
                            {
                                var seriesWoundWoundId = (Guid)seriesMatch[0];
                                UpdateImageCaptureWound(imageCaptureId, seriesWoundWoundId);
                                Log.InfoFormat("Assigned deleted image capture ('{0}') to deleted series wound (wound: '{1}')", imageCaptureId, seriesWoundWoundId);
                                // continue skips the error log below for a capture matched to a
                                // deleted series wound.
                                continue;
                            }
                        }

                        // Reached when every attempt failed; woundFk stays NULL for this capture.
                        Log.ErrorFormat("Error matching imagecapture to wound. ImageCapture: '{0}' BodyPart: '{1}' Series: '{2}' ImageCaptureDeleted: {3}", imageCaptureId, bodyPartId, seriesId, isDeleted);
                    }
                }
            }
        }

        /// <summary>
        /// On servers, records every audit log entry that has an AuditLogControl row but no
        /// AuditLogProcessed row as processed by the server processor. The LEFT JOIN with alp.id IS
        /// NULL picks only entries lacking a processed row, so entries already processed are left
        /// alone. Each new row's id comes from HelperMethods.GeneratePseudoGuid over the entry's id
        /// text.
        /// </summary>
        private void MarkAuditLogEntriesAsProcessed()
        {
            const string insert = "insert into AuditLogProcessed (id, auditLogFk, processingApplication) values (@id, @auditLogFk, @processingApplication)";

            object[][] auditLog = ctx.ExecuteQuery(
                    @"select al.id from auditlog al
	                                    inner join AuditLogControl alc on al.auditLogControlFK = alc.id
	                                    left outer join AuditLogProcessed alp on alp.auditLogFk = al.id
	                                    where alp.id is null");

            foreach (object[] log in auditLog)
            {
                this.ctx.ExecuteNonQuery(
                    insert,
                    new Dictionary<string, object>
                        {
                            { "@id", HelperMethods.GeneratePseudoGuid(log[0].ToString()) },
                            { "@auditLogFk", (Guid)log[0] },
                            { "@processingApplication", (int)ProcessingApplications.ServerProcessor }
                        });
            }
        }

        /// <summary>
        /// On clients, rewrites oldValue and newValue of audit entries for WoundState creationDate
        /// and healedDate into the DateTime "u" format, yyyy-MM-dd HH:mm:ssZ. DateTime.TryParse
        /// reads the stored text under the current culture, and "u" writes the parsed time with a Z
        /// appended but no conversion to UTC. The two values are handled independently, so one may
        /// be rewritten while the other is logged and left unchanged; empty strings are skipped.
        /// </summary>
        private void ConvertWoundStateAuditLogEntries()
        {
            object[][] auditLog = ctx.ExecuteQuery(
                @"select al.id, al.oldValue, al.newValue from auditlog al 
                                     inner join auditlogcontrol alc on al.auditLogControlFK = alc.id
                                     where alc.objectType = 'WoundState' and 
                                           (alc.objectProperty = 'creationDate' or alc.objectProperty = 'healedDate')"
            );

            foreach (var entry in auditLog)
            {
                var id = (Guid)entry[0];
                var oldValue = (string)entry[1];
                var newValue = (string)entry[2];
                DateTime convertedValue;

                if (!string.IsNullOrEmpty(oldValue))
                {
                    if (DateTime.TryParse(oldValue, out convertedValue))
                    {
                        var update = string.Format("update auditlog set oldValue = @OldValue where id = @Id");
                        ctx.ExecuteNonQuery(update, new Dictionary<string, object> { { "@OldValue", convertedValue.ToString("u") }, { "@Id", id } });
                    }
                    else
                    {
                        Log.Error(string.Format("Failed to convert the oldValue of the auditLog entry '{0}' to the new date format. Value found: '{1}'", id, oldValue));
                    }
                }

                if (!string.IsNullOrEmpty(newValue))
                {
                    if (DateTime.TryParse(newValue, out convertedValue))
                    {
                        var update = string.Format("update auditlog set newValue = @NewValue where id = @Id");
                        ctx.ExecuteNonQuery(update, new Dictionary<string, object> { { "@NewValue", convertedValue.ToString("u") }, { "@Id", id } });
                    }
                    else
                    {
                        Log.Error(string.Format("Failed to convert the newValue of the auditLog entry '{0}' to the new date format. Value found: '{1}'", id, newValue));
                    }
                }
            }
        }

        /// <summary>
        /// Sole writer of ImageCapture.woundFk; every successful match in UpdateImageCaptureData
        /// goes through it.
        /// </summary>
        private void UpdateImageCaptureWound(Guid imageCaptureId, Guid woundId)
        {
            ctx.ExecuteNonQuery("update imagecapture set woundFk = @WoundId where id = @ImageCaptureId", new Dictionary<string, object> { { "@WoundId", woundId }, { "@ImageCaptureId", imageCaptureId } });
        }

        /// <summary>
        /// Copies each wound's body part anatomyFk and text into the wound's new anatomyFk and
        /// auxText columns. Body parts are loaded into a dictionary first, so wounds are resolved
        /// without a query per wound. A wound whose bodyPartFk has no BodyPart row throws
        /// ApplicationException, which propagates out of Run.
        /// </summary>
        private void UpdateWoundData()
        {
            var anatomyItems = new Dictionary<Guid, AnatomyDetails>();
            var bodyPartData = ctx.ExecuteQuery("select id, anatomyFk, [text] from BodyPart");

            foreach (var bodyPart in bodyPartData)
            {
                // Indexer assignment, so a repeated body part id would overwrite the earlier entry
                // rather than throw.
                anatomyItems[(Guid)bodyPart[0]] = new AnatomyDetails { Id = (Guid)bodyPart[1], Text = (string)bodyPart[2] };
            }

            var woundData = ctx.ExecuteQuery("select id, bodyPartFk from Wound");

            foreach (var wound in woundData)
            {
                var woundId = (Guid)wound[0];
                var bodyPartId = (Guid)wound[1];

                AnatomyDetails anatomyDetails;

                if (anatomyItems.TryGetValue(bodyPartId, out anatomyDetails))
                {
                    ctx.ExecuteNonQuery(
                        "update wound set anatomyFk = @AnatomyId, auxText = @AuxText where id = @WoundId",
                        new Dictionary<string, object> { { "@WoundId", woundId }, { "@AnatomyId", anatomyDetails.Id }, { "@AuxText", anatomyDetails.Text } });
                }
                else
                {
                    throw new ApplicationException(string.Format("Unable to find the bodypart ({0}) for wound ({1})", bodyPartId, woundId));
                }
            }
        }
    }
}
