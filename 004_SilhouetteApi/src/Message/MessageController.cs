/*
 * Exposes version 4.0 message endpoints: a filtered, paged list of a patient's messages, a single
 * message, and acknowledgement. Each action hands its inputs to the injected message service and
 * turns the returned operation result into the HTTP response through GenerateActionResult. The two
 * actions that take a message id carry a message resource authorization attribute. The list action
 * has none and depends on the service's patient access check.
 */
using System;
using System.Web.Http;
using System.Web.Http.Description;
using Microsoft.Web.Http;
using Newtonsoft.Json.Linq;
using Silhouette.Api.Authorization;
using Silhouette.Api.Security.Authorization;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.DataTypes;

namespace Silhouette.Api.Message
{
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/message")]
    public class MessageController : GaltetecApiController
    {
        /// <summary>
        /// Required at construction; a null service throws ArgumentNullException, so no action can
        /// run without one.
        /// </summary>
        private readonly IMessageService messageService;

        public MessageController(IMessageService messageService)
        {
            this.messageService = messageService ?? throw new ArgumentNullException(nameof(messageService));
        }

        /// <summary>
        /// Return all my messages
        /// </summary>
        [HttpGet]
        [Route("")]
        [ResponseType(typeof(PaginatedDatasetResponse<MessageDto>))]
        public IHttpActionResult Get([FromUri(Name = "")] MessageFilter filter)
        {
            // Because Name is empty, the filter binds from query keys named like its properties
            // (PatientId, PageSize and so on); a null filter is refused through BadRequest before
            // the service is touched.
            if (filter == null)
            {
                return BadRequest();
            }

            var operationResult = messageService.GetMessagesByPatientIdPaged(filter.PatientId, filter.Status, filter.SortField, filter.SortDirection, filter.PageNumber, filter.PageSize);

            return GenerateActionResult(operationResult);
        }


        /// <summary>
        /// Get a single message
        /// </summary>
        /// <param name="id">The message ID</param>
        /// <returns>The message data</returns>
        [HttpGet]
        [Route("{id}")]
        [AuthorizeSilhouetteResource(ResourceType.Message)]
        [ResponseType(typeof(MessageDto))]
        public IHttpActionResult Get(Guid id)
        {
            var operationResult = messageService.Get(id);

            return GenerateActionResult(operationResult);
        }


        /// <summary>
        /// Acknowledge a message
        /// </summary>
        /// <param name="id">The message ID</param>
        [HttpPut]
        [Route("{id}/acknowledge")]
        [AuthorizeSilhouetteResource(ResourceType.Message)]
        [ResponseType(typeof(void))]
        public IHttpActionResult UpdateMessageStatus(Guid id)
        {
            var operationResult = messageService.AcknowledgeMessage(id);

            return GenerateActionResult(operationResult);
        }
    }
}
