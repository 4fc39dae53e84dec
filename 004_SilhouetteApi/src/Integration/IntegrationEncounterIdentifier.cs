using System;

namespace Silhouette.Api.Integration
{
    /// <summary>
    /// Contains the information used to identify an encounter either by Guid or a collection of notes
    /// </summary>
    public class IntegrationEncounterIdentifier
    {
        /// <summary>
        /// If the encounter was created in Silhouette, provide the guid so it can be found easily, otherwise leave as null.
        /// </summary>
        public Guid? SilhouetteEncounterId { get; set; }

        /// <summary>
        /// These notes are only consulted when no usable SilhouetteEncounterId is given; then every
        /// identifier attribute needs a non-blank value.
        /// </summary>
        private NoteFieldCollection encounterIdentifierNotes = new NoteFieldCollection();

        public NoteFieldCollection EncounterIdentifierNotes
        {
            get => encounterIdentifierNotes;
            // A null assignment becomes an empty collection, which fails validation when no id is
            // supplied.
            set => encounterIdentifierNotes = value ?? new NoteFieldCollection();
        }
    }
}
