/*
 * Stores integration events and removes them in age-ordered batches. A created event is read back
 * by id after saving. Reads by status turn each row from the status query into a domain object
 * through IntegrationEvent.Load. Purging runs a raw DELETE on a connection from Database.Instance.
 */
using Silhouette.Common.Util;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Silhouette.DataAccess.Repositories
{
    public class IntegrationEventRepository : IIntegrationEventRepository
    {
        /// <inheritdoc/>
        public IntegrationEvent Create(Guid systemEventId, string eventData, SilhouetteSystemEvent eventType)
        {
            var newMessage = IntegrationEvent.CreateNew(systemEventId, eventData, eventType);
            newMessage.Save();

            // The event is reloaded by its id, so the caller gets the stored state rather than the
            // object that was saved.
            return IntegrationEvent.Load(newMessage.Id);
        }

        /// <inheritdoc/>
        public int PurgeIntegrationEvents(int minimumAgeInDays, int batchSize)
        {
            // Zero is allowed and makes every event created up to the current time eligible.
            if (minimumAgeInDays < 0)
            {
                throw new ArgumentException($"The minimum age in days cannot be less than zero.");
            }

            if (batchSize <= 0)
            {
                throw new ArgumentException($"The batch size must be greater than zero.");
            }

            // For example, minimumAgeInDays 30 gives a cutoff 30 days before SystemTime.UtcNow(),
            // and events created at or before it qualify.
            var oldestMessageCreationDateTime = SystemTime.UtcNow().AddDays(-minimumAgeInDays);
            // The inner query picks at most batchSize of the oldest qualifying ids, so each call
            // deletes one batch, oldest first. ExecuteNonQuery returns the affected row count.
            var sql = @"DELETE FROM IntegrationEvent
                    WHERE id IN 
                    (
                      SELECT TOP (@batchSize) id     
                      FROM IntegrationEvent
                      WHERE created <= @minimumAge
                      ORDER BY created
                    )";

            using (var dbConnection = Database.Instance.GetConnection())
            {
                using (SqlCommand sqlCommand = dbConnection.Connection.CreateCommand())
                {
                    sqlCommand.AddParameterWithValue("@batchSize", DbType.Int32, batchSize);
                    sqlCommand.AddParameterWithValue("@minimumAge", DbType.DateTime, oldestMessageCreationDateTime);
                    sqlCommand.CommandText = sql;
                    return sqlCommand.ExecuteNonQuery();
                }
            }
        }

        /// <inheritdoc/>
        public IReadOnlyList<IntegrationEvent> GetByStatus(IntegrationEventStatus status, int fetch, DateTime? cutOff = null)
        {
            // The status goes to the query as its integer value, and each returned row is passed
            // to IntegrationEvent.Load.
            return Database.Instance.IntegrationEvent.SelectByStatus((int)status, fetch, cutOff)
                .Select(IntegrationEvent.Load)
                .ToList();

        }

        /// <inheritdoc/>
        public IntegrationEvent Get(Guid id, bool includeDeleted = false)
        {
            return IntegrationEvent.Load(Database.Instance.IntegrationEvent.select(id,includeDeleted));
        }
    }
}
