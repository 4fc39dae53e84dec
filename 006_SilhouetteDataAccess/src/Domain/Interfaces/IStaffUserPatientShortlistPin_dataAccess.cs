/*
 * Declares data access for staff user patient shortlist pins, with lookups by user and by
 * user-and-patient pair, both taking an includeDeleted flag.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface IStaffUserPatientShortlistPin_dataAccess : IDataAccessBase<StaffUserPatientShortlistPin_rowdata>
    {
        IList<StaffUserPatientShortlistPin_rowdata> SelectByUser(Guid staffUserId, bool includeDeleted);

        StaffUserPatientShortlistPin_rowdata SelectByUserAndPatient(Guid staffUserId, Guid patientId, bool includeDeleted);

        /// <summary>
        /// Takes no arguments and works across all users.
        /// </summary>
        IList<StaffUserPatientShortlistPin_rowdata> SelectDuplicates();
    }
}
