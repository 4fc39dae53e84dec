using System;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Integration
{
    /// <summary>
    /// Encounter create and update for hospital integration.
    /// </summary>
    public interface IIntegrationEncounterService
    {
        /// <summary>
        /// Creates an Encounter for integration processing.
        /// </summary>
        /// <param name="integrationEncounter">
        /// The Encounter to be created.
        /// </param>
        /// <returns>
        /// On Success: ID of Encounter Created.
        /// </returns>        
        IOperationResult<Guid> CreateEncounter(IntegrationEncounter integrationEncounter);

        /// <summary>
        /// Updates an Encounter for integration processing.
        /// </summary>
        /// <param name="integrationEncounter">
        /// The Encounter to be updated.
        /// </param>
        /// <returns>
        /// On Success: ID of Encounter Updated.
        /// </returns>        
        IOperationResult<Guid> UpdateEncounter(IntegrationEncounter integrationEncounter);
        
    }
}
