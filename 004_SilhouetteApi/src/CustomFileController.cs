/*
 * Serves custom files on version 4.0 routes. Anyone may read a file by id, while updating or
 * deleting one needs the IC administration organization right. Each action passes the id to
 * ICustomFileService and turns the returned operation result into an HTTP response through the
 * base controller's GenerateActionResult. A read wraps the returned data in CustomFileResult, so
 * the file bytes go out as the raw body, not as serialized JSON.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.Web.Http;
using Silhouette.Api.CustomFile;
using Silhouette.Api.Infrastructure;
using Silhouette.Api.Security.Authorization;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.Shared.Security;

namespace Silhouette.Api
{
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/customfile")]
    public class CustomFileController : GaltetecApiController
    {
        private readonly ICustomFileService customFileService;
        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;

        public CustomFileController(
            IClaimsPrincipalProvider claimsPrincipalProvider,
            ICustomFileService customFileService)
        {
            // Both dependencies are required; a missing one fails at construction with
            // ArgumentNullException.
            this.claimsPrincipalProvider = claimsPrincipalProvider ?? throw new ArgumentNullException(nameof(claimsPrincipalProvider));
            this.customFileService = customFileService ?? throw new ArgumentNullException(nameof(customFileService));
        }

        [HttpGet]
        [Route("{id}")]
        [AllowAnonymous]
        public async Task<IHttpActionResult> Get(string id)
        {
            var result = await customFileService.Get(id);
            return GenerateActionResult(result, data => new CustomFileResult(data));
        }

        /// <summary>Update an identified file</summary>
        [HttpPut]
        [Route("{id}")]
        [AuthorizeSilhouetteRights(OrganizationRights.AccessToICAdministration)]
        public async Task<IHttpActionResult> Put(string id, [RawHttpRequestBody] byte[] imageData)
        {
            // The body is bound as raw bytes through RawHttpRequestBody instead of a model, and it
            // is handed to the service unchanged.
            var result = await customFileService.Update(id, imageData);
            return GenerateActionResult(result);
        }

        /// <summary>Delete an identified file</summary>
        [HttpDelete]
        [Route("{id}")] 
        [AuthorizeSilhouetteRights(OrganizationRights.AccessToICAdministration)]
        public IHttpActionResult Delete(string id)
        {
            // Unlike Get and Put, the service call here is synchronous.
            var result = customFileService.Delete(id);
            return GenerateActionResult(result);
        }
    }
}
