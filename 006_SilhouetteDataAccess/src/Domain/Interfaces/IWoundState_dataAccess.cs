/*
 * Declares data access for wound states, with lookups per wound, series and patient, plus
 * single-row latest and initial states for a wound.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface IWoundState_dataAccess : IDataAccessBase<WoundState_rowdata>
    {
        /// <summary>
        /// seriesId is nullable while woundId is required; deleted rows are left out by default.
        /// </summary>
        IList<WoundState_rowdata> SelectByWoundAndSeriesId(Guid woundId, Guid? seriesId, bool includeDeleted = false);

        WoundState_rowdata SelectLatestForWound(Guid woundId, bool includeDeleted = false);

        WoundState_rowdata SelectInitialForWound(Guid woundId);

        IList<WoundState_rowdata> SelectByPatientId(Guid patientId, bool includeDeleted = false);

        WoundState_rowdata SelectBySeriesId(Guid seriesId, bool includeDeleted = false);
    }
}
