using System;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Integration
{
    /// <summary>
    /// Message creation for hospital integration.
    /// </summary>
    public interface IIntegrationMessageService
    {
        /// <summary>
        /// Creates a Message for integration processing.
        /// </summary>
        /// <param name="integrationMessage">
        /// The Message to be created.
        /// </param>
        /// <returns>
        /// On Success: ID of Message Created.
        /// </returns>
        IOperationResult<Guid?> CreateMessage(IntegrationMessage integrationMessage);
    }
}
