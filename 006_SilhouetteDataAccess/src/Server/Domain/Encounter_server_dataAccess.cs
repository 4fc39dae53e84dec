/*
 * Reads encounter rows, either for one patient or by the encounter's domain identifier. Both go
 * through the base class's standard select and take an optional includeDeleted switch.
 */
namespace Silhouette.DataAccess.Server.Domain
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using DataAccess.Framework;
    using DataAccess.Server.Domain;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    internal class Encounter_server_dataAccess : Encounter_dataAccess, IEncounter_dataAccess
    {
        public Encounter_server_dataAccess(IDataAccess connection) : base(connection)
        {
        }

        public List<Encounter_rowdata> SelectByPatient(Guid patientId, bool includeDeleted = false)
        {
            string sql = GetStandardSelect(includeDeleted, "patientFk = @patientId");
            using (var cmd = GetCommand(sql))
            {
                cmd.AddParameterWithValue("@patientId", DbType.Guid, patientId);

                return doSelectQuery(cmd);
            }
        }

        /// <summary>
        /// The domain id is a string compared with the encounterId column, not with the row's Guid
        /// key. A list is returned because nothing here limits the match to one row.
        /// </summary>
        public List<Encounter_rowdata> SelectByDomainId(string domainId, bool includeDeleted = false)
        {
            string sql = GetStandardSelect(includeDeleted, "encounterId = @domainId");
            using (var cmd = GetCommand(sql))
            {
                cmd.AddParameterWithValue("@domainId", DbType.String, domainId);

                return doSelectQuery(cmd);
            }
        }
    }
}
