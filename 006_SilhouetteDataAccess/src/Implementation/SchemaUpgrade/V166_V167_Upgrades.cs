/*
 * Upgrades the schema from version 166 to 167 by creating the BackgroundTableSync table and its
 * two column defaults, but only for a server database. The create runs first, because both ALTER
 * statements need the table to exist.
 */
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade
{
    class V166_V167_Upgrades
    {
        private readonly DatabaseUpgradeItem context;
        public V166_V167_Upgrades(DatabaseUpgradeItem context)
        {
            this.context = context;
        }

        /// <summary>
        /// Entry point for this upgrade step; the only work it does is the table creation.
        /// </summary>
        public void Run()
        {
            CreateBackgroundWorkerTable();
        }

        private void CreateBackgroundWorkerTable()
        {
            // When IsServer is false, nothing runs and the schema is left unchanged.
            if (context.IsServer)
            {
                             // The statement has no existence check, so the table must not already
                             // exist.
                             context.ExecuteNonQuery(@"CREATE TABLE [dbo].[BackgroundTableSync](
                                                [id] [uniqueidentifier] NOT NULL,
                                                [name] [nvarchar](256) NOT NULL,
                                                [tempName] [nvarchar](256) NOT NULL,
                                                [where] [nvarchar](256) NOT NULL,
                                                [state] int not null,
                                                [modSyncState] [int] NOT NULL,
                                                [serverChangeDate] [datetime] NOT NULL,          
                                               CONSTRAINT [PK_BackgroundTableSync] PRIMARY KEY CLUSTERED 
                                              (
                                                [id] ASC
                                              ))");

                // An insert that omits serverChangeDate gets the current server time from
                // getdate().
                context.ExecuteNonQuery(@"ALTER TABLE [dbo].[BackgroundTableSync] ADD  CONSTRAINT [DF_BackgroundTableSync_serverChangeDate]  DEFAULT (getdate()) FOR [serverChangeDate]");

                // An insert that omits modSyncState stores 2.
                context.ExecuteNonQuery(@"ALTER TABLE [dbo].[BackgroundTableSync] ADD  CONSTRAINT [DF_BackgroundTableSync_modSyncState]  DEFAULT ((2)) FOR [modSyncState]");
            }
        }
    }
}
