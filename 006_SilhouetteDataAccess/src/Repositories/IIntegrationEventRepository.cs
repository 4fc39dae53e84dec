using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Repository contract for integration events queued from system events.
    /// </summary>
    public interface IIntegrationEventRepository
    {
        /// <summary>
        /// Creates an integration event entry.
        /// </summary>
        IntegrationEvent Create(Guid systemEventId, string eventData, SilhouetteSystemEvent eventType);

        /// <summary>
        /// Purges events older than the minimum age in batches of the given size and returns an int
        /// count.
        /// </summary>
        int PurgeIntegrationEvents(int minimumAgeInDays, int batchSize);

        /// <summary>
        /// Returns at most fetch events with the given status; cutOff is optional and adds a date
        /// bound.
        /// </summary>
        IReadOnlyList<IntegrationEvent> GetByStatus(IntegrationEventStatus status, int fetch, DateTime? cutOff = null);

        /// <summary>
        /// Gets a integration event by the specified id.
        /// <paramref name="id"/> the integration event identity
        /// <paramref name="includeDeleted">filter on deleted status</paramref>
        /// </summary>
        IntegrationEvent Get(Guid id, bool includeDeleted = false);
    }
}
