/*
 * Upgrades schema 6.1 to 7.0 and moves the body part reference from Series down to ImageCapture.
 * After the base and standalone scripts, each ImageCapture row gets its series' body part, the
 * column is made NOT NULL, and Series.bodyPartFk is dropped. The order matters: the backfill reads
 * Series.bodyPartFk, and NOT NULL needs every row filled first.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "6.1", UpgradedSchemaVersion = "7.0", IsConnect = true)]
	class V61_to_V7 : DatabaseUpgradeItem
	{

        protected override Version OnUpgrade()
		{
			ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V61_to_V7.sql");

            ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.StandaloneData.V61_to_V7.sql"); 

            //update imagecapture to populate bodypart
            using (SqlCeCommand cmd = new SqlCeCommand("ImageCapture", (SqlCeConnection)Connection, (SqlCeTransaction)Transaction))
            {
                // TableDirect opens the ImageCapture table itself. The updatable, scrollable
                // result set lets each row be written back in place with SetValue and Update.
                cmd.CommandType = CommandType.TableDirect;

                using (SqlCeResultSet reader = cmd.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable))
                {
                    // The ordinals are looked up once, by column name, so the loop does not depend
                    // on where the columns sit.
                    int iBodyPartFk = reader.GetOrdinal("bodyPartFk");
                    int iSeriesFk = reader.GetOrdinal("seriesFk");

                    while (reader.Read())
                    {
                        Guid seriesFk = (Guid)reader.GetValue(iSeriesFk);
                        Guid bodyPartFk = FindBodyPartForSeries(seriesFk);

                        reader.SetValue(iBodyPartFk, bodyPartFk);
                        reader.Update();
                    }
                }
            }

            //alter image capture to non-null field
            ExecuteScript(@"ALTER TABLE [ImageCapture] ALTER COLUMN [bodyPartFk] [uniqueidentifier] NOT NULL");

            //drop bodypartFk from series.
            ExecuteScript(@"ALTER TABLE [Series] DROP COLUMN bodyPartFk");

			return GetUpgradedSchemaVersion();
		}

        /// <summary>
        /// Returns the bodyPartFk of the given series. The join keeps only rows where an
        /// ImageCapture uses that series, so every returned row holds the same value, and
        /// ExecuteScalar takes the first.
        /// </summary>
        private Guid FindBodyPartForSeries(Guid seriesFk)
        {
            string command = @"SELECT s.bodyPartFk 
        FROM ImageCapture IC
        INNER JOIN Series s ON ic.seriesFk = s.id
        WHERE s.id = @seriesFk";

            using (SqlCeCommand cmd = new SqlCeCommand(command, (SqlCeConnection)Connection, (SqlCeTransaction)Transaction))
            {
                cmd.Parameters.AddWithValue("@seriesFk", seriesFk);

                return (Guid)cmd.ExecuteScalar();
            }
        }
	}
}
