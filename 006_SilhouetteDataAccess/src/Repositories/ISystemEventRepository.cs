using Dapper;
using Silhouette.DataAccess.Domain;
using System;
using System.Collections.Generic;
#pragma warning disable 1591

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Events are written with a type, an optional payload and an object id, and read back by type.
    /// </summary>
    public interface ISystemEventRepository
    {
        /// <summary>
        /// Create an event of the specified type with the given data payload.
        /// </summary>
        /// <param name="eventType">The type of event to insert.</param>
        /// <param name="data">Payload data. NULL if no data required. Must not be an empty string.</param>
        /// <param name="objectId">The Id of the newly created or updated object associated with this system event.</param>
        SystemEvent Create(
            SilhouetteSystemEvent eventType,
            string data,
            Guid objectId);

        /// <summary>
        /// Each of these readers takes the event type and a batchSize, so one type's events are
        /// read in pieces rather than all at once.
        /// </summary>
        List<SystemEventData> GetAssessmentSystemEventsToProcess(
            SilhouetteSystemEvent eventType, 
            int batchSize);

        IList<SystemEventData> GetAssessmentSystemEventIdsWithNoAssessmentActions(
            SilhouetteSystemEvent eventType,
            int batchSize);

        IList<SystemEventData> GetPatientSystemEventsThatDoNotRequireProcessing(
            SilhouetteSystemEvent eventType,
            int batchSize);

        /// <summary>
        /// Age is given in whole days. batchSize limits the work done per call.
        /// </summary>
        int PurgeSystemEvents(int minimumAgeInDays, int batchSize);

        List<SystemEventData> GetOrderSystemEventsToProcess(SilhouetteSystemEvent systemEventType, int batchSize);

        List<SystemEventData> GetWoundSystemEvents(SilhouetteSystemEvent eventType, int batchSize);

        List<SystemEventData> GetPatientSystemEventsToProcess(SilhouetteSystemEvent systemEventType, int batchSize);

        List<SystemEventData> GetProgressNoteSystemEventsToProcess(SilhouetteSystemEvent systemEventType, int batchSize);

        /// <summary>
        /// Returns one event for one patient, not a batch.
        /// </summary>
        SystemEvent GetNonProcessedPatientDeletedSystemEvent(Guid patientId);

        IList<SystemEventData> GetProgressNoteSystemEventsThatDoNotRequireProcessing(
            SilhouetteSystemEvent eventType,
            int batchSize);

        /// <summary>
        /// Takes the same event type and batchSize pair as the other readers.
        /// </summary>
        List<SystemEventData> GetMessageSystemEvents(
            SilhouetteSystemEvent eventType,
            int batchSize);
    }
}
