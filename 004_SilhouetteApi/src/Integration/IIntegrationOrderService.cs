using System;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Integration
{
    /// <summary>
    /// Order create and update for hospital integration.
    /// </summary>
    public interface IIntegrationOrderService
    {
        /// <summary>
        /// Creates a Order for integration processing.
        /// </summary>
        /// <param name="integrationOrder">
        /// The Order to be created.
        /// </param>
        /// <returns>
        /// On Success: ID of Order Created.
        /// </returns>        
        IOperationResult<Guid> CreateOrder(IntegrationOrder integrationOrder);
        
        /// <summary>
        /// Updates an Order for integration processing.
        /// </summary>
        /// <param name="integrationOrder">
        /// The Order to be updated.
        /// </param>
        /// <returns>
        /// On Success: ID of Order Updated.
        /// </returns>        
        IOperationResult<Guid> UpdateOrder(IntegrationOrder integrationOrder);
    }
}
