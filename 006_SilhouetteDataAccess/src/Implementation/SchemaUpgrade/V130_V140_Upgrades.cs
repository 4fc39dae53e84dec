/*
 * Applies one step of the database upgrade chain through the shared DatabaseUpgradeItem, which
 * runs the SQL and reports whether the target is a server database. Run fixes the order of the
 * steps. The AttributeSets check comes first, so a database with duplicates is rejected before
 * anything is changed. Then wounds get a numeric index, the mail password is encrypted in place,
 * anatomy rows are cleaned up, and the protocol editor changes run last. Each step fills a column
 * before making it NOT NULL, and drops indexes and constraints before the columns they cover.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Common.Util;
using Silhouette.DataAccess.Framework;
using log4net;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade
{
	internal class V130_V140_Upgrades
	{
		private static readonly ILog Log = log4net.LogManager.GetLogger(typeof(V130_V140_Upgrades));
		private readonly DatabaseUpgradeItem ctx;

		public V130_V140_Upgrades(DatabaseUpgradeItem ctx)
		{
			this.ctx = ctx;
		}

		public void Run()
		{
			RemoveAttributeSets();
			UpdateWoundTable();
			EncryptSMTPPassword();
			CleanupAnatomyTable();
			new ProtocolEditorUpgrades(ctx).Run();
		}

		private void CleanupAnatomyTable()
		{
			// XOR with 1 flips the bit in every row, so a stored 1 becomes 0 and a stored 0
			// becomes 1.
			ctx.ExecuteNonQuery("UPDATE [Anatomy] set [allowText] = [allowtext] ^ 1");

			// On a server the default is dropped first, because SQL Server will not drop a column
			// that still has a default bound to it.
			if (ctx.IsServer)
			{
				ctx.DropDefault("Anatomy", "surfaceModelProcessingType");
			}
			ctx.DropColumn("Anatomy", "surfaceModelProcessingType", "dbo");
		}

		private void EncryptSMTPPassword()
		{
			if (ctx.IsServer)
			{
				var smtpPassword = ctx.ExecuteScalar<string>("SELECT value FROM EnvironmentVariable WHERE name = 'SMTPPassword';");
				// Null or blank values are left untouched, so an empty password is never
				// encrypted.
				if (!string.IsNullOrWhiteSpace(smtpPassword))
					ctx.ExecuteNonQuery("UPDATE EnvironmentVariable SET value = @value WHERE name = 'SMTPPassword';",
						new Dictionary<string, object> { { "@value", TwoWayStringEncryption.EncryptString(smtpPassword) } });
			}
		}
			

		private void UpdateWoundTable()
		{ 
			ctx.ExecuteScript("ALTER TABLE WOUND ADD woundIndex INT NULL;");
			 object[][] patients = ctx.ExecuteQuery("SELECT DISTINCT patientFk FROM Wound;");
			 foreach (object[] patient in patients)
			 {
				 object[][] woundsByPatient = ctx.ExecuteQuery("SELECT id, label FROM Wound WHERE patientFk = '" + patient[0] + "';");
				 var wounds = from wound in woundsByPatient select new { ID = wound[0].ToString(), Label = wound[1].ToString() };
				 // Ordering by length and then by text keeps numeric labels in numeric order:
				 // labels "10", "2" and "1" get indexes 1 for "1", 2 for "2" and 3 for "10".
				 wounds = wounds.OrderBy(w => w.Label.Length).ThenBy(w => w.Label);           
				 int i = 1;
				 foreach (var wound in wounds)
				 {
					 ctx.ExecuteScript("UPDATE Wound SET woundIndex = " + i + " WHERE id = '" + wound.ID + "';");            
					 i++;
				 }
			 }
			 ctx.DropColumn("Wound", "label", "dbo");
			 // Runs only after the loop above has numbered each patient's wounds and the label
			 // column is gone.
			 ctx.ExecuteScript("ALTER TABLE Wound ALTER COLUMN WoundIndex INT NOT NULL;");
		}

		private void RemoveAttributeSets()
		{
			// check for duplicate AttributeSets record per object type

			object[][] data = ctx.ExecuteQuery(@"select a.objectTypeFk, COUNT(*) as Count from AttributeSets a
				          where a.isDeleted = 0
				          group by a.objectTypeFk
				          having COUNT(*) <> 1;");
			// The HAVING clause keeps object types that have more than one live set, and any such
			// row aborts the upgrade before any change is made.
			if (data.Any())
			{
				throw new DatabaseSchemaException(
					"Multiple records have been detected in the AttributeSets table for the same " +
					"objectTypeFk. This is not supported in this version of SilhouetteConnect " +
					"or SilhouetteCentral, so the upgrade has not been performed.");
			}

			ctx.ExecuteScript("ALTER TABLE AttributeSet ADD objectTypeFk uniqueidentifier;");
			var attributeSetsTable = ctx.ExecuteQuery("SELECT id, attributeSetsFk from AttributeSet");
			// Copies objectTypeFk down from each set's parent AttributeSets row, so the column can
			// become NOT NULL and the parent table can be dropped afterwards.
			foreach (var row in attributeSetsTable)
			{
				var objectTypeId = ctx.ExecuteScalar<Guid>("Select objectTypeFk from AttributeSets where id = '" + row[1] + "'");
				ctx.ExecuteQuery("update AttributeSet set AttributeSet.objectTypeFk = '" + objectTypeId + "' where id = '" + row[0] + "'");
			}
			ctx.ExecuteScript("ALTER TABLE AttributeSet ALTER COLUMN objectTypeFk uniqueidentifier NOT NULL;");
			ctx.DropIndex("AttributeSet", "IX_AttributeSet_AttributeSetsFk");
			ctx.DropIndex("AttributeSets", "IX_AttributeSets_ObjectTypeFk");
			ctx.DropConstraint("AttributeSet", "FK_AttributeSet_AttributeSets", "dbo");
			ctx.DropColumn("AttributeSet", "attributeSetsFk", "dbo");
			ctx.DropTable("AttributeSets", "dbo");
		}
	}
}
