using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using NodaTime;
using Silhouette.Common.Util;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Repository for patient lookup, deletion, merging, status and access codes. The deletes and
    /// merges run through stored procedures.
    /// </summary>
    public class PatientRepository : IPatientRepository
    {
        /// <summary>
        /// Determines if the given unit has any patients.
        /// Check this function before deleting a unit
        /// </summary>
        /// <param name="unitId">Unit ID</param>
        /// <returns>True if the given unit has any patients</returns>
        public bool ExistsInUnit(Guid unitId)
        {
            if (unitId == Guid.Empty)
            {
                // The empty unit Guid is rejected, which means the check cannot accidentally
                // succeed for an unset ID.
                throw new ArgumentNullException("unitId");
            }

            return Patient.ExistsInUnit(unitId);
        }

        public Patient Get(Guid id, bool includeDeleted = false)
        {
            if (id == Guid.Empty)
            {
                throw new ArgumentException("A patient ID is required");
            }

            Patient patient = Patient.Load(id, includeDeleted);

            return patient;
        }

        public IReadOnlyList<Guid> SelectAllIds()
        {
            return Database.Instance.Patient.SelectPatientIds();
        }

        /// <summary>
        /// Deletes patient and associated objects (encounters, orders, assessments).
        /// </summary>
        /// <param name="patientId">
        /// The patient Id.
        /// </param>
        /// <param name="auditLogActionId">
        /// The audit log action Id.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        /// <exception cref="ArgumentException">
        /// Unknown patient.
        /// </exception>
        public async Task Delete(Guid patientId, Guid auditLogActionId)
        {
            // Deleted patients are included in the load, so a repeated delete returns without
            // error. Only an ID that was never known throws.
            Patient patient = Get(patientId, true);
            if (patient == null)
            {
                throw new ArgumentException(String.Format("Unknown patient id '{0}'", patientId));    
            }
            
            if (patient.IsDeleted)
            {
                return;
            }
            
            using (SqlCommand command = new SqlCommand())
            {
                // The stored procedure deletes the patient together with the associated records,
                // which can take longer than the default timeout.
                command.CommandTimeout = 120; //// seconds
                command.CommandText = "sp_deletePatient";
                command.CommandType = CommandType.StoredProcedure;

                command.AddParameterWithValue("@patientId", DbType.Guid, patientId);
                command.AddParameterWithValue("@auditLogActionId", DbType.Guid, auditLogActionId);

                await Database.Instance.ExecuteNonQueryAsync(command);
            }
        }

        public void Save(Patient patient, bool logChanges)
        {
            patient.Save(logChanges);
        }

        /// <summary>
        /// Determine the specified patient's status
        /// </summary>
        /// <param name="id">The patient's id.</param>
        /// <returns>Results of determining patient's object status.</returns>
        public DomainObjectStatusResult GetObjectStatus(Guid id)
        {
            var status = Database.Instance.Patient.GetObjectStatus(id);
            // Only an inactive patient is checked for a merge. If a merge target is found, the
            // status is reported as Merged along with the target's ID.
            if (status == DomainObjectStatus.Inactive)
            {
                var mergedPatientTargetPatientId = Patient.FindMergedPatientTargetPatientId(id);
                if (mergedPatientTargetPatientId != null)
                {
                    return new DomainObjectStatusResult(DomainObjectStatus.Merged, mergedPatientTargetPatientId);
                }
            }

            // For any other status, or for an inactive patient with no merge target, the status is
            // returned as-is with no target ID.
            return new DomainObjectStatusResult(status, null);
        }

        /// <summary>
        /// find any active patients that have an attribute that matches the given value and key data
        /// </summary>
        /// <param name="attributeTypeKey">attributeTypeKey</param>
        /// <param name="value">value</param>
        /// <returns>
        /// list of matching patients
        /// </returns>
        public List<Patient> FindPatientsWithValueForAttributeTypeKey(Guid attributeTypeKey, string value)
        {
            // The third argument is always null here.
            return Patient.FindPatientsWithValueForAttributeTypeKey(attributeTypeKey, value, null);
        }

        /// <summary>
        /// Merge the source patient to the target patient.
        /// </summary>
        /// <param name="source">
        /// The source patient. This patient will be inactivated and set as merged.
        /// </param>
        /// <param name="target">
        /// The target patient, can be an already active patient or a newly created copy of the source patient
        /// </param>
        /// <param name="auditLogActionId">
        /// The audit log action id.
        /// </param>
        /// <returns>
        ///  a task object
        /// </returns>
        public async Task Merge(Patient source, Patient target, Guid auditLogActionId)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            // A patient cannot be merged into itself, and neither patient may be deleted. These
            // checks use the objects as passed in, which the database may have changed since they
            // were loaded.
            if (source.Id == target.Id)
            {
                throw new InvalidOperationException("The source patient cannot be the same as the target patient.");
            }

            if (source.IsDeleted)
            {
                throw new InvalidOperationException("The source patient is deleted.");
            }

            if (target.IsDeleted)
            {
                throw new InvalidOperationException("The target patient is deleted.");
            }

            using (SqlCommand command = new SqlCommand())
            {
                command.CommandTimeout = 120; // seconds
                command.CommandText = "sp_mergePatients";
                command.CommandType = CommandType.StoredProcedure;

                command.AddParameterWithValue("@sourcePatientId", DbType.Guid, source.Id);
                command.AddParameterWithValue("@targetPatientId", DbType.Guid, target.Id);
                command.AddParameterWithValue("@auditLogActionId", DbType.Guid, auditLogActionId);
                // The change date comes from SystemTime.UtcNow so that every merge carries a
                // single UTC timestamp taken in this process, not in the database.
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, SystemTime.UtcNow());

                await Database.Instance.ExecuteNonQueryAsync(command);
            }
        }

        /// <summary>
        /// Gets IDs of all Patients that have a Completed assessment of the given assessment type
        /// </summary>
        /// <param name="assessmentTypeId">Assessment type ID</param>
        /// <param name="user">The user who is requesting the data</param>
        /// <param name="applyShortlistFilter">If results should be filtered by user's shortlist</param>
        /// <returns>
        /// The IDs of the matching patients.
        /// </returns>
        public IReadOnlyList<Guid> GetPatientsWithAssessmentsForAssessmentType(Guid assessmentTypeId, SilhouetteUserInfo user, bool applyShortlistFilter = false)
        {
            return Patient.SelectPatientIdsWithAssessmentsForAssessmentType(assessmentTypeId, user, applyShortlistFilter);
        }

        /// <summary>
        /// Generates Patient Access Code for Home User
        /// </summary>
        /// <param name="id">Id of a Patient</param>
        /// <returns>Patient Access Code that was set</returns>
        public string GenerateAccessCode(Guid id)
        {
            // Deleted patients are excluded, so a deleted patient is reported as unknown.
            var patient = Get(id, false);
            if (patient == null)
            {
                throw new ArgumentException(String.Format("Unknown patient id '{0}'", id));
            }

            // A new code replaces any existing one and is saved straight away. Only the newest
            // code is kept.
            patient.AccessCode = Patient.GenerateAccessCode(Guid.NewGuid());
            patient.Save();
            return patient.AccessCode;
        }

        public List<Patient> GetPatientsForHomeUser(SilhouetteUserInfo user, StaffUserPatientAccessStatus? patientAccessStatus = null, string prefix = null)
        {
            return Patient.SelectForHomeUser(user, patientAccessStatus, prefix);
        }

        public List<Patient> GetByUnit(Guid unitId, bool includeDeleted = false)
        {
            return Patient.SelectByUnit(unitId, includeDeleted);
        }
    }
}
