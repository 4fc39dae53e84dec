/*
 * Exposes HTTP endpoints to read one attribute set, list the sets assignable to an assessment
 * type, and update a set. Each action forwards to the attribute set service and turns the returned
 * operation result into an HTTP response with GenerateActionResult.
 */
using System;
using System.Web.Http;
using log4net;
using Microsoft.Web.Http;
using Silhouette.Api.AssessmentDefinitions.Dtos;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.AssessmentType
{
    /// <summary>
    /// Provides the CRUD operations against assessment item attribute sets.
    /// </summary>
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/attributeset")]
    public class AttributeSetController : GaltetecApiController
    {
        private readonly IAttributeSetService attributeSetService;

        /// <summary>
        /// Construction fails when no service is injected, so the actions can use the field without
        /// null checks.
        /// </summary>
        public AttributeSetController(IAttributeSetService attributeSetService)
        {
            this.attributeSetService = attributeSetService ?? throw new ArgumentNullException(nameof(attributeSetService));
        }

        [HttpGet]
        [Route("{id:Guid}")]
        public IHttpActionResult Get(Guid id)
        {
            var operation = this.attributeSetService.Get(id);
            return this.GenerateActionResult(operation);
        }

        [HttpGet]
        [Route("assignable")]
        public IHttpActionResult GetAssignable([FromUri] Guid assessmentTypeId)
        {
            var operation = this.attributeSetService.GetAssignableToAssessmentType(assessmentTypeId);
            return this.GenerateActionResult(operation);
        }

        [HttpPut]
        [Route("{id:Guid}")]
        public IHttpActionResult Put(Guid id, [FromBody] AttributeSetDto attributeSetDto)
        {
            // A missing body is rejected before the id comparison, which would otherwise
            // dereference null.
            if (attributeSetDto == null)
            {
                var result = OperationResult.Error(OperationStatus.BadRequest, new OperationError(nameof(AttributeSetDto), "An attribute set must be provided."));
                return this.GenerateActionResult(result);
            }

            // The route id and the body Id must agree: route id X with a body Id of null or Y
            // returns BadRequest without calling the service.
            if (!attributeSetDto.Id.HasValue || !attributeSetDto.Id.Equals(id))
            {
                var result = OperationResult.Error(OperationStatus.BadRequest, new OperationError("Id", "An Id must be provided to update an attribute set."));
                return this.GenerateActionResult(result);
            }

            var operation = this.attributeSetService.Update(attributeSetDto);
            return this.GenerateActionResult(operation);

        }

        private static readonly ILog Log = LogManager.GetLogger( typeof(AttributeSetController));




    }
}
