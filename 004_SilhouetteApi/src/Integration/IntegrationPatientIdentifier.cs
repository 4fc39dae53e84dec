using System;

namespace Silhouette.Api.Integration
{
    /// <summary>
    /// A non-empty SilhouettePatientId is enough to identify the patient. Otherwise the identifier
    /// notes must cover every identifier attribute type.
    /// </summary>
    public class IntegrationPatientIdentifier
    {
        /// <summary>
        /// If the patient was created in Silhouette, provide the guid so it can be found easily, otherwise leave as null.
        /// </summary>
        public Guid? SilhouettePatientId { get; set; }

        private NoteFieldCollection patientIdentifierNotes = new NoteFieldCollection();

        public NoteFieldCollection PatientIdentifierNotes
        {
            get => patientIdentifierNotes;
            // Assigning null stores an empty collection, which fails validation when no id is
            // supplied.
            set => patientIdentifierNotes = value ?? new NoteFieldCollection();
        }
    }
}
