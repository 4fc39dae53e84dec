/*
 * Declares data access for rows linking staff users to patients, with lookups by patient, by user
 * and by both together.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    // StaffUserPatient data access interface
    public interface IStaffUserPatient_dataAccess : IDataAccessBase <StaffUserPatient_rowdata>
    {   
        IList<StaffUserPatient_rowdata> SelectByPatientId(Guid patientId);

        IList<StaffUserPatient_rowdata> SelectByUserId(Guid userId);

        /// <summary>
        /// Returns a count rather than rows, keyed by a home user id.
        /// </summary>
        int GetTotalAssociatedPatientsCount(Guid homeUserId);

        StaffUserPatient_rowdata SelectByUserAndPatient(Guid userId, Guid patientId);
    }
}
