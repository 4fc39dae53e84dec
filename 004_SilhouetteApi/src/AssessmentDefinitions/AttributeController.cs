/*
 * Exposes attribute definitions. Get loads every attribute type with all lookups and image capture
 * validations, attaches those children and maps the types to AttributeDefinitionDto. Unique hands
 * a value check to IUniqueAttributeValueCheck and turns its answer into a status code.
 */
using System;
using System.Linq;
using System.Web.Http;
using Silhouette.Api.AssessmentDefinitions.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Microsoft.Web.Http;

namespace Silhouette.Api.AssessmentDefinitions
{
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/attribute")]
    public class AttributeController : GaltetecApiController
    {
        private readonly IUniqueAttributeValueCheck uniqueCheck;

        public AttributeController(IUniqueAttributeValueCheck uniqueCheck)
        {
            this.uniqueCheck = uniqueCheck ?? throw new ArgumentNullException(nameof(uniqueCheck));
        }

        [HttpGet]
        [Route("")]
        public IHttpActionResult Get()
        {
            var attributeTypes = AttributeType.SelectAttributeTypes().ToArray();
            var attributeLookups = AttributeLookup.SelectAll().Select(AttributeLookup.Load).ToList();
            var imageCaptureValidations = ImageCaptureValidation.SelectAll();

            // The unit selector is passed as a method group rather than a result, so
            // SetAttributeTypeChildCollections decides when the units visible to the current user
            // are loaded.
            AttributeType.SetAttributeTypeChildCollections(attributeTypes, attributeLookups, imageCaptureValidations, Unit.SelectAllClinicallyVisibleToCurrentUser);

            var attributeDefinitions = attributeTypes.Select(AttributeMapper.Map).ToArray();
            var result = OperationResult<AttributeDefinitionDto[]>.Ok(attributeDefinitions);
            return GenerateActionResult(result);
        }

        [HttpPost]
        [Route("unique")]
        public IHttpActionResult Unique(AttributeUniqueDto attributeValue)
        {
            var result = uniqueCheck.IsAttributeValueUnique(attributeValue);
            // A successful check answers 200 when the value is unique and 409 when it is taken. A
            // failed check goes to GenerateActionResult to become its error response.
            if (result.Success)
            {
                if (result.Result)
                {
                    return Ok();
                }
                return Conflict();
            }
            return GenerateActionResult(result);
        }
    }
}
