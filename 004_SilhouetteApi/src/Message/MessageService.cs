using log4net;
using Silhouette.Api.Authorization;
using Silhouette.Api.Order;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Security;
using System;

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

        private static readonly ILog Log = LogManager.GetLogger(typeof(OrderService));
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

            var message = messageRepository.Get(id, false);
            if (message == null)
                return OperationResult<MessageDto>.Error(OperationStatus.NotFound);

            var attributes = messageRepository.GetAttributes(id, false);

            return OperationResult<MessageDto>.Ok(messageMapper.ToDto(message, attributes));
        }

    }
}
