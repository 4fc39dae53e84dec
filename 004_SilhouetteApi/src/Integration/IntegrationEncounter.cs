namespace Silhouette.Api.Integration
{
    /// <summary>
    /// Encounter data for a patient. The notes are interpreted against the encounter definition at
    /// DefinitionVersion.
    /// </summary>
    public class IntegrationEncounter : IntegrationModelBase
    {
        /// <summary>
        /// Identifies the patient that this encounter belongs to. 
        /// </summary>
        public IntegrationPatientIdentifier PatientIdentifier { get; set; }

        /// <summary>
        /// The version of the encounter definition that was used to populate the notes.
        /// </summary>
        public int DefinitionVersion { get; set; }

        private NoteFieldCollection notes = new NoteFieldCollection();

        /// <inheritdoc />
        public NoteFieldCollection Notes
        {
            get => notes;
            // Assigning null stores an empty collection, so Notes is never null.
            set => notes = value ?? new NoteFieldCollection();
        }
    }
}
