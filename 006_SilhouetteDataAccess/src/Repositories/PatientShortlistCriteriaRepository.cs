/*
 * Reads and saves patient shortlist criteria: one default record and one record per user, plus
 * each user's unit filter rows and staff pin rows. The save methods load the existing record and
 * overwrite its three day counts, or create a record when none is found, then save it.
 * SaveUserCriteria and DeleteUserCriteria change the criteria and the unit filter rows inside one
 * ReadCommitted transaction. TogglePin writes only when the requested state differs from the
 * stored one and the caller's timestamp is not older than the server's. Expired pins are
 * soft-deleted by a single SQL update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Repositories
{
    public class PatientShortlistCriteriaRepository : IPatientShortlistCriteriaRepository
    {
        public PatientShortlistCriteria GetDefaultCriteria()
        {
            return PatientShortlistCriteria.GetDefaultFilter();
        }

        public PatientShortlistCriteria GetUserCriteria(Guid userId)
        {
            return PatientShortlistCriteria.GetUserFilter(userId);
        }

        public PatientShortlistCriteria SaveDefaultCriteria(int assignedToUnitWithinDays, int viewedWithinDays, int pinsExpireAfterDays)
        {
            // A null result means no default record exists yet, so one is created with the given
            // values instead of being updated.
            PatientShortlistCriteria filter = GetDefaultCriteria();
            if (filter == null)
            {
                filter = PatientShortlistCriteria.CreateNew(assignedToUnitWithinDays, viewedWithinDays, pinsExpireAfterDays);
            }
            else
            {
                filter.AssignedToUnitWithinDays = assignedToUnitWithinDays;
                filter.PinsExpireAfterDays = pinsExpireAfterDays;
                filter.ViewedWithinDays = viewedWithinDays;
            }
            // Save runs for both the new and the updated record.
            filter.Save();
            return filter;
        }

        public PatientShortlistCriteria SaveUserCriteria(Guid userId, int assignedToUnitWithinDays, int viewedWithinDays, int pinsExpireAfterDays, Guid[] units)
        {
            PatientShortlistCriteria filter = GetUserCriteria(userId);
            if (filter == null)
            {
                filter = PatientShortlistCriteria.CreateNew(assignedToUnitWithinDays, viewedWithinDays, pinsExpireAfterDays, userId);
            }
            else
            {
                filter.AssignedToUnitWithinDays = assignedToUnitWithinDays;
                filter.ViewedWithinDays = viewedWithinDays;
                filter.PinsExpireAfterDays = pinsExpireAfterDays;
            }
            // Commit is reached only after the criteria save and every unit row change succeed.
            using (DatabaseTransaction transaction = new DatabaseTransaction(System.Data.IsolationLevel.ReadCommitted))
            {
                filter.Save();

                // The stored rows are brought in line with units. Example: stored {A,B} and units
                // {B,C} delete A, create C and leave B untouched. units must not be null, because
                // the lazy Where would throw when the loop enumerates it.
                IReadOnlyList<PatientUnitFilter> unitFilters = GetUnitFilters(userId);

                // remove extra rows
                IEnumerable<PatientUnitFilter> rowsToDelete = unitFilters.Where(unit => !units.Contains(unit.UnitId));
                foreach (PatientUnitFilter unit in rowsToDelete)
                {
                    unit.Delete();
                }

                // create missing rows
                Guid[] existingUnits = unitFilters.Select(unit => unit.UnitId).ToArray();
                // An id that appears twice in units and is not stored yet gives one new row for
                // each occurrence.
                Guid[] newUnits = units.Where(id => !existingUnits.Contains(id)).ToArray();
                foreach (Guid unitId in newUnits)
                {
                    var unitFilter = PatientUnitFilter.CreateNew(userId, unitId);
                    unitFilter.Save();
                }

                transaction.Commit();
            }
            return filter;
        }

        public IReadOnlyList<PatientUnitFilter> GetUnitFilters(Guid userId)
        {
            // Each raw row for the user is wrapped by PatientUnitFilter.Load, and the result is
            // materialized into a list.
            return Database.Instance.PatientUnitFilter.GetByUser(userId).Select(PatientUnitFilter.Load).ToList();
        }

        public void DeleteUserCriteria(Guid userId)
        {
            // Unit rows are deleted before the criteria record. The null-conditional call lets a
            // user who has unit rows but no criteria still be cleared.
            using (var transaction = new DatabaseTransaction(System.Data.IsolationLevel.ReadCommitted))
            {
                var unitFilters = GetUnitFilters(userId);
                foreach (PatientUnitFilter unitFilter in unitFilters)
                {
                    unitFilter.Delete();
                }
                var criteria = GetUserCriteria(userId);
                criteria?.Delete();
                transaction.Commit();
            }
        }

        public StaffUserPatientShortlistPin GetPin(Guid staffUserId, Guid patientId, bool includeDeleted = false)
        {
            var row = Database.Instance.StaffUserPatientShortlistPin.SelectByUserAndPatient(staffUserId, patientId, includeDeleted: includeDeleted);
            return StaffUserPatientShortlistPin.Load(row);
        }

        /// <summary>
        /// When changedDateUtc is given, the lookup includes soft-deleted pins so that their server
        /// change date can be compared with it.
        /// </summary>
        public StaffUserPatientShortlistPin TogglePin(Guid staffUserId, Guid patientId, bool pinned, DateTime? changedDateUtc = null)
        {
            // only patch records if the data strictly did not change
            StaffUserPatientShortlistPin pin = GetPin(staffUserId, patientId, includeDeleted: changedDateUtc != null);
            // A missing pin counts as unpinned. The flag is true when the stored state already
            // equals the request, for example a live pin with pinned true, or no pin with pinned
            // false. In that case the pin is returned unsaved.
            bool pinWasChanged = (pin?.IsDeleted ?? true) != pinned;
            // If the server changed the pin after the caller's timestamp, the caller's view is
            // stale and nothing is written.
            bool itemIsInConflict = changedDateUtc != null && pin != null && pin.Row.serverChangeDate > NodaTime.Instant.FromDateTimeUtc(changedDateUtc.Value);
            if (pinWasChanged || itemIsInConflict)
            {
                return pin;
            }

            if (pin == null)
            {
                pin = StaffUserPatientShortlistPin.CreateNew(staffUserId, patientId);
            }
            else
            {
                // A pin is unpinned by soft-deleting it and re-pinned by clearing IsDeleted.
                pin.IsDeleted = !pinned;
            }
            pin.Save();
            return pin;
        }

        public void DeleteDuplicatePins()
        {
            // ToArray loads every duplicate before the loop hard-deletes them.
            StaffUserPatientShortlistPin[] pins = Database.Instance.StaffUserPatientShortlistPin.SelectDuplicates().Select(StaffUserPatientShortlistPin.Load).ToArray();
            foreach (var pin in pins)
            {
                pin.Delete(hardDelete: true);
            }
        }

        public void DeleteExpiredPins()
        {
            // A user's own criteria take precedence. The default row (null staffUserFk) applies
            // only when the user has none, and pins of users covered by neither are left alone.
            // With pinsExpireAfterDays 7, a pin last changed 8 days ago is flagged deleted and its
            // serverChangeDate is set to now.
            Database.Instance.ExecuteScript(@"
        UPDATE  pin
        SET     isDeleted = 1,
                serverChangeDate = GETUTCDATE()
        FROM    dbo.StaffUserPatientShortlistPin pin
                LEFT JOIN dbo.PatientShortlistCriteria u ON pin.staffUserFk = u.staffUserFk AND u.isDeleted = 0
                LEFT JOIN dbo.PatientShortlistCriteria d ON u.id IS NULL AND d.staffUserFk IS NULL AND d.isDeleted = 0
        WHERE   pin.isDeleted = 0
                AND ( u.id IS NOT NULL OR d.id IS NOT NULL )
                AND pin.serverChangeDate < DATEADD(DAY, -COALESCE(u.pinsExpireAfterDays, d.pinsExpireAfterDays), GETUTCDATE())");
        }
    }
}
