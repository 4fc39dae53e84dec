/*
 * Declares data access for system events, with a filtered listing and two lookups of events that
 * are not processed yet.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface ISystemEvent_dataAccess : IDataAccessBase<SystemEvent_rowdata>
    {
        /// <summary>
        /// The event type is nullable, and processed and deleted events are each included only
        /// through their own flag.
        /// </summary>
        IList<SystemEvent_rowdata> SelectAll(SilhouetteSystemEvent? systemEventType, bool includeProcessedEvents, bool includeDeleted);
        IList<SystemEvent_rowdata> SelectNonProcessedByEventType(SilhouetteSystemEvent systemEventType, Int32 batchSize);
        /// <summary>
        /// Overload of the method above: a Guid object id in place of a batch size yields one row
        /// instead of a list.
        /// </summary>
        SystemEvent_rowdata SelectNonProcessedByEventType(SilhouetteSystemEvent systemEventType, Guid objectId);
    }
}
