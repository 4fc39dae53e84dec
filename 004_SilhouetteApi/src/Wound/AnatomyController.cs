/*
 * Serves the anatomy code list with ETag-based caching and lets users who hold the UpdateAnatomy
 * right replace the codes, passing all the work to IAnatomyService.
 */
using System.Collections.Generic;
using System.Web.Http;
using Microsoft.Web.Http;
using Silhouette.Api.Security.Authorization;
using Silhouette.Api.Wound.Dto;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.Api.Http;

namespace Silhouette.Api.Wound
{
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/anatomy")]
    public class AnatomyController : GaltetecApiController
    {
        private readonly IAnatomyService anatomyService;

        public AnatomyController(IAnatomyService anatomyService)
        {
            this.anatomyService = anatomyService ?? throw new System.ArgumentNullException(nameof(anatomyService));
        }

        /// <summary>
        /// This end point returns the collection of Anatomy multiTag Codes supported in the
        /// Silhouette2 system.
        /// </summary>
        /// <returns></returns>
        [Route("")]
        [HttpGet]
        public IHttpActionResult Get()
        {
            // The ETag is fetched before the list, so a client whose copy is unchanged gets a
            // not-modified reply without anatomy data being loaded. If the ETag lookup fails, eTag
            // stays null, the match check is skipped, and the full list is returned without an
            // ETag.
            var eTagOperationResult = anatomyService.GetETag();
            string eTag = null;

            if (eTagOperationResult.Success)
            {
                eTag = eTagOperationResult.Result;

                if (Request.DoesETagMatch(eTag))
                {
                    return NotModified(eTag);
                }
            }

            var operationResult = anatomyService.AnatomyList();
            return GenerateActionResult(operationResult, eTag: eTag);
        }


        /// <summary>
        /// This end point is used to update the Anatomy codes .
        /// </summary>
        /// <param name="anatomyDtos"></param>
        /// <returns></returns>
        [HttpPut]
        [Route("codes")]
        [AuthorizeSilhouetteRights(OrganizationRights.UpdateAnatomy)]
        public IHttpActionResult Put([FromBody] List<AnatomyDto> anatomyDtos)
        {
            // The body list goes to the service unchanged, and GenerateActionResult turns the
            // service result into the response.
            var result = anatomyService.UpdateAnatomyCodes(anatomyDtos);
            return GenerateActionResult(result);
        }
    }
}
