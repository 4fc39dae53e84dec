/*
 * Upgrades the base schema from 25.0 to 26.0 for both IsConnect values. It adds one configuration
 * row and fills a new abbreviation column, updating each AssessmentType of type 0 with a generated
 * value. On the server it also runs the home wound assessment type script, and on a client it
 * deletes the CefCache folder under the data root.
 */
using System;
using System.IO;
using System.Linq;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "25.0", UpgradedSchemaVersion = "26.0", IsConnect = false)]
    [DatabaseUpgradeItem(OriginalSchemaVersion = "25.0", UpgradedSchemaVersion = "26.0", IsConnect = true)]
    internal class V250_to_V260 : DatabaseUpgradeItem
    {
        protected override Version OnUpgrade()
        {
            AddAssessmentTypeAbbreviation();
            AddHomeWoundAssessmentType();
            AddJpegClientSizeConfiguration();
            ClearCefCache();

            return GetUpgradedSchemaVersion();
        }

        private void AddJpegClientSizeConfiguration()
        {
            // Stored as text like the other image-sdr settings. It is a new row, so it only adds
            // to the keys inserted by the 24.0 to 25.0 step.
            ExecuteNonQuery(
                @"INSERT INTO Configuration (name, value, syncAllowed) VALUES ('image-sdr.client-resize-min-size', '3000000', 1)");
        }

        private void AddAssessmentTypeAbbreviation()
        {
            // Add the new "abbreviation" column
            ExecuteNonQuery("ALTER TABLE [AssessmentType] ADD [abbreviation] nvarchar(10) NULL");

            // Fetch all assessment types on the server and update the abbreviation column
            var rows = ExecuteQuery("SELECT id, name FROM [AssessmentType] WHERE [type] = 0");

            foreach (var row in rows)
            {
                var assessmentTypeId = (Guid)row[0];
                var name = ((string)row[1]).Trim();
                var abbreviation = GetDefaultAssessmentTypeAbbreviation(name);

                var parms = new System.Collections.Generic.Dictionary<string, object>
                {
                    { "@id", assessmentTypeId },
                    { "@abbreviation", abbreviation },
                };
                // The name-derived value is passed as a parameter, so quotes in a name don't
                // change the SQL text.
                ExecuteNonQuery("UPDATE [AssessmentType] set abbreviation = @abbreviation where id = @id", parms);
            }
        }

        /// <summary>
        /// Make up a default abbreviation for an assessment type name.
        /// For multi-word names, take the first character of the first three words.
        /// For single-word names, take the first up-to-three characters.
        /// </summary>
        private static string GetDefaultAssessmentTypeAbbreviation(string name)
        {
            // Check for single-word names first
            var words = name.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
            // A single word gives up to its first three characters: "Burns" becomes "Bur" and
            // "Leg" stays "Leg".
            if (words.Length == 1)
            {
                string n = words[0].Trim();
                if (n.Length <= 3)
                {
                    return n;
                }
                return n.Substring(0,3);
            }
            // Multi-word name - concatenate the first characters of the first three words
            var initials = words.Select((s) => s.Trim()).Where((s) => !string.IsNullOrEmpty(s)).Take(3).Select((s) => s.Substring(0,1));
            return string.Concat(initials);
        }

        private void AddHomeWoundAssessmentType()
        {
            // The home wound assessment type script runs only on the server.
            if (IsServer)
            {
                ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V250_to_V260_CreateHomeWoundAssessmentType.sql");
            }
        }

        private void ClearCefCache()
        {
            // The cache is cleared only on a client that has a data root directory. Servers and
            // clients with an empty DataRootDirectory skip it.
            if (IsClient && !string.IsNullOrEmpty(DataRootDirectory))
            {
                var cefCachePath = Path.Combine(DataRootDirectory, "CefCache");
                if (Directory.Exists(cefCachePath))
                {
                    Log.Info("Deleting CEFCache directory.");

                    // A failed delete is logged as a warning and swallowed, so the rest of the
                    // upgrade still runs.
                    try
                    {
                        Directory.Delete(cefCachePath, recursive: true);
                    }
                    catch
                    {
                        Log.Warn("Failed to delete the CEFCache directory. This may need to be removed manually if Connect is showing the wrong version number.");
                    }
                }
            }
        }
    }
}
