/*
 * Counts and pages view log entries for one patient. Both queries reach the patient through the
 * ViewLogPatient link table and only count link rows whose isDeleted is 0. Select adds an optional
 * activity filter and returns one page of rows, newest viewedDate first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using NodaTime;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using System.Text;
using Silhouette.DataAccess.Server.Domain;


namespace Silhouette.DataAccess.Server.Domain
{
    /// <inheritdoc cref = "ViewLog_dataAccess" />
    /// <summary>
    /// Centralized Data Access Layer
    /// </summary>
    internal class ViewLog_server_dataAccess
        : ViewLog_dataAccess, IViewLog_dataAccess
    {
        /// <summary>
        ///   Constructor
        /// </summary>
        public ViewLog_server_dataAccess(IDataAccess dataAccess) : base(dataAccess, null) { }

        /// <summary>
        /// Get the number of records associated with a patient
        /// </summary>
        /// <param name="patientId">The patient's id</param>
        /// <returns>The number of records</returns>
        public int CountForPatient(Guid patientId)
        {
            StringBuilder cmdText = new StringBuilder();
            // Only the link row's isDeleted is checked; the ViewLog row's own isDeleted flag is
            // not part of this count.
            cmdText.Append("SELECT COUNT(*) FROM " + tableName + " " + tableNameAlias + " ");
            cmdText.Append("INNER JOIN [ViewLogPatient] viewLogPatient ON viewLogPatient.viewLogFk = " + tableNameAlias + ".id ");
            cmdText.Append("WHERE viewLogPatient.isDeleted = 0 AND viewLogPatient.patientFk = @patientFk ");

            using (var command = GetCommand(cmdText.ToString()))
            {
                command.AddParameterWithValue("@patientFk", DbType.Guid, patientId);
                // SQL Server returns COUNT(*) as int, so the scalar result can be cast directly.
                return (int)DoScalarQuery(command);
            }
        }

        /// <summary>
        /// Get rows from ViewLog using an offset
        /// </summary>
        /// <param name="patientId">The patient's id</param>
        /// <param name="fetch">The number of rows to be retrieved</param>
        /// <param name="offset">The offset</param>
        /// <param name="activityType">The type of activity to filter</param>
        public List<ViewLog_rowdata> Select(Guid patientId, int fetch, int offset, ViewLogActivityType? activityType)
        {
            var cmdText = new StringBuilder();
            // standardColumns is used as the select list so the rows match what doSelectQuery
            // reads.
            cmdText.Append("SELECT " + standardColumns + " FROM " + tableName + " " + tableNameAlias + " ");
            cmdText.Append("INNER JOIN [ViewLogPatient] viewLogPatient ON viewLogPatient.viewLogFk = " + tableNameAlias + ".id ");
            cmdText.Append("WHERE viewLogPatient.isDeleted = 0 AND viewLogPatient.patientFk = @patientFk ");
            // The activity condition and its parameter are both added only when activityType has a
            // value, so the two checks must stay in step.
            if (activityType.HasValue)
            {
                cmdText.Append("AND " + tableNameAlias + ".activityType = @activityType ");
            }
            // OFFSET and FETCH need the ORDER BY; with offset 20 and fetch 10 the query returns
            // the 21st to 30th most recent entries.
            cmdText.Append("ORDER BY " + tableNameAlias + ".viewedDate desc OFFSET @offset ROWS FETCH NEXT @fetch ROWS ONLY ");

            using (var command = GetCommand(cmdText.ToString()))
            {
                command.AddParameterWithValue("@patientFk", DbType.Guid, patientId);
                command.AddParameterWithValue("@offset", DbType.Int32, offset);
                command.AddParameterWithValue("@fetch", DbType.Int32, fetch);
                if (activityType.HasValue)
                {
                    // The enum is bound as its integer value to match the activityType column.
                    command.AddParameterWithValue("@activityType", DbType.Int32, (int)activityType.Value);
                }
                return doSelectQuery(command);
            }
        }
    }
}
