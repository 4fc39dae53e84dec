using Silhouette.Api.Integration;

namespace Silhouette.Api.Integration
{
    /// <summary>
    /// Holds the patient details note first, then the other active patient notes.
    /// </summary>
    public class IntegrationPatient : IntegrationModelBase {
        public IntegrationPatientNote[] PatientNotes { get; set; }  

        /// <summary>
        /// Identifies the patient a delete is for, as an encounter identifies its patient.
        /// </summary>
        public IntegrationPatientIdentifier PatientIdentifier { get; set; }
    }
}
