/*
 * Carries one order over the API, combining the order's own fields with its encounter, the patient
 * taken from that encounter, a flag for linked assessments, and its notes.
 */
using System;
using NodaTime;
using Silhouette.Api.Note;
using Silhouette.DataAccess.DataTypes;

namespace Silhouette.Api.Order
{
    public class OrderDto
    {
        public Guid Id { get; set; }

        public int DefinitionVersion { get; set; }

        public string OrderId { get; set; }

        public Guid EncounterId { get; set; }

        public EncounterDto Encounter { get; set; }

        public Guid PatientId { get; set; }

        public string Description { get; set; }

        public OrderStatus Status { get; set; }
        
        public Instant ScheduledDateUtc { get; set; }

        public int? MaxAssessments { get; set; }

        public Guid? ExpectedAssessmentTypeId { get; set; }

        public bool HasAssessmentsLinked { get; set; }
        
        /// <summary>
        /// Notes is never null: it starts out empty, and assigning null, such as a JSON null,
        /// stores an empty array instead.
        /// </summary>
        private NoteDto[] notes = Array.Empty<NoteDto>();

        public NoteDto[] Notes
        {
            get => notes;
            set => notes = value ?? Array.Empty<NoteDto>();
        }
    }
}
