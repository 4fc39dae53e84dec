/*
 * Adds two timeline summary lookups, one by assessment type version and one by attribute type.
 * Each builds the standard select with a single foreign-key condition, appends an ordering by
 * orderIndex, binds the id as a Guid parameter and returns the rows read by doSelectQuery.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using NodaTime;
using Silhouette.Common;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Server.Domain
{
    /// <summary>
    ///   Centralized Data Access Layer
    /// </summary>
    internal class TimelineSummary_server_dataAccess : TimelineSummary_dataAccess, ITimelineSummary_dataAccess
    {
        /// <summary>
        ///   Constructor
        /// </summary>
        /// <param name="clock">The clock</param>
        public TimelineSummary_server_dataAccess(IDataAccess connection, IClock clock = null) : base(connection, clock) { }

        /// <summary>
        ///   Select all in the TimelineSummarys by assessment type version Id.
        /// </summary>
        public List<TimelineSummary_rowdata> SelectByAssessmentTypeVersion(Guid assessmentTypeVersionId)
        {
            // The ORDER BY is appended after the text GetStandardSelect returns, so results come
            // back sorted by orderIndex within the matching version.
            var cmdText = GetStandardSelect(false, "assessmentTypeVersionFK = @assessmentTypeVersionId") + " order by orderIndex";

            using (var command = GetCommand(cmdText))
            {
                command.AddParameterWithValue("assessmentTypeVersionId", DbType.Guid, assessmentTypeVersionId);
                return doSelectQuery(command);
            }
        }

        /// <summary>
        /// Same pattern as the version lookup, but the condition is on attributeTypeFk, so one call
        /// returns every summary row for that attribute type in orderIndex order.
        /// </summary>
        public List<TimelineSummary_rowdata> SelectByAttributeType(Guid attributeTypeId)
        {
            var cmdText = GetStandardSelect(false, "attributeTypeFk = @attributeTypeId") + " order by orderIndex";

            using (var command = GetCommand(cmdText))
            {
                command.AddParameterWithValue("attributeTypeId", DbType.Guid, attributeTypeId);
                return doSelectQuery(command);
            }
        }
    }
}
