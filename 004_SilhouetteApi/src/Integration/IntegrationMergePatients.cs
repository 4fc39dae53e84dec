namespace Silhouette.Api.Integration
{
    /// <summary>
    /// Both identifiers are validated like any patient identifier: a non-empty Guid, or a complete
    /// set of identifier notes.
    /// </summary>
    public class IntegrationMergePatients : IntegrationModelBase
    {
        /// <summary>
        /// The details used to identify the source patient. The patient we are merging data out of.
        /// </summary>
        public IntegrationPatientIdentifier SourcePatientIdentifier { get; set; }

        /// <summary>
        /// The details used to identify the target patient. The patient we are merging data in to.
        /// </summary>
        public IntegrationPatientIdentifier TargetPatientIdentifier { get; set; }
    }
}
