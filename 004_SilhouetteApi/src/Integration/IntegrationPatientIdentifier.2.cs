/*
 * Patient identifier with an optional Silhouette id and a note collection. The setter replaces
 * null with an empty collection, so PatientIdentifierNotes never returns null.
 */
using System;

namespace Silhouette.Api.Integration
{
    public class IntegrationPatientIdentifier
    {
        private NoteFieldCollection patientIdentifierNotes = new NoteFieldCollection();

        public Guid? SilhouettePatientId { get; set; }

        public NoteFieldCollection PatientIdentifierNotes
        {
            get { return this.patientIdentifierNotes; }
            set { this.patientIdentifierNotes = value ?? new NoteFieldCollection(); }
        }
    }
}
