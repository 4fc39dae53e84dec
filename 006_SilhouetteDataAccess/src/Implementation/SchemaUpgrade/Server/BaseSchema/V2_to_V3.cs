/*
 * Upgrades the server schema from 2.0 to 3.0 by running three embedded script parts and placing
 * per-organisation data steps between them. The organisation id list is read once, after part1,
 * and reused by both loops, so organisations added by later scripts get no default sets. Each
 * organisation gets a default AnatomySets row, and its Anatomy rows are pointed at it. It then
 * gets two default AttributeSets rows, one per object type, and its AttributeSet rows are pointed
 * at those.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "2.0",
                         UpgradedSchemaVersion = "3.0",
                         IsConnect = false)]
    internal class V2_to_V3 : DatabaseUpgradeItem
    {
        protected override Version OnUpgrade()
        {
            ExecuteScriptResource(@"Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V2_to_V3_part1.sql");
            var organisationIds = GetOrganisationIds();

            //Updating Anatomy Data
            foreach (Guid organisationId in organisationIds)
            {
                // Only this one organisation gets repeatable set ids; NewGuid gives every other
                // organisation a different id on each run.
                Guid anatomySetId = organisationId == new Guid(@"668B89E5-5C3D-DB11-A865-0017A4363EE8") ? new Guid(@"CDAE4525-0805-48a6-AB56-0AD1E36F33A6") : Guid.NewGuid();
                var anatomyParameters = new Dictionary<string, object>
                {
                    {"@anatomySetId", anatomySetId},
                    {"@organisationId", organisationId}
                };

                string anatomySetScript = @"INSERT INTO AnatomySets(id, organisationFk, [name], startdate, modSyncState, serverChangeDate) values(@anatomySetId, @organisationId, 'Default Set', '1/1/1900', 0, GetDate())";
                // The set row is inserted before the Anatomy rows are pointed at it.
                ExecuteNonQuery(anatomySetScript, anatomyParameters);

                string anatomyScript = @" UPDATE Anatomy SET anatomySetFk = @anatomySetId where organisationFk = @organisationId";
                ExecuteNonQuery(anatomyScript, anatomyParameters);
            }

            ExecuteScriptResource(@"Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V2_to_V3_part2.sql");

            //Updating Attribute Sets Data
            foreach (Guid organisationId in organisationIds)
            {
                Guid patientAttributeSetId = organisationId == new Guid(@"668B89E5-5C3D-DB11-A865-0017A4363EE8") ? new Guid(@"F779854D-7385-4e98-8705-1E972CFCB386") : Guid.NewGuid();
                Guid assessmentAttributeSetId = organisationId == new Guid(@"668B89E5-5C3D-DB11-A865-0017A4363EE8") ? new Guid(@"3B6238FB-4A3D-4ad5-A164-A3F1B2B5324C") : Guid.NewGuid();

                UpdateAttributeSetsData(patientAttributeSetId, new Guid(@"d11ce823-a8b0-4c11-87f2-9b07e6b48cc4"), organisationId); //Client
                UpdateAttributeSetsData(assessmentAttributeSetId, new Guid(@"2e4cd93c-7c7a-db11-a4d5-0017a4363ee8"), organisationId); //Assessment
            }

            ExecuteScriptResource(@"Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.BaseSchema.V2_to_V3_part3.sql");

            ExecuteScriptResource(@"Silhouette.DataAccess.Implementation.SchemaUpgrade.Server.StandaloneData.V2_to_V3.sql");

            return GetUpgradedSchemaVersion();
        }

        private List<Guid> GetOrganisationIds()
        {
            //Getting all organisation ids
            var organisationIds = new List<Guid>();
            // Uses a raw SqlClient command on the upgrade's own connection and transaction, so it
            // sees rows written by part1. The casts throw InvalidCastException if Connection or
            // Transaction are not SqlClient types.
            using (var cmd = new System.Data.SqlClient.SqlCommand(@"Select id from Organisation", (System.Data.SqlClient.SqlConnection)Connection, (System.Data.SqlClient.SqlTransaction)Transaction))
            {
                var existingRows = cmd.ExecuteReader(System.Data.CommandBehavior.Default);
                while (existingRows.Read())
                {
                    organisationIds.Add(existingRows.GetGuid(0));
                }
                // The reader is closed before returning, which frees the connection for the
                // ExecuteNonQuery calls that follow.
                existingRows.Close();
            }
            return organisationIds;
        }

        private void UpdateAttributeSetsData(Guid id, Guid objectTypeId, Guid organisationId)
        {
            var parameters = new Dictionary<string, object>
            {
                {"@id", id},
                {"@objectTypeId", objectTypeId},
                {"@organisationId", organisationId}
            };

            string setScript = @"INSERT INTO AttributeSets(id, objectTypeFk, organisationFk, [name], startdate) values(@id, @objectTypeId, @organisationId , 'Default Set', '1/1/1900')";
            ExecuteNonQuery(setScript, parameters);

            // Attaches every AttributeSet row of this organisation and object type to the new set.
            // The insert above targets AttributeSets, while this update targets AttributeSet.
            string attributeValueScript = @" UPDATE AttributeSet SET attributeSetsFk = @id where organisationFk = @organisationId and objectTypeFk = @objectTypeId ";
            ExecuteNonQuery(attributeValueScript, parameters);
        }
    }
}
