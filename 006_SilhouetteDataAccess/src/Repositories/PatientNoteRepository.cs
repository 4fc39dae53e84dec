namespace Silhouette.DataAccess.Repositories
{
    using System;
    using System.Collections.Generic;

    using Silhouette.DataAccess.Domain;

    /// <summary>
    /// A repository for <see cref="PatientNote"/>.
    /// </summary>
    public class PatientNoteRepository : IPatientNoteRepository
    {
        /// <summary>
        /// Get the patient note for the patient for the assessment type.
        /// </summary>
        /// <param name="patientId">
        /// The unique patient key.
        /// </param>
        /// <param name="assessmentTypeId">
        /// The assessment type key.
        /// </param>
        /// <returns>
        /// The <see cref="PatientNote"/>.
        /// </returns>
        public PatientNote GetByPatientAndAssessmentType(Guid patientId, Guid assessmentTypeId)
        {
            PatientNote patientNote = PatientNote.SelectByPatientAndAssessmentType(
                patientId,
                assessmentTypeId);

            return patientNote;
        }

        /// <summary>
        /// Get all patient notes for the patient.
        /// </summary>
        /// <param name="patientId">
        /// The unique patient key.
        /// </param>
        /// <returns>
        /// The <see cref="IReadOnlyList{PatientNote}"/>.
        /// </returns>
        public IReadOnlyList<PatientNote> GetByPatient(Guid patientId)
        {
            IReadOnlyList<PatientNote> patientNotes = PatientNote.SelectByPatient(
                patientId);

            return patientNotes;
        }

        /// <summary>
        /// Get all patient attributes for the patient note.
        /// </summary>
        /// <param name="patientNoteId">
        /// The unique patient note key.
        /// </param>
        /// <returns>
        /// The <see cref="IReadOnlyList{PatientAttribute}"/>.
        /// </returns>
        public IReadOnlyList<PatientAttribute> GetPatientAttributes(Guid patientNoteId)
        {
            IReadOnlyList<PatientAttribute> patientAttributes = PatientAttribute.SelectByPatientNote(
                patientNoteId);

            return patientAttributes;
        }

        /// <summary>
        /// Create new patient note.
        /// </summary>
        /// <param name="patientId">
        /// The unique patient key.
        /// </param>
        /// <param name="assessmentTypeVersionId">
        /// The unique assessment type version key.
        /// </param>
        /// <returns>
        /// The <see cref="PatientNote"/>.
        /// </returns>
        public PatientNote CreatePatientNote(
            Guid patientId,
            Guid assessmentTypeVersionId)
        {
            var note = PatientNote.CreateNew(
                patientId,
                assessmentTypeVersionId);
            // The note is read back by Id after it is saved, so the caller gets the stored row
            // rather than the object built in memory.
            note.Save();

            // If the row cannot be loaded after saving, the caller receives whatever
            // PatientNote.Load returns for a missing Id.
            return PatientNote.Load(note.Id);
        }
    }
}
