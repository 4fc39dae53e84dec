using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using NodaTime;
using NodaTime.TimeZones;
using Silhouette.Common;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Server.Domain;

namespace Silhouette.DataAccess.Server.Domain
{
    internal class WoundState_server_dataAccess : WoundState_dataAccess, IWoundState_dataAccess
    {
        public WoundState_server_dataAccess(IDataAccess dataAccess, IDateTimeZoneProvider timeZoneProvider, IClock clock) : base(dataAccess, timeZoneProvider, clock)
        { }

        /// <summary>
        /// Select all in the WoundState table where their woundFk field is equal to 
        /// the passed id. Optional parameter includes deleted records as well.
        /// </summary>
        public IList<WoundState_rowdata> SelectByWoundAndSeriesId(Guid woundId, Guid? seriesId, bool includeDeleted = false)
        {
            // The series condition and its parameter are both added only when seriesId has a
            // value. A null seriesId matches states in any series, or in none.
            var where = "woundFk = @woundId";
            if (seriesId != null)
            {
                where += " AND seriesFk = @seriesId";
            }

            var cmdText = GetStandardSelect(includeDeleted, where);
            // Newest first. Callers that take the first element get the latest state.
            cmdText += " ORDER BY date DESC";

            using (var command = GetCommand(cmdText))
            {
                command.AddParameterWithValue("@woundId", DbType.Guid, woundId);
                if (seriesId != null)
                {
                    command.AddParameterWithValue("@seriesId", DbType.Guid, seriesId.Value);
                }
                return doSelectQuery(command);
            }
        }

        /// <summary>
        /// Select the latest assessment (WoundState) for a wound.
        /// </summary>
        public WoundState_rowdata SelectLatestForWound(Guid woundId, bool includeDeleted = false)
        {
            // TOP 1 with date DESC gives the newest state. If two states share the latest date,
            // which one is returned is not fixed.
            var cmdText = GetBasicTopSelect(includeDeleted, "woundFk = @woundId", "1");
            cmdText += " ORDER BY date DESC";

            using (var command = GetCommand(cmdText))
            {
                command.AddParameterWithValue("@woundId", DbType.Guid, woundId);
                return doSelectOneQuery(command);
            }
        }

        /// <summary>
        /// Select the initial assessment (WoundState) for a wound.
        /// </summary>
        public WoundState_rowdata SelectInitialForWound(Guid woundId)
        {
            // The initial assessment is the earliest state with no series. Deleted states are
            // always excluded.
            var cmdText = GetBasicTopSelect(false, "woundFk = @woundId and seriesFk is null", "1");
            cmdText += " ORDER BY date ASC";

            using (var command = GetCommand(cmdText))
            {
                command.AddParameterWithValue("@woundId", DbType.Guid, woundId);
                return doSelectOneQuery(command);
            }
        }

        /// <summary>
        /// Selec the WoundStates by their patiendId
        /// </summary>
        /// <param name="patientId">The patient Id</param>
        /// <param name="includeDeleted">If should inlcude the deleted data</param>
        /// <returns>It's WoundStates</returns>
        public IList<WoundState_rowdata> SelectByPatientId(Guid patientId, bool includeDeleted = false)
        {
            var cmdText = @"SELECT " + standardColumns + @"
                   FROM " + tableName + @" " + tableNameAlias + @"
                   INNER JOIN Wound w ON w.id = " + tableNameAlias + @".woundFk
                   WHERE w.patientFk = @patientId ";
            if (!includeDeleted)
            {
                // When deleted rows are excluded, the wound must be live as well as the state, so
                // states of a deleted wound drop out.
                cmdText += " AND " + tableNameAlias + ".isDeleted = 0 AND w.isDeleted = 0 ";
            }
            cmdText += " ORDER BY " + tableNameAlias + ".date DESC ";

            using (var command = GetCommand(cmdText))
            {
                command.AddParameterWithValue("@patientId", DbType.Guid, patientId);
                return doSelectQuery(command);
            }
        }

        /// <summary>
        /// Select the wound state by it's series id
        /// </summary>
        /// <param name="seriesId">The series id</param>
        /// <param name="includeDeleted">If the search should include the deleted wound states</param>
        /// <returns>The wound state</returns>
        public WoundState_rowdata SelectBySeriesId(Guid seriesId, bool includeDeleted = false)
        {
            // No ordering is applied. If several states share the series, which one
            // doSelectOneQuery returns is not fixed.
            var cmdText = GetStandardSelect(includeDeleted, "seriesFk = @seriesId");
            using (var command = GetCommand(cmdText))
            {
                command.AddParameterWithValue("@seriesId", DbType.Guid, seriesId);
                return doSelectOneQuery(command);
            }
        }
    }
}
