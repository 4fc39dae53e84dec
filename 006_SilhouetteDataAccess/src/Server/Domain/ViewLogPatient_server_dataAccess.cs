using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using NodaTime;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Server.Domain
{
    /// <summary>
    ///   Centralized Data Access Layer
    /// </summary>
    internal class ViewLogPatient_server_dataAccess
        : ViewLogPatient_dataAccess, IViewLogPatient_dataAccess
    {
        /// <summary>
        ///   Constructor
        /// </summary>
        public ViewLogPatient_server_dataAccess(IDataAccess connection) : base(connection, null) { }

        /// <summary>
        /// Get a list of relationship for a view log
        /// </summary>
        /// <param name="viewLogId">The view log's id</param>
        /// <returns>The list of relationship</returns>
        public List<ViewLogPatient_rowdata> SelectByViewLogId(Guid viewLogId)
        {
            // Deleted link rows are always excluded, and no order is applied, so callers must not
            // rely on the row sequence.
            var cmdText = GetStandardSelect(false, "viewLogFk = @viewLogId");
            using (var command = GetCommand(cmdText))
            {
                command.AddParameterWithValue("@viewLogId", DbType.Guid, viewLogId);
                return doSelectQuery(command);
            }
        }

        /// <summary>
        /// Get a list of relationship that represents view log of a patient
        /// </summary>
        /// <param name="patientId">The patient's id</param>
        /// <returns>The list of relationship</returns>
        public List<ViewLogPatient_rowdata> SelectByPatientId(Guid patientId)
        {
            // Returns every live link for a patient, across all of that patient's view logs, in no
            // set order.
            var cmdText = GetStandardSelect(false, "patientFk = @patientId");
            using (var command = GetCommand(cmdText))
            {
                command.AddParameterWithValue("@patientId", DbType.Guid, patientId);
                return doSelectQuery(command);
            }
        }
    }
}
