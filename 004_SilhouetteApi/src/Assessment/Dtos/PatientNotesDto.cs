using Silhouette.Api.Note;
using System;

namespace Silhouette.Api.Assessment.Dtos
{
    /// <summary>
    /// Represents a dto for patient notes that may have been created
    /// experimentally - information is not stored in the database
    /// </summary>
    public class PatientNotesDto : INoteCollectionDto
    {
        public Guid PatientId { get; set; }

        public NoteDto[] Notes { get; set; }

        public Guid AssessmentTypeId { get; set; }

        public int DefinitionVersion { get; set; }

        /// <summary>
        /// Always null, since these notes have no saved assessment identity.
        /// </summary>
        public Guid? Id => null;
    }
}
