using System;

namespace Silhouette.Api.Integration
{
    /// <summary>
    /// Message shown in the inbox. The notes are read against the definition at DefinitionVersion;
    /// patient and assessment links are optional.
    /// </summary>
    public class IntegrationMessage : IntegrationModelBase
    {
        private NoteFieldCollection notes = new NoteFieldCollection();

        public string MessageId { get; set; } = string.Empty;
        /// <summary>
        /// Defines the title of an integration message which will be displayed on the inbox dashboard.
        /// </summary>
        public string Summary { get; set; } = string.Empty;

        public int DefinitionVersion { get; set; }

        public Guid? PatientId { get; set; }

        public Guid? AssessmentId { get; set; }

        /// <inheritdoc />
        public NoteFieldCollection Notes
        {
            get => notes;
            // Assigning null stores an empty collection, so Notes is never null.
            set => notes = value ?? new NoteFieldCollection();
        }
    }
}
