/*
 * Upgrades schema 7.5 to 8.0 by rebuilding keys before the scripts run. It reads the catalog into
 * three lists of ALTER statements. The first list drops every foreign key and the second drops
 * every primary key. The third adds a primary key named PK_<table> on [id] to each table that has
 * an id column. The lists run in that order, followed by the base and standalone scripts. Foreign
 * keys go first because a primary key cannot be dropped while a foreign key still refers to it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "7.5", UpgradedSchemaVersion = "8.0", IsConnect = true)]
    internal class V75_to_V80 : DatabaseUpgradeItem
    {
        protected override Version OnUpgrade()
        {
            // Statements are gathered first and run only after both readers are closed, so the
            // catalog is not changed while it is being read.
            List<string> fkScripts = new List<string>();
            List<string> pkScripts = new List<string>();
            List<string> addPkScripts = new List<string>();

            using (SqlCeCommand command = new SqlCeCommand(
                "SELECT * FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS WHERE CONSTRAINT_TYPE = 'FOREIGN KEY' or CONSTRAINT_TYPE = 'PRIMARY KEY'", Connection as SqlCeConnection))
            {
                using (SqlCeDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The query returns only these two constraint types, so any row that is
                        // not a foreign key here is a primary key.
                        if ((string)reader["CONSTRAINT_TYPE"] == "FOREIGN KEY")
                        {
                            fkScripts.Add("ALTER TABLE [" + (string)reader["TABLE_NAME"] +
                            "] DROP CONSTRAINT [" + (string)reader["CONSTRAINT_NAME"] + "];");
                        }
                        else
                        {
                            pkScripts.Add("ALTER TABLE [" + (string)reader["TABLE_NAME"] +
                            "] DROP CONSTRAINT [" + (string)reader["CONSTRAINT_NAME"] + "];");
                        }

                    }
                    reader.Close();
                }
            }

            using (SqlCeCommand command = new SqlCeCommand(
                "SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE (COLUMN_NAME = 'id')", Connection as SqlCeConnection))
            {
                using (SqlCeDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Every table with a column named id gets a key on it, including any table
                        // that had no primary key before. For example, table Unit yields ALTER
                        // TABLE [Unit] ADD CONSTRAINT [PK_Unit] PRIMARY KEY ([id]);
                        addPkScripts.Add("ALTER TABLE [" + (string)reader["TABLE_NAME"] +
                            "] ADD CONSTRAINT [PK_" + (string)reader["TABLE_NAME"] + "] PRIMARY KEY ([id]);");

                    }
                    reader.Close();
                }
            }

            foreach (string fkScript in fkScripts)
            {
                ExecuteNonQuery(fkScript);
            }

            foreach (string pkScript in pkScripts)
            {
                ExecuteNonQuery(pkScript);
            }

            foreach (string pkScript in addPkScripts)
            {
                ExecuteNonQuery(pkScript);
            }

            // The scripts run after the keys are rebuilt, so they see the PK_<table> constraint
            // names.
            ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V75_to_V80.sql");

            ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.StandaloneData.V75_to_V80.sql"); 

            return GetUpgradedSchemaVersion();
        }
    }
}
