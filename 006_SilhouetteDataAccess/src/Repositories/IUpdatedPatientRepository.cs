using Dapper;
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;
#pragma warning disable 1581

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Repository related to all of the patients updates made on staff side during deleting
    /// </summary>
    public interface IUpdatedPatientRepository
    {
        /// <summary>
        /// Reports all the updated patients.
        /// </summary>
        /// <param name="affectedPatients"></param>
        void ReportUpdatedPatients(IReadOnlyList<Guid> affectedPatients);
    }
}
