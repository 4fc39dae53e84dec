using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade
{
    /// <summary>
    /// Upgrades a database from schema 169 to 170. Each step runs once, in the order Run sets,
    /// against the database that ctx holds.
    /// </summary>
    internal class V169_V170_Upgrades
    {
        /// <summary>
        /// Every statement in this class goes through this context. It also says whether the target
        /// is a server and whether the database is being newly created.
        /// </summary>
        private readonly DatabaseUpgradeItem ctx;
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(V169_V170_Upgrades));

        public V169_V170_Upgrades(DatabaseUpgradeItem ctx)
        {
            this.ctx = ctx;
        }

        /// <summary>
        /// The order matters. UpdateImageCaptureTable drops and adds ImageCapture columns before
        /// anything else reads that table. AddDefaultImageCaptureAttributeType runs last, so it
        /// links images only after their dates and capturing staff user are set.
        /// </summary>
        public void Run()
        {
            CreateRawImageTable();
            UpdateImageCaptureTable();
            ConvertImageCaptureDatesToUtc();
            SetAnatomyLocations();
            AddDefaultImageCaptureAttributeType();
        }

        /// <summary>
        /// Creates the "Images" attribute set and attribute type. Then, for each non-deleted series
        /// wound, it records in one WoundAttribute row the images of its series that no existing
        /// attribute value of that wound mentions.
        /// </summary>
        private void AddDefaultImageCaptureAttributeType()
        {
            // This session setting is only issued when ctx.IsServer is true. On other targets the
            // statements run with whatever settings are already in place.
            if (ctx.IsServer)
            {
                ctx.ExecuteNonQuery("SET ANSI_NULLS, QUOTED_IDENTIFIER ON;");
            }
            // Create the default attribute set and attribute type.
            ctx.ExecuteNonQuery("INSERT INTO AttributeSet (id, name, orderIndex, objectTypeFk) VALUES ('0a60a192-ff74-34b2-44d8-5ec9b9bd93e1', 'Images', -1, '2e4cd93c-7c7a-db11-a4d5-0017a4363ee8')");
            // The attribute type points at the attribute set through attributeSetFk, so the set
            // has to be inserted first. The set's orderIndex of -1 places it before sets that use
            // zero or positive indexes.
            ctx.ExecuteNonQuery("INSERT INTO AttributeType (id, name, dataType, attributeSetFk, isRequired, isReadOnly, isVisible, orderIndex, variableName) VALUES ('dc17d4dd-7ca6-129c-4905-266670e9d176', 'Images', 1004, '0a60a192-ff74-34b2-44d8-5ec9b9bd93e1', 0, 0, 1, 0, 'images_images')");

            // Get all the existing series wounds in the database.
            var wounds = ctx.ExecuteQuery("SELECT id, seriesFk FROM SeriesWound WHERE isDeleted = 0;");

            // Each wound is handled on its own. Two wounds in the same series each get their own
            // list, built against their own attributes.
            foreach (var wound in wounds)
            {
                // A fresh builder per wound keeps one wound's image ids out of another wound's
                // row.
                var stringBuilder = new StringBuilder();

                // Column 0 must come back as a uniqueidentifier, or the cast throws and the
                // upgrade stops at this wound.
                var woundId = (Guid)wound[0];

                // Get all the image captures for the given wound.
                var imageCaptures = ctx.ExecuteQuery("SELECT id FROM ImageCapture WHERE isDeleted = 0 and SeriesFk = '" + wound[1] + "';");

                // Check if any of the images are not assigned to any attributes of the wound.
                foreach (var imageCapture in imageCaptures)
                {
                    // An image counts as already assigned when its id appears anywhere inside the
                    // value of any attribute of this wound. A value that holds several ids
                    // separated by commas still matches. Deleted attribute rows are not filtered
                    // out here.
                    if (ctx.ExecuteScalar<int>("select count(id) from woundattribute where SeriesWoundFk = '" + woundId + "' AND value like '%" + imageCapture[0] + "%';") == 0)
                    {
                        // Ids are collected with a trailing comma and trimmed afterwards. For
                        // example, images a, b and c give "a,b,c," and then "a,b,c".
                        stringBuilder.Append(imageCapture[0] + ",");
                    }
                }

                // Get all the image ids as comma seperated values.
                var imageIds = stringBuilder.ToString().TrimEnd(',');

                // If any images are found, insert them with the new attribute type id.
                if (!string.IsNullOrWhiteSpace(imageIds))
                {
                    // The wound id is used twice: as the new row's own id and as its
                    // seriesWoundFk. Each wound therefore gets at most one default images row, and
                    // its key equals the wound's id.
                    var parameters = new Dictionary<string, object>
                                {
                                    { "@seriesWoundId", woundId },
                                    { "@value", imageIds }
                                };

                    // The row uses the new attribute type. Its value is the comma-separated list
                    // of unassigned image ids, for example "a,b,c". Wounds with no unassigned
                    // images get no row at all.
                    ctx.ExecuteNonQuery("INSERT INTO WoundAttribute (id, seriesWoundFk, attributeTypeFk, value) VALUES (@seriesWoundId, @seriesWoundId, 'dc17d4dd-7ca6-129c-4905-266670e9d176', @value)", parameters);
                }
            }

            if (ctx.IsServer)
            {
                ctx.ExecuteNonQuery("SET ANSI_NULLS, QUOTED_IDENTIFIER ON;");
            }
        }

        /// <summary>
        /// Drops the filename column, adds sdrId seeded from each row's own id, and adds
        /// capturedByStaffUserFk. That column is filled from the audit log, falls back to a default
        /// user, and finally becomes a required foreign key.
        /// </summary>
        private void UpdateImageCaptureTable()
        {
            ctx.ExecuteNonQuery("ALTER TABLE ImageCapture DROP COLUMN filename");
            // The column is added as nullable first. Adding a NOT NULL column with no default
            // would fail on a table that already has rows.
            ctx.ExecuteNonQuery("ALTER TABLE ImageCapture ADD sdrId UNIQUEIDENTIFIER NULL");
            // Existing rows start with sdrId equal to their id. New rows must supply it once the
            // column becomes NOT NULL.
            ctx.ExecuteNonQuery("UPDATE ImageCapture SET sdrId = id");
            // This only succeeds because the update above left no nulls in the column.
            ctx.ExecuteNonQuery("ALTER TABLE ImageCapture ALTER COLUMN sdrId UNIQUEIDENTIFIER NOT NULL");
            // The index is built after the column is filled and made NOT NULL, so it is created
            // once over the final values.
            ctx.ExecuteNonQuery("CREATE NONCLUSTERED INDEX [IX_ImageCapture_SdrId] ON [dbo].[ImageCapture]([sdrId] ASC)");

            // Nullable for now. The batched backfill and the default-user update must run before
            // the NOT NULL change and the foreign key further down.
            ctx.ExecuteNonQuery("ALTER TABLE ImageCapture ADD capturedByStaffUserFk UNIQUEIDENTIFIER NULL");

            // rowsUpdated is the row count of the latest batch. updateAttempts is the running
            // total across all batches.
            var rowsUpdated = 0;
            var updateAttempts = 0;

            // The update runs in batches of up to 1000 rows. Each batch only picks rows that are
            // still null and have at least one audit entry of the given control, so later batches
            // never pick a row that is already filled. For example, 2500 matching rows give
            // batches of 1000, 1000 and 500, and the loop ends after the third.
            do
            {
                // Each row takes the staff user from its earliest audit entry, ordered by
                // changedDate. If the batch size here changes, the loop condition below must
                // change with it.
                rowsUpdated = ctx.ExecuteNonQuery(string.Format(@"UPDATE  ic
            SET     capturedByStaffUserFk = (SELECT TOP 1 staffUserFk FROM auditlog WHERE auditlogcontrolfk = '4B9993B3-2C6F-55B7-97F7-09A998B52BA2' AND objectid = ic.id ORDER BY changedDate)
            FROM    ImageCapture ic
                    INNER JOIN (
                      SELECT  DISTINCT TOP {0} i.id
                      FROM    ImageCapture i
                              INNER JOIN AuditLog a ON i.id = a.objectid AND a.auditlogcontrolfk = '4B9993B3-2C6F-55B7-97F7-09A998B52BA2'
                      WHERE   i.capturedByStaffUserFk IS NULL
                    ) ids ON ic.id = ids.id", 1000));

                updateAttempts += rowsUpdated;

                // Progress is logged only when the running total lands on a multiple of 10000,
                // such as 10000 or 20000. A total of 15000 is only reported by the final log line.
                if (updateAttempts % 10000 == 0)
                {
                    Log.Info($"Successfully updated {updateAttempts} ImageCapture records.");
                }
            }
            while (rowsUpdated == 1000);

            Log.Info($"Successfully updated {updateAttempts} ImageCapture records.");

            // Every row the audit log could not fill gets this fixed staff user. That user must
            // exist in StaffUser, or the foreign key added below cannot be created.
            ctx.ExecuteQuery("update ImageCapture set capturedByStaffUserFk = '43cea529-3a6b-45d6-9e89-b2f52b69709b' where capturedByStaffUserFk is null"); // Default staff user, needed as no audit-log entries were created for earlier series.

            // This only succeeds once no null is left in the column, which the update above
            // ensures.
            ctx.ExecuteNonQuery("ALTER TABLE ImageCapture ALTER COLUMN capturedByStaffUserFk UNIQUEIDENTIFIER NOT NULL");
            // The key is added after the backfill, so every stored value, including the default
            // user, is checked against StaffUser when the constraint is created.
            ctx.ExecuteNonQuery("ALTER TABLE ImageCapture ADD CONSTRAINT [FK_ImageCapture_StaffUser] FOREIGN KEY ([capturedByStaffUserFk]) REFERENCES [StaffUser] ([id]) ON DELETE NO ACTION ON UPDATE NO ACTION");
        }

        /// <summary>
        /// Rewrites every ImageCapture date as UTC, using the time zone in the organisation
        /// settings. Each row is converted once. Running the conversion again would shift the dates
        /// a second time.
        /// </summary>
        private void ConvertImageCaptureDatesToUtc()
        {
            // If we are creating a new database then we do not need to convert the dates.
            if (ctx.IsCreatingNewDatabase)
            {
                return;
            }

            var timeZoneInfo = HelperMethods.GetTimeZoneInfoFromOrgSettingsXml(ctx.GetOrganisationSettingsXmlFile());
            // When no time zone can be read from the settings, all dates are left exactly as they
            // are and the method returns without error.
            if (timeZoneInfo != null)
            {
                // All rows are read, deleted ones included, so every stored date ends up in the
                // same time base.
                var imageCaptures = ctx.ExecuteQuery("select id, date from imagecapture");
                foreach (var imageCapture in imageCaptures)
                {
                    var id = (Guid)imageCapture[0];
                    // The date column must come back as a non-null DateTime. A null would fail
                    // this cast and stop the upgrade.
                    var date = (DateTime)imageCapture[1];
                    var utc = HelperMethods.ConvertDateToUtc(date, timeZoneInfo);
                    var parameters = new Dictionary<string, object>
                                {
                                    { "@id", id },
                                    { "@date", utc }
                                };

                    // Rows are updated one at a time by id, with the converted value passed as a
                    // parameter.
                    ctx.ExecuteNonQuery("update [imagecapture] set [date] = @date where [id] = @id", parameters);
                }
            }
        }

        /// <summary>
        /// Creates the RawImage table and its keys, defaults and patient index. This only happens
        /// when ctx.IsServer is true; on other targets the table is not created here.
        /// </summary>
        private void CreateRawImageTable()
        {
            if (ctx.IsServer)
            {
                // The columns are created without constraints. The primary key, the foreign keys
                // and the defaults are added one by one in the statements that follow.
                ctx.ExecuteNonQuery(@"CREATE TABLE RawImage (
        id uniqueidentifier NOT NULL,
        cameraFk uniqueidentifier NOT NULL,
        patientFk uniqueidentifier NOT NULL,
        staffUserFk uniqueidentifier NOT NULL,
        dateCaptured datetime NOT NULL,
	      modSyncState int NOT NULL,
	      serverChangeDate datetime NOT NULL)");

                ctx.ExecuteNonQuery("ALTER TABLE RawImage ADD CONSTRAINT PK_RawImage PRIMARY KEY (id)");
                // Each foreign key requires the referenced Camera, Patient and StaffUser tables to
                // exist already in the target database.
                ctx.ExecuteNonQuery("ALTER TABLE RawImage ADD CONSTRAINT FK_RawImage_Camera FOREIGN KEY(cameraFk) REFERENCES Camera(id)");
                ctx.ExecuteNonQuery("ALTER TABLE RawImage ADD CONSTRAINT FK_RawImage_Patient FOREIGN KEY(patientFk) REFERENCES Patient(id)");
                ctx.ExecuteNonQuery("ALTER TABLE RawImage ADD CONSTRAINT FK_RawImage_StaffUser FOREIGN KEY(staffUserFk) REFERENCES StaffUser(id)");
                // Inserts that leave out modSyncState get the value 2, and inserts that leave out
                // serverChangeDate get the server's current time. Both columns stay NOT NULL.
                ctx.ExecuteNonQuery("ALTER TABLE RawImage ADD CONSTRAINT DF_RawImage_modSyncState DEFAULT (2) FOR modSyncState");
                ctx.ExecuteNonQuery("ALTER TABLE RawImage ADD CONSTRAINT DF_RawImage_serverChangeDate DEFAULT getdate() FOR serverChangeDate");
                // The index on patientFk supports looking up raw images by patient.
                ctx.ExecuteNonQuery("CREATE NONCLUSTERED INDEX [IX_RawImage_PatientFk] ON [dbo].[RawImage]([patientFk] ASC)");
            }
        }

        /// <summary>
        /// Adds screen coordinates to the Anatomy table and sets them for each listed anatomy id.
        /// Rows that are not listed keep null in both columns.
        /// </summary>
        private void SetAnatomyLocations()
        {
            // Both columns are nullable ints, so existing rows need no value at the time the
            // columns are added.
            ctx.ExecuteNonQuery("ALTER TABLE Anatomy ADD xCoordinate int");
            ctx.ExecuteNonQuery("ALTER TABLE Anatomy ADD yCoordinate int");

            // Each update matches a single id. An id missing from the table updates zero rows and
            // raises no error.
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 225, yCoordinate = 33 WHERE Id = '6c6882c3-0e3a-4ca1-ab94-4cdac2bba5d9';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 225, yCoordinate = 36 WHERE Id = '80c336a1-0013-44d9-93d1-f29204eb3eb4';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 235, yCoordinate = 36 WHERE Id = 'a57ef585-32c7-4c9c-8a4f-67a152b813a8';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 210, yCoordinate = 36 WHERE Id = '2c88cdfd-d661-484a-9493-768b5a25ce04';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 225, yCoordinate = 46 WHERE Id = '9b85c2d6-528c-4ebe-b182-3d45f0219975';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 229, yCoordinate = 46 WHERE Id = '2f9ec89c-11ca-4a33-abae-1f163fe3fae8';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 216, yCoordinate = 46 WHERE Id = '77cb0027-e3ec-40a7-907b-144a34677c9a';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 238, yCoordinate = 46 WHERE Id = '81cd3d0e-c511-4ecf-bcb3-e048ba6460e0';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 208, yCoordinate = 46 WHERE Id = '024bf9a6-dcc7-44f9-9f24-43bbf49c0565';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 230, yCoordinate = 52 WHERE Id = '275ba796-5400-4b08-999a-3ea917daa25f';");
            // Several ids deliberately share the same coordinates. Only the id decides which row
            // gets a value, so two ids with one position is allowed.
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 230, yCoordinate = 52 WHERE Id = '55b73345-a44f-4107-8aff-c3576616d21b';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 230, yCoordinate = 52 WHERE Id = 'd58c3814-4f00-4111-8010-0cf79be3695d';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 230, yCoordinate = 52 WHERE Id = '8914157e-ece0-4855-bb28-d468771e8f5e';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 230, yCoordinate = 52 WHERE Id = '65c1bc2a-13b5-4246-b4fc-1c3be5d1ce9e';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 220, yCoordinate = 52 WHERE Id = 'f27c1588-3864-4442-9bab-a827e6403006';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 220, yCoordinate = 52 WHERE Id = '7e7584ba-c97a-4245-b4ce-55470fa6c8a4';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 220, yCoordinate = 52 WHERE Id = '7095371b-d243-4b45-afaf-58a66d5e8ef9';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 220, yCoordinate = 52 WHERE Id = 'fa6108ed-b88e-4b72-ad1b-e84d4ca538ad';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 220, yCoordinate = 52 WHERE Id = '7a465298-eb75-4325-8531-4666dde51d00';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 230, yCoordinate = 62 WHERE Id = '198e21ec-8a48-4eeb-a2ac-f651bbd5ce2a';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 230, yCoordinate = 62 WHERE Id = 'fb04ab5f-0298-4b13-a812-3d69e901646b';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 230, yCoordinate = 62 WHERE Id = 'e83788e1-5e11-4123-b096-a8bd9c35a341';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 230, yCoordinate = 62 WHERE Id = 'e67ac561-9dc9-4316-9fce-4645f5c38b0e';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 230, yCoordinate = 62 WHERE Id = 'ee68f95c-7b1b-42fc-9acd-2ef18058fc5e';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 214, yCoordinate = 62 WHERE Id = 'b8371c58-da6d-4376-8107-6ca66c6279c6';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 214, yCoordinate = 62 WHERE Id = '1c757598-06df-4305-b345-79dc768abd96';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 214, yCoordinate = 62 WHERE Id = '3a07e47b-c31c-443f-87ef-01a67f5cc7ed';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 214, yCoordinate = 62 WHERE Id = '8c74401d-d28e-4a00-9b79-4ef58d8b8173';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 214, yCoordinate = 62 WHERE Id = '69585bb6-c010-4f06-95bf-90c0fd685fb3';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 240, yCoordinate = 56 WHERE Id = '9357186e-51d9-4202-9677-84233b2ec3e3';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 240, yCoordinate = 56 WHERE Id = '06b91dd0-142b-4c50-a549-71324027eb2b';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 240, yCoordinate = 56 WHERE Id = 'b1a0eb69-cb03-4058-9089-7c7cc19eb816';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 240, yCoordinate = 56 WHERE Id = '4cec7ce5-a37d-4082-acae-79102068d979';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 206, yCoordinate = 56 WHERE Id = '0b60568c-ebe7-4f37-8902-f759e51e06ab';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 206, yCoordinate = 56 WHERE Id = 'c6c88609-573b-43f0-9da6-1e8f726a448a';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 206, yCoordinate = 56 WHERE Id = '80795de9-8ee4-4056-aaab-ed088075f5e3';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 206, yCoordinate = 56 WHERE Id = 'b88a8c79-73b3-4090-be0e-6f31feeb2274';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 225, yCoordinate = 60 WHERE Id = '808dbedf-cce8-4dd8-972c-d69273909eb0';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 225, yCoordinate = 60 WHERE Id = '6913fff7-7e70-4e9d-ae21-3c344c3631d6';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 225, yCoordinate = 60 WHERE Id = 'aa940e54-64ca-4385-a739-6513ffb5e12a';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 226, yCoordinate = 60 WHERE Id = 'a309d06c-9950-4fb2-af41-e5deb9d95280';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 224, yCoordinate = 60 WHERE Id = '990208e4-1b04-4150-88bc-dd89e9932213';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 225, yCoordinate = 67 WHERE Id = '62a41cba-0bed-412b-af58-46a4589e61bc';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 225, yCoordinate = 67 WHERE Id = 'e8d7f581-e163-4325-83d4-d9aa21f22488';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 226, yCoordinate = 67 WHERE Id = '3a6ab944-11d8-4b76-b0c9-e6be1cc94de5';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 224, yCoordinate = 67 WHERE Id = 'c1781a80-85c7-48ea-9dd0-e361e343127d';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 225, yCoordinate = 73 WHERE Id = '03dcce34-b550-47fb-bbbf-3748956725b0';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 225, yCoordinate = 73 WHERE Id = 'f262c05b-be30-4b5d-8553-4ff125041684';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 226, yCoordinate = 73 WHERE Id = 'f47ec285-5df5-4e68-b30e-0d8410aaafe7';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 224, yCoordinate = 73 WHERE Id = '1e88063d-3540-4faf-b56a-a72786921d06';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 225, yCoordinate = 78 WHERE Id = '9bbb32a2-94d4-41d4-8f1e-76e89ec4821a';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 230, yCoordinate = 78 WHERE Id = 'bbfa0fc9-efc5-49c7-ab25-87601c395466';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 215, yCoordinate = 78 WHERE Id = 'bc058c85-9975-406f-8404-88ab32cf1525';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 225, yCoordinate = 78 WHERE Id = 'c753b5d8-9810-4712-b98b-5eb7403a7dd9';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 244, yCoordinate = 94 WHERE Id = '05000617-c2a7-49ba-8659-d192356698fb';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 255, yCoordinate = 121 WHERE Id = 'e7bf9b07-bc33-46c9-9fe8-be2c20662249';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 244, yCoordinate = 110 WHERE Id = '520d0167-f0c7-46ad-a0ff-995fee355ecf';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 204, yCoordinate = 94 WHERE Id = 'dae644b3-b9c9-4e5a-a170-747b903e941e';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 190, yCoordinate = 121 WHERE Id = '7cf0f99e-1c27-4e56-a10c-6703dd35870f';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 204, yCoordinate = 110 WHERE Id = 'b10052b2-24e5-4dad-8da1-e9ea66105ae7';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 225, yCoordinate = 94 WHERE Id = 'ddd09271-04f7-4582-b5ca-5322fe04509d';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 225, yCoordinate = 121 WHERE Id = '733f73f6-52c2-4c0e-a7f2-fd0ab3e916e7';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 244, yCoordinate = 125 WHERE Id = '97d2b33d-5e37-4cfe-ba2a-034330656644';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 244, yCoordinate = 137 WHERE Id = 'a49fa7b4-3770-4e7a-887d-f4d711c4bb09';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 244, yCoordinate = 134 WHERE Id = 'fd89470e-ffb3-4d54-931d-4bed967884b2';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 233, yCoordinate = 134 WHERE Id = '32b31b87-ea90-4c40-b083-220dea05fdf5';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 249, yCoordinate = 134 WHERE Id = 'eb1a640c-4b6c-433c-b9c8-90762b6c091a';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 244, yCoordinate = 134 WHERE Id = '6e0a4686-6c7e-42e3-bd20-f290c5a48ff3';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 204, yCoordinate = 125 WHERE Id = 'b291477e-aaf9-4929-a88e-53775be3720b';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 204, yCoordinate = 137 WHERE Id = 'd92159c3-84a1-44fd-9a70-3d61bb62559b';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 204, yCoordinate = 134 WHERE Id = 'b02ed66c-0aa6-4d11-83c5-d21723218ac9';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 217, yCoordinate = 134 WHERE Id = '645a6139-63b4-411b-884d-1db8cf03a6d3';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 195, yCoordinate = 134 WHERE Id = '686acd1d-0aaa-4817-aaff-5b03cce45eab';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 204, yCoordinate = 134 WHERE Id = 'a6c0e81d-fd85-403a-92d4-af5a246aaca8';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 208, yCoordinate = 166 WHERE Id = '8c640a0c-a931-4c8c-beac-9ee2129c894d';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 208, yCoordinate = 205 WHERE Id = '52ebb637-ddfc-434e-a3fc-08479ce8d2dc';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 242, yCoordinate = 166 WHERE Id = 'a9d76160-f501-4c8d-90cf-4e8f0dd97839';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 242, yCoordinate = 205 WHERE Id = '7845b951-a914-46b3-86da-a0a2bc68b0f2';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 225, yCoordinate = 160 WHERE Id = '68f98519-ddc4-4899-bfc1-7ad8e7031712';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 225, yCoordinate = 206 WHERE Id = '8211f78d-c9f4-4ee3-9f06-52dcc8ff7d64';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 225, yCoordinate = 215 WHERE Id = '40ac95a0-de2a-43b9-8d7c-4b031305514b';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 252, yCoordinate = 196 WHERE Id = '1c85f0c4-5483-4aef-b581-f3b7d3f817e9';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 191, yCoordinate = 196 WHERE Id = '94961f2f-7cf8-426a-ae9a-3f039ea6bc33';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 244, yCoordinate = 102 WHERE Id = '98fd0a70-3d31-41c0-89e7-ac689a81b62c';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 244, yCoordinate = 94 WHERE Id = '14819686-1117-42dc-a01e-e933fb3db535';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 237, yCoordinate = 185 WHERE Id = '91b5cc78-dba2-42d6-b8d5-f1a79d868b6b';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 204, yCoordinate = 102 WHERE Id = '42f5844e-f9f0-4522-9384-1c722376249b';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 204, yCoordinate = 94 WHERE Id = '62fcb7dd-05b9-4382-8498-6923e41b0294';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 208, yCoordinate = 185 WHERE Id = 'a83fbd5c-21e5-4b35-bed7-a22ec64c2ce0';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 225, yCoordinate = 121 WHERE Id = 'b6570bad-8b40-4312-a31b-93817a143cf7';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 225, yCoordinate = 185 WHERE Id = '2971f99c-ad33-4ce3-805e-726656a369c9';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 225, yCoordinate = 225 WHERE Id = 'b4154176-69f0-4a0e-ae93-e790f82ae7a1';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 225, yCoordinate = 228 WHERE Id = 'bf917139-8850-49ab-ac18-d1c6d1709868';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 225, yCoordinate = 231 WHERE Id = 'b819ef90-8d67-4183-a12e-ebd9fed25d95';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 242, yCoordinate = 225 WHERE Id = '175a1052-e992-42bc-a1c3-a25fd72775d1';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 242, yCoordinate = 236 WHERE Id = 'f2646383-0037-499b-bcd4-497c169294c4';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 242, yCoordinate = 228 WHERE Id = '4dd664cc-f35f-4a25-b683-4ef8be35663b';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 233, yCoordinate = 228 WHERE Id = '7cc356fc-59d5-46d1-a722-bb261bf69df8';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 250, yCoordinate = 228 WHERE Id = 'eaa61c11-158f-40ba-9ffe-9de0719e0af0';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 205, yCoordinate = 225 WHERE Id = '2682b757-1242-49b2-8da9-e322c6d3b762';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 205, yCoordinate = 236 WHERE Id = '0c3eb05f-4c8d-456e-ac14-63ba5c40efc8';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 205, yCoordinate = 228 WHERE Id = 'ad72b357-392e-4e24-b782-6637596475c6';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 217, yCoordinate = 228 WHERE Id = '21f890c4-a57d-423d-9190-4302f4d78bfd';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 193, yCoordinate = 228 WHERE Id = 'a2e64bc3-3fd8-42b9-95d8-af2b1371c76d';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 242, yCoordinate = 218 WHERE Id = 'b35e1e10-27b9-40f1-910a-b96a4bf2182e';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 254, yCoordinate = 236 WHERE Id = '592b776d-f592-43d4-8cf2-ba789350f9bb';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 230, yCoordinate = 236 WHERE Id = 'd024c281-f7f8-471f-9613-7a73b9e34a99';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 205, yCoordinate = 218 WHERE Id = '9ba70f03-39a4-4465-9895-e3a213fc10c5';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 191, yCoordinate = 236 WHERE Id = '71347a2d-ac2a-4009-a640-7e9e59413829';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 220, yCoordinate = 236 WHERE Id = '024de767-14be-45f6-a46c-beb6d33a8466';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 226, yCoordinate = 236 WHERE Id = '67d3da32-a3dd-4460-bc3e-1085ad92b1b0';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 224, yCoordinate = 236 WHERE Id = 'e403c21e-3aab-4c0b-b2f0-66e7a781c838';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 225, yCoordinate = 236 WHERE Id = 'b2448460-5b3d-4f07-ba13-aa7ac67fc4bd';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 225, yCoordinate = 236 WHERE Id = '426bfddd-215f-4a72-a95e-efa49da08cc7';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 225, yCoordinate = 236 WHERE Id = 'd757e8aa-7b36-4136-9de6-ac7e32f79642';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 225, yCoordinate = 236 WHERE Id = '0b437af5-d9eb-44e4-b907-6f5649914854';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 225, yCoordinate = 236 WHERE Id = 'e3162d22-bc2c-4cba-9ce4-b164c480d900';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 225, yCoordinate = 236 WHERE Id = '03a7b41b-5ea1-4ee3-af73-7de20f43b81a';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 256, yCoordinate = 95 WHERE Id = '5f2198b8-1a09-40e4-b259-6a51b136b821';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 256, yCoordinate = 103 WHERE Id = '4c54df33-d7c3-468b-b5f9-c3b366ac3ccf';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 256, yCoordinate = 103 WHERE Id = '1f8d6dd3-434d-4393-a93d-698ae05ed1c1';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 268, yCoordinate = 110 WHERE Id = '5f08c06d-fb09-4e8a-b224-8bf20fd8540c';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 188, yCoordinate = 95 WHERE Id = 'd61d299b-2b7c-4a1a-8560-a07a7f2221b3';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 188, yCoordinate = 100 WHERE Id = 'a74a1452-a20c-454f-822d-f74323b41324';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 188, yCoordinate = 100 WHERE Id = 'faea9263-598f-4719-a319-28076d71b776';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 178, yCoordinate = 110 WHERE Id = '8b46c1f7-780a-450b-93cf-791acf319a74';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 262, yCoordinate = 136 WHERE Id = '7f582f5e-de86-4fcd-ae00-f1ed3d7fb730';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 262, yCoordinate = 136 WHERE Id = '17719aa7-5718-4570-a3a4-178d6821953e';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 257, yCoordinate = 136 WHERE Id = 'e9820455-0e62-488e-b9e0-aed379d22d47';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 270, yCoordinate = 136 WHERE Id = '70817d48-7e61-4f6f-9bf6-5a3f47b03ef0';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 262, yCoordinate = 136 WHERE Id = 'ed1ae102-bca8-4ec5-a467-e77aef8103c1';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 184, yCoordinate = 136 WHERE Id = 'e48c2fb4-0a45-4b65-9b6f-5555a5265948';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 184, yCoordinate = 136 WHERE Id = '55130fab-7f2a-4bb6-99a8-4e02256dca03';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 188, yCoordinate = 136 WHERE Id = '66ac4a4c-c256-433e-93c6-7e7b0d71de60';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 176, yCoordinate = 136 WHERE Id = '308c9a75-48c5-47cf-8085-bccef6fd4155';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 184, yCoordinate = 136 WHERE Id = '6e168639-5135-43da-99a6-37e012edba48';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 265, yCoordinate = 160 WHERE Id = 'fad2993f-74ea-4156-8d0f-fecfe5f05242';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 265, yCoordinate = 160 WHERE Id = '673f9f96-13e7-4604-a8b4-abdb60636106';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 258, yCoordinate = 160 WHERE Id = '9fa84a6e-dcbd-4553-965f-f638fb3a19b6';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 270, yCoordinate = 160 WHERE Id = '6fcce334-d57d-49db-95b1-dda4a36c29cb';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 265, yCoordinate = 160 WHERE Id = '3422f539-9f51-4aa8-b8f9-180b4008b3ef';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 181, yCoordinate = 160 WHERE Id = '017e8a3b-ab4b-4008-8636-14e28011b1ba';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 181, yCoordinate = 160 WHERE Id = '39a32303-878b-4e8c-b90b-9064c02dc1c6';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 187, yCoordinate = 160 WHERE Id = '766b86e5-9a1e-4c46-8069-6aea15f67101';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 176, yCoordinate = 160 WHERE Id = 'd7f5534f-d894-4f2b-84de-74957490c871';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 181, yCoordinate = 160 WHERE Id = '7087f4a8-7f77-4f0d-9185-f574a129749f';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 270, yCoordinate = 186 WHERE Id = 'edaf6331-45f4-453a-b07f-67af51e66e95';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 270, yCoordinate = 186 WHERE Id = 'e9124e76-9202-4eb7-90ab-01c92f1713cd';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 261, yCoordinate = 186 WHERE Id = 'd5b501a9-fd1a-4c9a-bc10-18fe5636e9d4';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 275, yCoordinate = 186 WHERE Id = 'd7cd3d3c-d505-4970-b533-315b9c84bca8';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 270, yCoordinate = 186 WHERE Id = 'd08e3d0b-3f89-416a-a1d4-f24858ee632d';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 177, yCoordinate = 186 WHERE Id = '1e8704c6-d229-4af7-ad57-aac47f54852d';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 177, yCoordinate = 186 WHERE Id = '1b706950-e693-4fa4-93d5-d1a4425ad939';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 184, yCoordinate = 186 WHERE Id = '393d8c8d-9de7-489c-ad57-acfe078cbe62';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 170, yCoordinate = 186 WHERE Id = '8ba5eb70-d495-4b9a-abe0-cbf086ee6cdb';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 177, yCoordinate = 186 WHERE Id = '0c818d5b-8866-4f5c-a96a-0e8d9ac62c78';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 273, yCoordinate = 206 WHERE Id = 'd16e46b2-b560-4351-949e-1a51a889e0f8';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 273, yCoordinate = 206 WHERE Id = '46033c97-2d23-4f8e-8a4d-fe8c6aff6f71';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 270, yCoordinate = 206 WHERE Id = 'c4e304ca-4074-46ed-b0ab-3f0f47b44096';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 277, yCoordinate = 206 WHERE Id = '85982f61-5d46-483b-b263-eed47ed71b3c';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 273, yCoordinate = 206 WHERE Id = '7a905399-98d6-43c5-b67e-b26a5b407adf';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 173, yCoordinate = 206 WHERE Id = 'e464622d-e9fc-48a7-83b8-fb77dea7c0fe';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 173, yCoordinate = 206 WHERE Id = '30ae245c-77fe-4465-9153-03b61d755a18';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 180, yCoordinate = 206 WHERE Id = '3e922dda-c68c-44e7-9a5a-d38230f20b67';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 166, yCoordinate = 206 WHERE Id = '335b6716-e44d-479e-b0ef-01bdd1c2652b';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 173, yCoordinate = 206 WHERE Id = 'ad47f7ff-da3b-4974-b4a7-597adff148db';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 279, yCoordinate = 229 WHERE Id = '8820ae57-fdc0-4b66-b3c0-e30aef9bb9bd';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 279, yCoordinate = 229 WHERE Id = '15a69e94-d23a-47d4-8246-9774fd354d6e';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 272, yCoordinate = 229 WHERE Id = '256b47dd-45af-4581-b8cb-a8153458400a';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 284, yCoordinate = 229 WHERE Id = '2d935d3c-31fc-42b0-937a-e7b9e301fb10';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 279, yCoordinate = 229 WHERE Id = '9df3c8a8-1263-474f-99a6-344ae6cbe777';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 167, yCoordinate = 229 WHERE Id = 'eb815ad4-d2a8-49cf-9a1b-00d8c24d1376';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 167, yCoordinate = 229 WHERE Id = '243cf631-b6a1-4b62-a576-26e7e5dc7a7c';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 174, yCoordinate = 229 WHERE Id = '9d3b6387-270c-4951-a162-e088975f7a37';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 162, yCoordinate = 229 WHERE Id = '93eda120-9178-4b67-9073-2ce22a9ec6a4';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 167, yCoordinate = 229 WHERE Id = 'ceb332bd-afb3-410c-8781-a0ddc26cd379';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 290, yCoordinate = 229 WHERE Id = '185276da-81f7-4c16-ad00-3e847d4a76fd';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 287, yCoordinate = 241 WHERE Id = '1436de98-d1b3-4868-9431-aee7baa63635';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 283, yCoordinate = 247 WHERE Id = 'e46c6800-de56-4a48-80b4-4b480a276054';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 279, yCoordinate = 245 WHERE Id = 'beababde-f7b9-4f37-a3c2-6f2f7f4a8de8';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 275, yCoordinate = 241 WHERE Id = '8452adb7-07a6-467c-83d4-c234bb09a16e';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 155, yCoordinate = 229 WHERE Id = '9f65ea19-c096-4754-8561-06fb02c0d09e';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 159, yCoordinate = 241 WHERE Id = 'b90dfa1d-14a8-4ea7-948a-308f74172095';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 161, yCoordinate = 247 WHERE Id = '795fe9ad-aeda-4a7d-ac32-a87576f5435e';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 165, yCoordinate = 245 WHERE Id = '0430b8df-b250-47ff-9737-ef2c2eb75e33';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 170, yCoordinate = 241 WHERE Id = '5987034a-75bc-44b5-9022-9bf3f6d9ff1f';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 240, yCoordinate = 260 WHERE Id = '424336c4-2855-4dd4-916f-a732e86b8b95';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 240, yCoordinate = 260 WHERE Id = '3fe5ad0d-c44f-4569-99ad-980f367ef7c2';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 227, yCoordinate = 260 WHERE Id = 'aa987106-b911-4c7f-a4ef-15c385b2e442';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 257, yCoordinate = 260 WHERE Id = 'd6d0c994-127c-4bda-b3c3-69734da3ff05';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 240, yCoordinate = 260 WHERE Id = 'cbd70c05-929a-455c-a4c2-bcb626563688';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 205, yCoordinate = 260 WHERE Id = 'd563d023-e1b8-47fa-bda4-4f34e7b4b0ac';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 205, yCoordinate = 260 WHERE Id = '7982fdc1-6c93-4a70-9a44-e4dc7ccd1115';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 217, yCoordinate = 260 WHERE Id = 'fce32464-40a5-44d8-a447-6d18bfaf8c55';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 193, yCoordinate = 260 WHERE Id = '43b35349-63ba-43eb-8b8e-79c4671082ce';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 205, yCoordinate = 260 WHERE Id = '4f1e1740-5410-4caf-a41e-b6fe925f7221';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 239, yCoordinate = 303 WHERE Id = 'f81288f4-a62b-4c25-bee7-6c053850ccdd';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 239, yCoordinate = 303 WHERE Id = '6136128d-cd1d-420a-ae3a-9d1fb5000ba1';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 231, yCoordinate = 303 WHERE Id = '2cd26b55-4dfb-4a62-a864-43962171a6fa';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 253, yCoordinate = 303 WHERE Id = '224b81a1-3c19-44f5-9896-bb0a928a14a3';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 239, yCoordinate = 303 WHERE Id = 'fddb6749-cf71-4662-b2af-4b6720628819';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 205, yCoordinate = 303 WHERE Id = 'ee3b3c31-c563-44b4-9610-aae68a465e18';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 205, yCoordinate = 303 WHERE Id = '2bd54825-9bf7-45c5-b1e2-4c891b4bac88';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 213, yCoordinate = 303 WHERE Id = 'efb0869d-0355-4dc8-a6bb-cc9f49f714e5';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 197, yCoordinate = 303 WHERE Id = 'cfe7bc7e-9460-438b-8355-d904c62ad0b8';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 205, yCoordinate = 303 WHERE Id = '142cfa1f-ba4e-4014-b205-2f48ce35cf2b';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 240, yCoordinate = 328 WHERE Id = '07f8647e-eedf-4ea5-92d1-f7c7f0a69854';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 240, yCoordinate = 328 WHERE Id = '3c7af44e-c9a3-4ffc-8f52-1c5e6389ad06';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 228, yCoordinate = 328 WHERE Id = 'fb94064d-95e0-4cad-8c34-9ea9651eb59a';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 249, yCoordinate = 328 WHERE Id = '066a421b-e4cd-49e8-84be-f962958ef0fb';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 240, yCoordinate = 328 WHERE Id = 'a6fbb491-994c-405e-be4c-67336516b618';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 203, yCoordinate = 328 WHERE Id = '6ed9bd7b-1c31-4864-93a1-b31e7705fb8d';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 203, yCoordinate = 328 WHERE Id = 'd4859801-9221-4166-9388-b9b3a0742de9';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 215, yCoordinate = 328 WHERE Id = 'f530ce50-c7f0-45f4-9bc8-405d3cb8268a';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 194, yCoordinate = 328 WHERE Id = 'f7705416-cbd0-4703-b6be-af9e399a73c9';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 203, yCoordinate = 328 WHERE Id = 'b8d05425-b11d-4508-94dd-2056b19389db';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 232, yCoordinate = 377 WHERE Id = '35823599-40d7-4c00-a71a-a5d10c70c3a8';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 244, yCoordinate = 377 WHERE Id = '8c5d9346-5759-4345-821f-9b1068cbf0d0';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 236, yCoordinate = 377 WHERE Id = 'e4128f05-5f9b-4617-a156-c32e72cddb66';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 236, yCoordinate = 377 WHERE Id = '5d18eb6d-6f5a-4aa7-ba3f-7bbccb2da026';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 212, yCoordinate = 377 WHERE Id = 'd0034b8d-7deb-4695-8a9d-6f3826471c35';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 202, yCoordinate = 377 WHERE Id = '4c40f137-b557-4bbe-aa8f-d1ef96b78e0a';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 207, yCoordinate = 377 WHERE Id = '4f8e19ef-a1cf-4fe4-9447-e80ab612ca7f';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 207, yCoordinate = 377 WHERE Id = '178c6e86-6714-4082-a9b8-2eb9d14b59be';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 240, yCoordinate = 394 WHERE Id = '89ea32e2-2b8e-4190-a48a-79d0b4555b51';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 240, yCoordinate = 394 WHERE Id = '3135766f-6273-4084-ab11-a2d2bbd78572';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 233, yCoordinate = 394 WHERE Id = '8de64efa-4690-4193-8f87-16a585d659dc';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 246, yCoordinate = 394 WHERE Id = '1c3949de-fe18-4c22-acb6-1c11c1afe31b';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 238, yCoordinate = 388 WHERE Id = '8590ba60-e4cd-4f66-88aa-75a58ab8974b';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 205, yCoordinate = 394 WHERE Id = '558f8d9a-fc2f-46f9-ad93-18631e84720b';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 205, yCoordinate = 394 WHERE Id = 'e4d0006c-c9c1-492a-b406-aff98c51f4b6';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 210, yCoordinate = 394 WHERE Id = '8b50eee3-929b-4bed-9f55-a13d5d1b4275';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 197, yCoordinate = 394 WHERE Id = '67f8f13d-a72b-41f8-9cf9-ea760145ab5d';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 206, yCoordinate = 388 WHERE Id = '6becdc52-7fc8-4098-98a6-664d4b6b94b8';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 238, yCoordinate = 404 WHERE Id = 'a4e8088b-fdf6-410f-af7a-0cbc38a56318';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 244, yCoordinate = 404 WHERE Id = 'f1f3fb2a-9a76-4008-a2f4-0cd014c8623c';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 248, yCoordinate = 404 WHERE Id = '488451cb-1252-40cc-916a-b468ddc9af8a';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 251, yCoordinate = 402 WHERE Id = '8a040daa-07a2-4652-bd54-fc2140035ed3';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 251, yCoordinate = 398 WHERE Id = 'b19e5f30-3f51-42a9-b8fe-002f1fbddfe4';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 204, yCoordinate = 404 WHERE Id = 'efc38df4-5dc7-48de-a6a0-3737c2ff02f4';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 199, yCoordinate = 404 WHERE Id = 'ceafb3e9-ce88-48c6-affd-76da9ff58d13';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 195, yCoordinate = 404 WHERE Id = 'c55b8d3e-4372-47b2-820e-9ad4fc8f6917';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 193, yCoordinate = 402 WHERE Id = 'dd6867c4-ec76-40ae-81eb-3bc9f73874af';");
            ctx.ExecuteNonQuery("UPDATE Anatomy SET xCoordinate = 193, yCoordinate = 398 WHERE Id = '8fc6a00e-98d2-4817-a902-d62adf53adda';");
        }
    }
}
