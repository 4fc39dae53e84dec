using System;
using System.Threading.Tasks;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Integration
{
    /// <summary>
    /// Patient changes coming in from hospital integration.
    /// </summary>
    public interface IIntegrationPatientService
    {
        /// <summary>
        /// Creates a Patient for integration processing.
        /// </summary>
        /// <param name="integrationPatient">
        /// The Patient to be created.
        /// </param>
        /// <returns>
        /// On Success: ID of Patient Created.
        /// </returns>        
        IOperationResult<Guid> CreatePatient(IntegrationPatient integrationPatient);

        /// <summary>
        /// Updates a Patient for integration processing.
        /// </summary>
        /// <param name="integrationPatient">
        /// The Patient to be updated.
        /// </param>
        /// <returns>
        /// On Success: ID of Patient Updated.
        /// </returns>        
        IOperationResult<Guid> UpdatePatient(IntegrationPatient integrationPatient);

        /// <summary>
        /// Deletes a Patient for integration processing.
        /// </summary>
        /// <param name="integrationPatient">
        /// The Patient to be deleted.
        /// </param>
        /// <returns>
        /// The outcome of the operation.
        /// </returns>
        Task<IOperationResult> DeletePatient(IntegrationPatient integrationPatient);

        /// <summary>
        /// Merges Patient for integration processing.
        /// </summary>
        /// <param name="mergePatients">
        /// The Patients to be merged.
        /// </param>
        /// <returns>
        /// On Success: ID of Patient Merged.
        /// </returns>
        Task<IOperationResult<Guid>> MergePatients(IntegrationMergePatients mergePatients);

        /// <summary>
        /// Get the Integration Patient by the Patient ID
        /// </summary>
        /// <param name="id">the Patient ID</param>
        IOperationResult<IntegrationPatient> Get(Guid id);
    }
}
