/*
 * Upgrades schema 1.0 to 2.0. It runs the base schema script and the standalone data script, moves
 * BodyPart rows from four old anatomy ids to new ones, and then runs a delete script. The moves
 * come before the delete script, so body parts already point at the new ids when that script runs.
 */
using System;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "1.0", UpgradedSchemaVersion = "2.0", IsConnect = true)]
	class V1_to_V2 : DatabaseUpgradeItem
	{
        protected override Version OnUpgrade()
		{
			ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V1_to_V2.sql");
			ExecuteScriptResource(
			    "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.StandaloneData.V1_to_V2.sql");
            
            // Each call takes (old, new): BodyPart rows whose AnatomyFk equals the first id get
            // the second, and rows with any other value are not touched.
            UpdateAnatomyValue(new Guid("737e3761-042c-4fbc-b83e-0323619ba4d5"), new Guid("9bbb32a2-94d4-41d4-8f1e-76e89ec4821a"));
            UpdateAnatomyValue(new Guid("44663bce-e00e-43c2-8680-5876678973bc"), new Guid("25f9a108-534f-4b65-bf2a-694eaac51f85"));
            UpdateAnatomyValue(new Guid("f9a7d080-54b2-4d8d-86f0-aec2d0333add"), new Guid("bbfa0fc9-efc5-49c7-ab25-87601c395466"));
            UpdateAnatomyValue(new Guid("5d0538af-15c5-4fcd-9e4f-f89710c30811"), new Guid("bc058c85-9975-406f-8404-88ab32cf1525"));
            
            ExecuteScriptResource("Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.StandaloneData.V1_to_V2_delete.sql");

			return GetUpgradedSchemaVersion();
		}

        /// <summary>
        /// Builds one UPDATE with the new id as {0} and the old id as {1}. If no row holds the old
        /// id, the statement changes nothing.
        /// </summary>
        private void UpdateAnatomyValue(Guid oldAnatomyId, Guid newAnatomyId)
        {
            ExecuteScript(string.Format(
                " UPDATE BodyPart SET AnatomyFk = '{0}' WHERE AnatomyFk = '{1}' ",
                newAnatomyId,
                oldAnatomyId));
        }
	}
}
