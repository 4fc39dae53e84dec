/*
 * Reads encounter attribute rows in three ways: by attribute type key and exact value through a
 * join to AttributeType, all attributes of one encounter, and the attribute of a given type on one
 * encounter. Each method fills a parameterised command and maps the result with the base class's
 * select helper.
 */
namespace Silhouette.DataAccess.Server.Domain
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using DataAccess.Framework;
    using DataAccess.Server.Domain;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    internal class EncounterAttribute_server_dataAccess : EncounterAttribute_dataAccess, IEncounterAttribute_dataAccess
    {
        public EncounterAttribute_server_dataAccess(IDataAccess connection) : base(connection)
        {
        }

        public List<EncounterAttribute_rowdata> SelectByAttributeTypeKeyAndValue(Guid attributeTypeKey, string value)
        {
            // Soft-deleted attribute types are filtered in the join and soft-deleted attributes in
            // the WHERE, so this method takes no includeDeleted switch. It matches on the type's
            // attributeTypeKey, not on its id.
            const string SQL = @"SELECT e.* from EncounterAttribute e INNER JOIN AttributeType at on at.id = e.attributeTypeFk AND at.isDeleted = 0" +
                               "WHERE at.attributeTypeKey = @attributeTypeKey AND e.value = @value AND e.isDeleted = 0";
            using (var cmd = GetCommand(SQL))
            {
                cmd.AddParameterWithValue("@attributeTypeKey", DbType.Guid, attributeTypeKey);
                cmd.AddParameterWithValue("@value", DbType.String, value);

                return doSelectQuery(cmd);
            }
        }

        public List<EncounterAttribute_rowdata> SelectByEncounter(Guid encounterId, bool includeDeleted = false)
        {
            // The includeDeleted flag is passed straight to the base select builder.
            string sql = GetStandardSelect(includeDeleted, "encounterFk = @encounterId");
            using (var cmd = GetCommand(sql))
            {
                cmd.AddParameterWithValue("@encounterId", DbType.Guid, encounterId);

                return doSelectQuery(cmd);
            }
        }

        public EncounterAttribute_rowdata SelectByEncounterAndType(Guid encounterId, Guid attributeTypeId, bool includeDeleted)
        {
            string sql = GetStandardSelect(includeDeleted, "encounterFk = @encounterId AND attributeTypeFk = @attributeTypeId");
            using (var cmd = GetCommand(sql))
            {
                cmd.AddParameterWithValue("@encounterId", DbType.Guid, encounterId);
                cmd.AddParameterWithValue("attributeTypeId", DbType.Guid, attributeTypeId);

                // Only the first mapped row is returned, or null when no row matches. If several
                // rows share the encounter and type, no ORDER BY decides which one comes first.
                return (doSelectQuery(cmd)).FirstOrDefault();
            }
        }
    }
}
