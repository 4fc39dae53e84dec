using System;
using System.Collections.Generic;
using Silhouette.Api.Assessment.Dtos;

namespace Silhouette.Api.Patient
{
    /// <summary>
    /// Queries all notes for patient and all their wounds and assessments
    /// </summary>
    public interface IPatientNotesQueryService
    {
        /// <summary>
        /// Notes for a patient and for every wound and assessment they have.
        /// </summary>
        IReadOnlyCollection<PatientNotesDto> GetAllNotes(Guid patientId);
    }
}
