/*
 * Makes three small changes in order: it corrects an anatomy spelling, adds a nullable
 * distinguishedName to staff users, and, on server databases only, links export settings to a
 * patient identifier type.
 */
using log4net;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade
{
	internal class V161_V162_Upgrades
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(V161_V162_Upgrades));
		private readonly DatabaseUpgradeItem ctx;

		public V161_V162_Upgrades(DatabaseUpgradeItem ctx)
		{
			this.ctx = ctx;
		}

		public void Run()
		{
			UpdateAnatomy();
			UpdateStaffUsers();
			UpdateDataExportSettings();
		}

		private void UpdateDataExportSettings()
		{
			if (ctx.IsServer)
			{
				ctx.ExecuteNonQuery("ALTER TABLE DatabaseExportSettings ADD PatientIdentifierTypeFk uniqueidentifier NULL");
				// The foreign key targets the PatientIdentifierType table from the earlier
				// identifier migration. NO ACTION blocks deleting a type that export settings
				// still reference.
				ctx.ExecuteNonQuery("ALTER TABLE DatabaseExportSettings ADD CONSTRAINT FK_DataBaseExportSettings_PatientIdentifierType FOREIGN KEY (PatientIdentifierTypeFk) REFERENCES PatientIdentifierType(id)ON UPDATE  NO ACTION ON DELETE  NO ACTION ");
			}
		}

		private void UpdateStaffUsers()
		{
			ctx.ExecuteNonQuery("ALTER TABLE StaffUser ADD distinguishedName nvarchar(512) NULL");
		}

		private void UpdateAnatomy()
		{
			// Only rows whose text is exactly 'Forth' change, and both the text and the
			// abbreviation are set to the corrected word.
			ctx.ExecuteNonQuery("UPDATE Anatomy SET text = 'Fourth', abbreviation = 'Fourth' WHERE text = 'Forth'");
		}
	}
}
