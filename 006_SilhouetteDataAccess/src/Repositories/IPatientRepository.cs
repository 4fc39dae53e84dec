using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;

using Silhouette.Shared.Security;
using Silhouette.Shared.Settings;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Repository contract for patients: reads, saves, deletes, merges and access codes.
    /// </summary>
    public interface IPatientRepository
    {
        /// <summary>
        /// Reports whether any patient belongs to the unit.
        /// </summary>
        bool ExistsInUnit(Guid unitId);

        /// <summary>
        /// Returns a patient by id
        /// </summary>
        Patient Get(Guid id, bool includeDeleted = false);

        /// <summary>
        /// Selects all patient ids in the database, including records that have been deleted.
        /// </summary>
        IReadOnlyList<Guid> SelectAllIds();
        
        /// <summary>
        /// Deletes the given patient and logs the action to the audit log using the given action id.
        /// </summary>
        Task Delete(Guid patientId, Guid auditLogActionId);

        /// <summary>
        /// logChanges controls whether the changes made by this save are logged.
        /// </summary>
        void Save(Patient patient, bool logChanges);

        /// <summary>
        /// Returns the deleted state of an object, and what versions it has.
        /// </summary>
        /// <param name="id">the patient object identity</param>
        DomainObjectStatusResult GetObjectStatus(Guid id);

        /// <summary>
        /// Finds all non deleted patients for a given attribute type key and value.
        /// </summary>
        List<Patient> FindPatientsWithValueForAttributeTypeKey(Guid attributeTypeKey, string value);
        
        /// <summary>
        /// Merges patient B attributes into patient A. 
        /// Moves assessments, images, shortlist pins and encounters from patient B to patient A.
        /// Logs messages and integration events for patient B so that integration can happen.
        /// Deletes patient B and all attributes as well as orders belonging to patient B.
        /// Only moves orders if the target patient has no orders.
        /// </summary>
        Task Merge(Patient source, Patient target, Guid auditLogActionId);

        /// <summary>
        /// Returns the ids of patients that have assessments of this type; applyShortlistFilter
        /// defaults to false, so results are limited by the user's shortlist only when asked.
        /// </summary>
        IReadOnlyList<Guid> GetPatientsWithAssessmentsForAssessmentType(Guid assessmentTypeId, SilhouetteUserInfo user, bool applyShortlistFilter = false);

        /// <summary>
        /// Generates and populates the access code for the given patient.
        /// </summary>
        /// <param name="id">the patient that requires the access code</param>
        /// <returns>the access code or blank if the patient was already logged in</returns>
        string GenerateAccessCode(Guid id);

        /// <summary>
        /// Gets a list of <see cref="Patient"/>'s for the accessing user.
        /// The list is populated with day attributes require for housekeeping filters.
        /// </summary>
        /// <param name="patientAccessStatus">include patients with a specific access status.</param>
        /// <returns>the filtered list of patients.</returns>
        List<Patient> GetPatientsForHomeUser(SilhouetteUserInfo user, StaffUserPatientAccessStatus? patientAccessStatus, string prefix = null);

        /// <summary>
        /// Returns patients that belong to the given unit.
        /// </summary>
        List<Patient> GetByUnit(Guid unitId, bool includeDeleted = false);
    }
}
