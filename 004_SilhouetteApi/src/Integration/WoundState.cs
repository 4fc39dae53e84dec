/*
 * Holds a wound state's id, offset date, time zone id and notes for the assessment XML.
 */
using NodaTime;
using System;

namespace Silhouette.Api.Integration
{
    public class WoundState
    {
        public Guid Id { get; set; }

        public OffsetDateTime Date { get; set; }

        public string TimeZoneId { get; set; } = string.Empty;

        private NoteFieldCollection notes = new NoteFieldCollection();

        public NoteFieldCollection Notes
        {
            get => notes;
            // Assigning null stores an empty collection, so Notes is never null.
            set => notes = value ?? new NoteFieldCollection();
        }
    }
}
