using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Repository contract for shortlist criteria, both default and per user, together with patient
    /// pins.
    /// </summary>
    public interface IPatientShortlistCriteriaRepository
    {
        /// <summary>
        /// Returns the default criteria used to generate a users shortlist.
        /// </summary>
        PatientShortlistCriteria GetDefaultCriteria();

        /// <summary>
        /// Returns the criteria used to generate a users shortlist
        /// </summary>
        PatientShortlistCriteria GetUserCriteria(Guid userId);

        /// <summary>
        /// Persists changes to the default shortlist criteria.
        /// </summary>
        PatientShortlistCriteria SaveDefaultCriteria(int assignedToUnitWithinDays, int viewedWithinDays, int pinsExpireAfterDays);

        /// <summary>
        /// Persists changes to the user shortlist criteria.
        /// </summary>
        PatientShortlistCriteria SaveUserCriteria(Guid userId, int assignedToUnitWithinDays, int viewedWithinDays, int pinsExpireAfterDays, Guid[] units);

        /// <summary>
        /// Gets the units the user has selected to use as the basis for generating a shortlist.
        /// </summary>
        IReadOnlyList<PatientUnitFilter> GetUnitFilters(Guid userId);

        /// <summary>
        /// Deletes user criteria.
        /// </summary>
        void DeleteUserCriteria(Guid userId);

        /// <summary>
        /// Returns user shortlist data.
        /// If <paramref name="includeDeleted"/> is <c>true</c> then deleted records for this user and patient will be returned.
        /// If <paramref name="includeDeleted"/> is <c>false</c> then current record for this user and patient will be returned.
        /// </summary>
        StaffUserPatientShortlistPin GetPin(Guid staffUserId, Guid patientId, bool includeDeleted = false);

        /// <summary>
        /// Toggle pin
        /// </summary>
        StaffUserPatientShortlistPin TogglePin(Guid staffUserId, Guid patientId, bool pinned, DateTime? changedDateUtc = null);

        /// <summary>
        /// Deletes the all but the most recently changed active pin for each staff user and patient.
        /// </summary>
        void DeleteDuplicatePins();

        /// <summary>
        /// Deletes the all pins beyond their expiry date for their respective criteria.
        /// </summary>
        void DeleteExpiredPins();
    }
}
