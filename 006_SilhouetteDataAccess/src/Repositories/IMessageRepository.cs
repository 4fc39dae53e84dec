using System;
using System.Collections.Generic;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Provides all repository methods for a <see cref="Message"/> and its observations e.g. <see cref="MessageAttribute"/>
    /// </summary>
    public interface IMessageRepository
    {
        /// <summary>
        /// Creates a new message and associates it to the given assessment type version id.
        /// </summary>
        Message Create(string messageId, Guid patientId, Guid? assessmentId, string summary, Guid assessmentTypeVersionId);

        /// <summary>
        /// Gets all current attributes for the given message
        /// </summary>
        List<MessageAttribute> GetAttributes(Guid messageId, bool includeDeleted = false);

        /// <summary>
        /// Creates a new message attribute
        /// </summary>
        MessageAttribute CreateAttribute(Guid messagerId, Guid attributeTypeId, string value);

        /// <summary>
        /// Gets a list of (unacknowledged/acknowledged) messages sent for a specified patient.
        /// The message attributes are populated or attributes populating the Subject, Sender and Created Date will be null!
        /// </summary>
        PaginatedDataset<Message> GetMessagesByPatientId(Guid patientId, MessageStatus status, MessageSortField sortField, SortDirection sortDirection, int offset, int fetch);

        /// <summary>
        /// Returns a Message
        /// </summary>
        Message Get(Guid id, bool includeDeleted = false);

        /// <summary>
        /// Records that the given user acknowledged the message.
        /// </summary>
        void AcknowledgeMessage(Guid messageId, Guid userId);
    }
}
