/*
 * Upgrades schema 2.0 to 3.0 by running three schema scripts with two per-organisation passes
 * between them, then a standalone data script. The organisation ids are read once and both passes
 * reuse them. The first pass creates a default anatomy set for each organisation and points that
 * organisation's Anatomy rows at it. The second pass creates default attribute sets for two object
 * types and points the matching AttributeSet rows at them. The organisation equal to marksidId
 * gets fixed set ids, and every other organisation gets newly generated ones.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema
{
    [DatabaseUpgradeItem(OriginalSchemaVersion = "2.0", UpgradedSchemaVersion = "3.0", IsConnect = true)]
	class V2_to_V3 : DatabaseUpgradeItem
	{
        protected override Version OnUpgrade()
		{
            ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V2_to_V3_part1.sql");
            
            // The list is read once, before both loops, so an organisation added by the part2
            // script is not in it and gets no sets from the second pass.
            List<Guid> organisationIds = GetOrganisationIds();
            Guid marksidId = new Guid("668B89E5-5C3D-DB11-A865-0017A4363EE8");

            foreach (Guid orgId in organisationIds)
            {
                // The fixed id gives the marksidId organisation the same anatomy set id in every
                // upgraded database. Every other organisation gets a new random id on each run.
                Guid newAnatomySetId = orgId == marksidId
                                           ? new Guid("CDAE4525-0805-48a6-AB56-0AD1E36F33A6")
                                           : Guid.NewGuid();

                string createAsQuery =
                    string.Format(
                        "INSERT INTO AnatomySets(id, organisationFk, [name], startdate, modSyncState, serverChangeDate) values('{0}', '{1}', 'Default Set', '1/1/1900', 0, GetDate())",
                        newAnatomySetId.ToString(),orgId.ToString());
                // The set row is inserted before the Anatomy update, so the id already exists when
                // the rows are pointed at it.
                ExecuteNonQuery(createAsQuery);
                
                string updateQuery =
                    string.Format(" UPDATE Anatomy SET anatomySetFk = '{0}' where organisationFk = '{1}'",
                                  newAnatomySetId.ToString(),orgId.ToString());
                ExecuteNonQuery(updateQuery);
            }


            ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V2_to_V3_part2.sql");
            
            foreach (Guid orgId in organisationIds)
            {
                // The rule is the same as in the first pass: fixed case and file set ids for
                // marksidId, and new ids otherwise.
                Guid caseSetId = orgId == marksidId ? new Guid("F779854D-7385-4e98-8705-1E972CFCB386") : Guid.NewGuid();
                Guid fileSetId = orgId == marksidId ? new Guid("3B6238FB-4A3D-4ad5-A164-A3F1B2B5324C") : Guid.NewGuid();
                
                // The two calls differ only in the set id and the object type id, so each
                // organisation ends with one default set per object type.
                UpdateAttributeSetsData(caseSetId, new Guid("d11ce823-a8b0-4c11-87f2-9b07e6b48cc4"), orgId);
                UpdateAttributeSetsData(fileSetId, new Guid("2e4cd93c-7c7a-db11-a4d5-0017a4363ee8"), orgId);

            }
            
            ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.BaseSchema.V2_to_V3_part3.sql");
            ExecuteScriptResource(
                "Silhouette.DataAccess.Implementation.SchemaUpgrade.Local.StandaloneData.V2_to_V3.sql");
            
			return GetUpgradedSchemaVersion();
		}
        
        /// <summary>
        /// Reads every Organisation id into a list and closes the reader before returning, so the
        /// caller walks a finished list rather than an open reader.
        /// </summary>
        private List<Guid> GetOrganisationIds()
        {
            List<Guid> orgIds = new List<Guid>();

            //Get the organisations
            using (SqlCeCommand cmd = new SqlCeCommand("Select id from Organisation", (SqlCeConnection)Connection, (SqlCeTransaction)Transaction))
            {
                SqlCeDataReader cdr = cmd.ExecuteReader(CommandBehavior.Default);
                while (cdr.Read())
                {
                    orgIds.Add(cdr.GetGuid(0));
                }
                cdr.Close();
            }
            
            return orgIds;
        }
        
        
        /// <summary>
        /// Inserts a default AttributeSets row first, then sets attributeSetsFk on every
        /// AttributeSet row of this organisation and object type. The update's placeholders are set
        /// id, organisation and object type, in that order.
        /// </summary>
        private void UpdateAttributeSetsData(Guid id, Guid objectTypeId, Guid organisationId)
        {
            //Create a default attribute set       
            string createAsQuery =
                string.Format(
                    "INSERT INTO AttributeSets(id, objectTypeFk, organisationFk, [name], startdate) values('{0}', '{1}', '{2}' , 'Default Set', '1/1/1900')",
                    id.ToString(), objectTypeId.ToString(), organisationId.ToString());
            ExecuteNonQuery(createAsQuery);
                

            //Update attributes
            string updateQuery =
                string.Format(
                    " UPDATE AttributeSet SET attributeSetsFk = '{0}' where organisationFk = '{1}' and objectTypeFk = '{2}' ",
                    id.ToString(), organisationId.ToString(), objectTypeId.ToString());
            ExecuteNonQuery(updateQuery);
        }
	}
}
