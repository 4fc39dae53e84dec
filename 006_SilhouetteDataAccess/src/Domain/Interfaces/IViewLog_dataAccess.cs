/*
 * Declares data access for view logs, with a paged, optionally activity-filtered select per
 * patient and a count per patient.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface IViewLog_dataAccess : IDataAccessBase<ViewLog_rowdata>
    {
        /// <summary>
        /// Here fetch comes before offset, the reverse of some other interfaces, and a null
        /// activityType is allowed.
        /// </summary>
        List<ViewLog_rowdata> Select(Guid patientId, Int32 fetch, Int32 offset, ViewLogActivityType? activityType);
        Int32 CountForPatient(Guid patientId);
    }
}
