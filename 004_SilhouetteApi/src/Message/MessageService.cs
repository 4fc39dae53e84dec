/*
 * Implements the message operations behind the controller: fetching one message, paging a
 * patient's messages and acknowledging a message. Reads go through the message repository and are
 * turned into DTOs by the message mapper, with each message's attributes fetched separately and
 * passed along as notes. Paging first checks that the patient exists and that the caller may
 * access it, and only then reads any messages. Acknowledgement needs the current staff user from
 * the claims principal. It writes the status change and a system event in one database
 * transaction.
 */
using log4net;
using Silhouette.Api.Authorization;
using Silhouette.Api.Order;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Security;
using System;
using System.Data;
using System.Linq;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;

namespace Silhouette.Api.Message
{
    public class MessageService : IMessageService
    {
        private readonly IPatientRepository patientRepository;
        private readonly IAuthorizationService authorizationService;
        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;
        private readonly IMessageRepository messageRepository;
        private readonly IMessageMapper messageMapper;
        private readonly ISystemEventRepository systemEventRepository;

        private static readonly ILog Log = LogManager.GetLogger(typeof(MessageService));
        public MessageService(
            IPatientRepository patientRepository,
            IAuthorizationService authorizationService,
            IClaimsPrincipalProvider claimsPrincipalProvider,
            IMessageRepository messageRepository,
            IMessageMapper messageMapper,
            ISystemEventRepository systemEventRepository)
        {
            this.patientRepository = patientRepository ?? throw new ArgumentNullException(nameof(patientRepository));
            this.authorizationService = authorizationService ?? throw new ArgumentNullException(nameof(authorizationService));
            this.claimsPrincipalProvider = claimsPrincipalProvider ?? throw new ArgumentNullException(nameof(claimsPrincipalProvider));
            this.messageRepository = messageRepository ?? throw new ArgumentNullException(nameof(messageRepository));
            this.messageMapper = messageMapper ?? throw new ArgumentNullException(nameof(messageMapper));
            this.systemEventRepository = systemEventRepository ?? throw new ArgumentNullException(nameof(systemEventRepository));
        }

        public IOperationResult<MessageDto> Get(Guid id)
        {

            // Both repository calls pass false as the second argument; a missing message returns
            // NotFound before any attributes are requested.
            var message = messageRepository.Get(id, false);
            if (message == null)
                return OperationResult<MessageDto>.Error(OperationStatus.NotFound);

            var attributes = messageRepository.GetAttributes(id, false);

            return OperationResult<MessageDto>.Ok(messageMapper.ToDto(message, attributes));
        }

        /// <summary>
        /// One page of the patient's messages with the given status.
        /// </summary>
        public IOperationResult<PaginatedDatasetResponse<MessageDto>> GetMessagesByPatientIdPaged(Guid patientId, MessageStatus status, MessageSortField sortField, SortDirection sortDirection, int pageNumber, int pageSize)
        {
            // Existence is checked before access, so an unknown patient id yields NotFound, while
            // a known patient the caller cannot reach yields Forbidden.
            if (patientRepository.Get(patientId) == null)
            {
                return OperationResult<PaginatedDatasetResponse<MessageDto>>.Error(OperationStatus.NotFound);
            }

            if (!authorizationService.HasAccessToResource(ResourceType.Patient, patientId))
            {
                return OperationResult<PaginatedDatasetResponse<MessageDto>>.Error(OperationStatus.Forbidden, Resources.HttpForbiddenErrorMessage);
            }

            // Converts the page number and size into the offset and row count the repository
            // takes. The response reports the helper's page number and fetch rather than the raw
            // arguments.
            var fetchOffset = PaginationHelper.GetFetchOffSet(pageNumber, pageSize);

            var messages = messageRepository.GetMessagesByPatientId(patientId, status, sortField, sortDirection, fetchOffset.Offset, fetchOffset.Fetch);

            // Makes one GetAttributes call per message on the page, so a page of 20 messages makes
            // 20 extra repository calls.
            var dtos = messages.Dataset.Select(message => messageMapper.ToDto(message, messageRepository.GetAttributes(message.Id, false))).ToList();

            var response = new PaginatedDatasetResponse<MessageDto>(
                dtos,
                fetchOffset.PageNumber,
                fetchOffset.Fetch,
                messages.TotalCount);

            return OperationResult<PaginatedDatasetResponse<MessageDto>>.Ok(response);
        }

        /// <summary>
        /// Marks the message acknowledged by the current user and records a MessageAcknowledged
        /// event with it; a message already acknowledged is left as it is.
        /// </summary>
        public IOperationResult AcknowledgeMessage(Guid id)
        {
            var message = messageRepository.Get(id, false);
            if (message == null)
            {
                return OperationResult.Error(OperationStatus.NotFound);
            }

            // The acknowledgement is recorded against a staff user. A caller whose principal has
            // no staff user id gets Unauthorized even though the message exists.
            Guid? staffUserId = claimsPrincipalProvider.CurrentClaimsPrincipal.GetStaffUserId();
            if (!staffUserId.HasValue)
            {
                return OperationResult.Error(OperationStatus.Unauthorized);
            }

            // Returning early makes repeat requests idempotent: there is no second write and no
            // duplicate MessageAcknowledged event.
            if (message.Status == MessageStatus.Acknowledged)
            {
                return OperationResult.Ok();
            }

            // The status change and its system event share one ReadCommitted transaction,
            // committed only after both calls return, so the event is written together with the
            // acknowledgement.
            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                messageRepository.AcknowledgeMessage(id, staffUserId.Value);
                systemEventRepository.Create(SilhouetteSystemEvent.MessageAcknowledged, null, id);
                transaction.Commit();
            }

            return OperationResult.Ok();
        }

    }
}
