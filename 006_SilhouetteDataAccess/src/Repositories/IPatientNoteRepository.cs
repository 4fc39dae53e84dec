/*
 * Declares patient note access: lookup by patient, optionally narrowed by assessment type,
 * creation, and reading a note's attributes.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    public interface IPatientNoteRepository
    {
        PatientNote GetByPatientAndAssessmentType(Guid patientId, Guid assessmentTypeId);
        
        IReadOnlyList<PatientAttribute> GetPatientAttributes(Guid patientNoteId);
        
        /// <summary>
        /// Creation takes an assessment type version id, while the lookup takes an assessment type
        /// id.
        /// </summary>
        PatientNote CreatePatientNote(Guid patientId, Guid assessmentTypeVersionId);
        
        IReadOnlyList<PatientNote> GetByPatient(Guid patientId);
    }
}
