/*
 * Carries one message to API clients, including the definition version of its assessment type and
 * the notes built from its attributes.
 */
using Silhouette.Api.Note;
using Silhouette.DataAccess.DataTypes;
using System;

namespace Silhouette.Api.Message
{
    public class MessageDto
    {
        public Guid Id { get; set; }
        public int DefinitionVersion { get; set; }
        public string MessageId { get; set; }
        public DateTimeOffset Created { get; set; }
        public Guid? ReferenceId { get; set; }
        public string ReferenceDescription { get; set; }
        public string Summary { get; set; }
        public MessageStatus Status { get; set; }

        /// <summary>
        /// Starts empty, and the setter swaps null for an empty array, so Notes is never null.
        /// </summary>
        private NoteDto[] notes = Array.Empty<NoteDto>();
        public NoteDto[] Notes { get { return notes; } set { notes = value ?? new NoteDto[0]; } }
    }
}
