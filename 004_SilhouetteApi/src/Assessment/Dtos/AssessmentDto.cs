/*
 * Data shapes for one assessment sent to or from the API, together with its linked orders and
 * signature. Implementing INoteCollectionDto lets it be passed to code that works on any note
 * collection, as PatientNotesDto also does.
 */
using Silhouette.Api.Note;
using NodaTime;
using System;

namespace Silhouette.Api.Assessment.Dtos
{
    public class AssessmentDto : INoteCollectionDto
    {
        public Guid? Id { get; set; }

        public OffsetDateTime Date { get; set; }

        public string TimeZoneId { get; set; }

        public Guid? WoundId { get; set; }

        public Guid PatientId { get; set; }

        /// <summary>
        /// TestAssessmentService reads each attribute type's value from here by AttributeTypeId,
        /// using only the first matching note.
        /// </summary>
        public NoteDto[] Notes { get; set; }

        public Guid AssessmentTypeId { get; set; }

        public int DefinitionVersion { get; set; }
        
        public string AssessmentTypeName { get; set; }

        public Guid? LastSavedAnatomyId { get; set; }
        
        public AssessmentLinkedOrderDto[] LinkedOrders { get; set; }

        public AssessmentSignatureDto Signature { get; set; }

        public Guid? CreatedInUnitId { get; set; }
    }

    public class AssessmentLinkedOrderDto
    {
        public Guid Id { get; set; }

        public string OrderId { get; set; }
    }

    public class AssessmentSignatureDto
    {
        public Guid Id { get; set; }

        public Guid AssessmentId { get; set; }

        public Guid UserId { get; set; }

        public string NameAndCredentials { get; set; }

        public OffsetDateTime SignedDate { get; set; }

        public bool IsDeleted { get; set; }
    }
}
