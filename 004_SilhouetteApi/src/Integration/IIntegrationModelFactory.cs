using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Integration
{
    /// <summary>
    /// The category type for integration
    /// </summary>
    public enum IntegrationType
    {
        /// <summary>
        /// Which kind of record an integration message is about.
        /// </summary>
        Patient,
        Encounter,
        Order,
        MergePatients,
        Assessment,
        Message
    }

    /// <summary>
    /// Defines a factory to create integration models based on the current integration version
    /// </summary>
    public interface IIntegrationModelFactory
    {
        /// <summary>
        /// Assessment models depend on the assessment type version, not on a version number.
        /// </summary>
        IntegrationAssessment CreateAssessment(AssessmentTypeVersion assessmentTypeVersion);
        /// <summary>
        /// Takes no version, unlike the other create methods.
        /// </summary>
        IntegrationMergePatients CreateMergePatients();
        /// <summary>
        /// Each of these builds the model for the given definition version.
        /// </summary>
        IntegrationEncounter CreateEncounter(int definitionVersion);
        IntegrationOrder CreateOrder(int definitionVersion);
        IntegrationMessage CreateMessage(int definitionVersion);
        IntegrationPatient CreatePatient(int definitionVersion);
    }
}
