using System;
using System.Collections.Generic;
using NodaTime;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Storage contract for patient rows, including visibility-filtered searches and sync helpers.
    /// </summary>
    public interface IPatient_dataAccess : IDataAccessBase<Patient_rowdata>
    {
        /// <summary>
        /// Returns every patient that the signed-in user is allowed to see.
        /// </summary>
        List<Patient_rowdata> SelectAllVisibleToCurrentUser();

        /// <summary>
        /// Returns one page of visible patients matching a prefix, bounded by startRow and endRow.
        /// A null unitFilter applies no unit restriction, and dob narrows by date of birth only
        /// when it is given.
        /// </summary>
        List<Patient_rowdata> SelectAllVisibleToUser(string prefix, int startRow, int endRow,
                                                     SilhouetteUserInfo user,
                                                     bool applyShortlistFilter = false,
                                                     Guid[] unitFilter = null,
                                                     bool includeDeleted = false,
                                                     LocalDate? dob = null);

        /// <summary>
        /// Returns up to maxRows visible patients matching a prefix, skipping the given patient
        /// IDs. A null patientAccessStatus does not filter on access status.
        /// </summary>
        List<Patient_rowdata> SelectAllVisibleToUser(string prefix, Guid[] excludedPatientIds,
                                                     int maxRows, SilhouetteUserInfo user,
                                                     StaffUserPatientAccessStatus? patientAccessStatus = null);

        /// <summary>
        /// Returns true if any patient belongs to the given unit.
        /// </summary>
        bool ExistsInUnit(Guid unitId);

        /// <summary>
        /// Manually updates the patient server change date. 
        /// </summary>
        /// <remarks>
        /// This is required when data related to the patient is changed but not the patient. Ideally that data would use an update 
        /// trigger and this method would remain unused.
        /// 
        /// This method should be used judiciously as it causes conflicts during sync for other staff users when they
        /// have also made changes to a patient. This means that if a user adds a reminder it may conflict with the
        /// master log, for example.
        /// </remarks>
        void TouchPatientServerChangeDate(Guid patientId);

        /// <summary>
        /// Returns a complete list of patient IDs.
        /// </summary>
        IReadOnlyList<Guid> SelectPatientIds();

        /// <summary>
        /// Returns the target patient Id when the given patient merged with another patient.
        /// </summary>
        Guid? FindMergedPatientTargetPatientId(Guid patientId);

        /// <summary>
        /// Returns a list of patients who have placed an order for the given user and for the given
        /// order status that were placed on or before the specified date.
        /// </summary>
        IReadOnlyList<Patient_rowdata> SelectPatientsWithOrders(SilhouetteUserInfo user, OrderStatus status, DateTime to);

        /// <summary>
        /// Returns a list of patients who have been accessed since the provided date.
        /// </summary>
        IReadOnlyList<Guid> SelectPatientsAccessedSinceDate(Guid deviceId, Instant minDate);

        /// <summary>
        /// Returns the guids of patients with at least one assessment or series activity for the given
        /// assessment type. These are visible to the provided user if shortlist filtering is enabled / applied.
        /// </summary>
        IReadOnlyList<Guid> SelectPatientIdsWithAssessmentsForAssessmentType(Guid assessmentTypeId,
                                                                             SilhouetteUserInfo user,
                                                                             bool applyShortlistFilter);

        /// <summary>
        /// Returns the patients in a unit, including soft-deleted ones only when includeDeleted is
        /// true.
        /// </summary>
        List<Patient_rowdata> SelectByUnit(Guid unitId, bool includeDeleted);

        /// <summary>
        /// Find patients with a certain value for a given attribute type
        /// </summary>
        /// <param name="excludedPatientId">Patient to exclude (can be null).</param>
        /// <returns>The list of matching patients.</returns>
        List<Patient_rowdata> FindPatientsWithValueForAttributeTypeKey(Guid attributeTypeKey, string value, Guid? excludedPatientId);
    }
}
