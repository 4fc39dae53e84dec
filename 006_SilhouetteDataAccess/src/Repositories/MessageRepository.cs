/*
 * Creates messages and their attributes, pages a patient's messages, and marks messages
 * acknowledged. Each method checks its ids and values first and throws ArgumentException for empty
 * ones. Created objects are returned as saved, not reloaded. Acknowledging loads the message,
 * returns early if it is already acknowledged, and otherwise saves the new status and viewer
 * inside a read-committed transaction.
 */
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using System;
using System.Collections.Generic;
using System.Data;


namespace Silhouette.DataAccess.Repositories
{
    /// <inheritdoc/>
    public class MessageRepository : IMessageRepository
    {
        /// <inheritdoc />
        public Message Create(string messageId, Guid patientId, Guid? assessmentId, string summary, Guid assessmentTypeVersionId)
        {
            // Whitespace-only ids are rejected as well as null and empty ones, all with
            // ArgumentNullException.
            if (String.IsNullOrWhiteSpace(messageId))
            {
                throw new ArgumentNullException(nameof(messageId));
            }

            // The last two arguments are always null here.
            var message = Message.CreateNew(messageId, patientId, assessmentId, summary, assessmentTypeVersionId, null, null);
            message.Save();
            // The saved in-memory object is returned without a reload.
            return message;
        }

        /// <inheritdoc />
        public List<MessageAttribute> GetAttributes(Guid messageId, bool includeDeleted = false)
        {
            if (messageId == Guid.Empty)
            {
                throw new ArgumentException("A messageId is required.");
            }

            // includeDeleted is passed through to the selection.
            return MessageAttribute.SelectByMessageId(messageId, includeDeleted);
        }

        /// <inheritdoc />
        public MessageAttribute CreateAttribute(Guid messageId, Guid attributeTypeId, string value)
        {
            if (messageId == Guid.Empty)
            {
                throw new ArgumentException("A messsaegId is required.");
            }
            if (attributeTypeId == Guid.Empty)
            {
                throw new ArgumentException("An attribute type Id is required.");
            }
            if (String.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("The value cannot be null, empty or whitespace.");
            }

            var attribute = MessageAttribute.CreateNew(messageId, attributeTypeId, value);
            // Unlike Create, this calls Save with true.
            attribute.Save(true);
            return attribute;
        }

        /// <inheritdoc/>
        public PaginatedDataset<Message> GetMessagesByPatientId(Guid patientId, DataTypes.MessageStatus status, MessageSortField sortField, SortDirection sortDirection, int offset, int fetch)
        {
            // The total is counted first so that every result carries it. For example, 45 messages
            // with offset 40 and fetch 10 return the selected page with a total of 45.
            int totalCount = Message.CountForPatient(patientId, status);
            if (totalCount == 0)
            {
                return new PaginatedDataset<Message>(new List<Message>(), totalCount);
            }

            // A fetch of zero or less skips the page query and returns an empty page that still
            // reports the total.
            if (fetch > 0)
            {
                var page = Message.SelectByPatientId(patientId, status, sortField, sortDirection, offset, fetch);
                return new PaginatedDataset<Message>(page, totalCount);
            }

            return new PaginatedDataset<Message>(new Message[0], totalCount);
        }

        /// <inheritdoc/>
        public Message Get(Guid id, bool includeDeleted = false)
        {
            if (id == Guid.Empty)
            {
                throw new ArgumentException($"A message ID is required");
            }

            return Message.Load(id, includeDeleted);
        }

        /// <inheritdoc/>
        public void AcknowledgeMessage(Guid messageId, Guid userId)
        {
            if (messageId == Guid.Empty)
            {
                throw new ArgumentException($"A message ID is required");
            }

            var message = Message.Load(messageId);
            // An unknown id throws instead of being ignored.
            if (message == null)
            {
                throw new InvalidOperationException($"Unknown message id '{messageId}'");
            }

            if (message.Status == DataTypes.MessageStatus.Acknowledged)
            {
                return; // not a problem, message is already set up the way it's going to be set up
            }

            // The status and viewing user are saved together inside a read-committed transaction.
            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                message.Status = DataTypes.MessageStatus.Acknowledged;
                message.ViewedUserId = userId;
                message.Save();
                transaction.Commit();
            }
        }
    }
}
