using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using System;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Data-access contract for patient merge log rows. The lookup uses the source patient, the one
    /// merged away, and returns null if that patient was never merged.
    /// </summary>
    public interface IPatientMergeLog_dataAccess : IDataAccessBase<PatientMergeLog_rowdata>
    {
        /// <summary>
        /// Selects the <see cref="PatientMergeLog_rowdata"/> by the specified <see cref="Patient_rowdata.PrimaryKeyId"/>.
        /// </summary>
        /// <param name="sourcePatientId">The patient identifier of the source patient.</param>
        /// <returns>A <see cref="PatientMergeLog_rowdata"/> if found; null otherwise.</returns>
        PatientMergeLog_rowdata SelectBySourcePatientId(Guid sourcePatientId);
    }
}
