namespace Silhouette.DataAccess.Server.Domain
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using DataAccess.Framework;
    using DataAccess.Server.Domain;
    using NodaTime;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    /// <summary>
    /// Reads the attribute file rows linked to one patient attribute. The connection and an
    /// optional NodaTime clock are forwarded to the base class.
    /// </summary>
    internal class PatientAttributeAttributeFile_server_dataAccess : PatientAttributeAttributeFile_dataAccess, IPatientAttributeAttributeFile_dataAccess
    {
        public PatientAttributeAttributeFile_server_dataAccess(IDataAccess connection, IClock clock = null) : base(connection, clock)
        {
        }

        public IReadOnlyList<PatientAttributeAttributeFile_rowdata> GetByPatientAttributeId(Guid patientAttributeId)
        {
            // False is passed as includeDeleted and there is no parameter to override it, so
            // deleted rows are never requested. The rows are matched on the patientAttributeFk
            // foreign key and handed back as a read-only list.
            string sql = GetStandardSelect(false, "patientAttributeFk = @patientAttributeId");
            using (var cmd = GetCommand(sql))
            {
                cmd.AddParameterWithValue("@patientAttributeId", DbType.Guid, patientAttributeId);

                return doSelectQuery(cmd);
            }
        }
    }
}
