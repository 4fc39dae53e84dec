using System;
using System.Threading.Tasks;
using Silhouette.Api.Image.Dtos;
using Silhouette.Api.Patient.Dtos;
using Silhouette.Api.Wound.Dto;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.Shared.Security;
using System.Collections.Generic;
using NodaTime;
using Silhouette.Api.Assessment.Dtos;

namespace Silhouette.Api.Patient
{
    /// <summary>
    /// Patient Service Definition
    /// </summary>
    public interface IPatientService
    {
        /// <summary>
        /// Gets a list of patients for currently logged in user (taking into account user type)
        /// </summary>
        /// <returns>An array of Patient DTO's</returns>
        PatientBubbleDto[] PatientList(PageRows pageRows, string query, SilhouetteUserInfo user, bool applyShortlistFilter = false, bool loadWounds = false, IEnumerable<Guid> units = null, LocalDate? dob = null);

        /// <summary>
        /// Deletes a Patient
        /// </summary>
        /// <param name="patientId">The id of the patient to delete</param>
        /// <returns>The outcome of the operation</returns>
        Task<IOperationResult> DeletePatient(Guid patientId, string reason);

        /// <summary>
        /// Creates a new Patient
        /// </summary>
        /// <param name="patientNote">The Patient Note to create</param>
        /// <returns>The outcome of the operation</returns>
        IOperationResult<Guid> Create(PatientNotesDto patientNote);
        
        /// <summary>
        /// Updates an existing Patient
        /// </summary>
        /// <param name="patientNote">The Patient Note to update</param>
        /// <returns>The outcome of the operation</returns>
        IOperationResult<Guid> Update(PatientNotesDto patientNote);

        /// <summary>
        /// Gets all Wounds associated with a Patient.
        /// </summary>
        /// <param name="patientId">The Patient's ID.</param>
        /// <returns> Array of WoundDto's </returns>
        WoundDto[] GetAllWounds(Guid patientId);

        /// <summary>
        /// Gets all Wounds associated with a Patient for export.
        /// </summary>
        /// <param name="patientId">The Patient's ID.</param>
        /// <returns> Array of WoundDto's </returns>
        WoundCreateDto[] GetAllWoundsForExport(Guid patientId);

        /// <summary>
        /// Gets all Images associated with a Patient, even those not in a wound or assessment series.
        /// </summary>
        /// <param name="patientId">The Patient's ID</param>
        /// <returns> Array of ImageDto's </returns>
        ImageDto[] GetAllRawImages(Guid patientId);

        /// <summary>
        /// Merges patients as the request sets out; returns the id of the patient that remains.
        /// </summary>
        Task<IOperationResult<Guid>> MergePatients(MergePatientRequest request);

        /// <summary>
        /// Reads the stored access code; GenerateAccessCode creates a new one.
        /// </summary>
        string GetAccessCode(Guid patientId);

        /// <summary>
        /// Makes an access code for the patient and returns it.
        /// </summary>
        IOperationResult<string> GenerateAccessCode(Guid id);
        /// <summary>
        /// Patients for a home user, filtered by access status; a null query applies no text
        /// filter.
        /// </summary>
        IOperationResult<PatientBubbleDto[]> GetPatientsForHomeUser(SilhouetteUserInfo user, StaffUserPatientAccessStatus accessStatus, string query = null);
        
        /// <summary>
        /// Gets a pending access patient for a given home user, this is the response to <see cref="RequestPatientAccessResponse" />
        /// </summary>
        /// <param name="homeUserId">The id of the home user</param>
        /// <param name="patientId">The id of the patient</param>
        /// <returns>The pending access patients</returns>
        IOperationResult<PatientBubbleDto> GetPendingAccessPatientForHomeUser(Guid homeUserId, Guid patientId);

        /// <summary>
        /// Creates a <see cref="StaffUserPatientAccessStatus.Pending" /> request for the given home user and patient
        /// </summary>
        /// <param name="homeUserId">The id of the home user requesting access</param>
        /// <param name="patientId">The id of the patient</param>
        /// <param name="accessCode">The patients access code</param>
        /// <returns>The operation result</returns>
        IOperationResult<RequestPatientAccessResponse> RequestPatientAccess(Guid homeUserId, Guid patientId, string accessCode);
        /// <summary>
        /// Saves the patient and its notes together in one call.
        /// </summary>
        void SavePatientAndNotes(DataAccess.Domain.Patient patient, IReadOnlyList<PatientNotesDto> patientNotes);
    }
}
