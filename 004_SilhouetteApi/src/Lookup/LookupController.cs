using Microsoft.Web.Http;
using Silhouette.Api.Security.Authorization;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

namespace Silhouette.Api.Lookup
{
    /// <summary>
    /// Every action except Search requires both the ManageLookupTypes right and the LookupList
    /// licence; Search declares no authorization attributes of its own.
    /// </summary>
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/sourcelist")]
    public class LookupController : GaltetecApiController
    {
        private readonly ILookupService lookupService;

        public LookupController(ILookupService lookupService)
        {
            // A missing service fails when the controller is built rather than on the first
            // request.
            this.lookupService = lookupService ?? throw new ArgumentNullException(nameof(lookupService));
        }

        /// <summary>
        /// Upload a CSV to supply the contents of this source list. If the supplied CSV is not properly formatted it will be rejected. If the list has already been uploaded the existing data will be overwritten.
        /// </summary>
        /// <param name="csvContent">The CSV contents to upload.</param>
        [ResponseType(typeof(LookupTypeDto))]
        [AuthorizeSilhouetteRights(OrganizationRights.ManageLookupTypes)]
        [AuthorizeLicensedResource(LicensedFeature.LookupList)]
        [HttpPut]
        [Route("{id:Guid}/csv")]
        public async Task<IHttpActionResult> Upload(Guid id, [Infrastructure.RawHttpRequestBody] byte[] csvContent)
        {
            // The body arrives as raw bytes and is passed on unparsed, so CSV format checks and
            // overwriting an earlier upload happen in the service.
            var operationResult = await lookupService.UploadCsv(id, csvContent);

            return GenerateActionResult(operationResult);
        }

        /// <summary>
        /// Download an existing uploaded source list CSV.
        /// </summary>
        /// <remarks>
        /// If the source list has not been uploaded this endpoint will return a 404 response.
        /// </remarks>
        [AuthorizeSilhouetteRights(OrganizationRights.ManageLookupTypes)]
        [AuthorizeLicensedResource(LicensedFeature.LookupList)]
        [HttpGet]
        [Route("{id:Guid}/download")]
        public async Task<HttpResponseMessage> Download(Guid id)
        {
            // The service writes the CSV into this stream. The stream is handed to the response
            // rather than disposed here.
            var stream = new MemoryStream();
            var operationResult = await lookupService.GetCsv(id, stream);
            // On failure, such as a list that was never uploaded, the error response is returned
            // instead of an attachment built from an empty stream.
            if (!operationResult.Success)
            {
                return CreateHttpResponseMessage(operationResult);
            }

            // The operation's Result becomes part of the file name; a Result of "Regions" gives
            // "SourceList_Regions.csv".
            return GetResponseWithAttachment(stream, $"SourceList_{operationResult.Result}.csv");
        }

        /// <summary>
        /// Get all stored lookup tables
        /// </summary>
        [ResponseType(typeof(System.Collections.Generic.List<LookupTypeDto>))]
        [AuthorizeSilhouetteRights(OrganizationRights.ManageLookupTypes)]
        [AuthorizeLicensedResource(LicensedFeature.LookupList)]
        [HttpGet]
        [Route("")]
        public IHttpActionResult Get()
        {
            // Unlike Upload and Download, this and the create, update and search actions call the
            // service synchronously.
            var operationResult = lookupService.GetLookupTypes();

            return GenerateActionResult(operationResult);
        }

        /// <summary>
        /// Create a new lookup type
        /// </summary>
        /// <remarks>This will fully create a lookup type including creating label strings for all languages. If you wish to populate the lookup table data you also must use an endpoint to upload a CSV of the data</remarks>
        /// <param name="lookupType">The new lookup type to save</param>
        [ResponseType(typeof(LookupTypeDto))]
        [AuthorizeSilhouetteRights(OrganizationRights.ManageLookupTypes)]
        [AuthorizeLicensedResource(LicensedFeature.LookupList)]
        [HttpPost]
        [Route("")]
        public IHttpActionResult CreateLookupType([FromBody] LookupTypeDto lookupType)
        {
            var operationResult = lookupService.CreateLookupType(lookupType);

            return GenerateActionResult(operationResult);
        }

        /// <summary>
        /// Update an existing lookup type
        /// </summary>
        /// <remarks>This will fully update a lookup type including creating label strings for all languages. If you wish to populate the lookup table data you also must use an endpoint to upload a CSV of the data.</remarks>
        /// <param name="lookupType">The lookup type to update</param>
        [ResponseType(typeof(LookupTypeDto))]
        [AuthorizeSilhouetteRights(OrganizationRights.ManageLookupTypes)]
        [AuthorizeLicensedResource(LicensedFeature.LookupList)]
        [HttpPut]
        [Route("")]
        public IHttpActionResult UpdateLookupType([FromBody] LookupTypeDto lookupType)
        {
            var operationResult = lookupService.UpdateLookupType(lookupType);

            return GenerateActionResult(operationResult);
        }

        /// <summary>
        /// Search against a source list for matches against a given string.
        /// </summary>
        /// <param name="id">The ID of the lookup type to retrieve.</param>
        /// <param name="searchString">The search string to check for matches against. This will do a SQL contains statement so the search term does not need to fully match a row in the table. This search is not case sensistive.</param>
        [HttpGet]
        [Route("{id:guid}")]
        public IHttpActionResult Search(Guid id, [FromUri] string searchString)
        {
            // The search string is bound from the query string. A missing value reaches the
            // service as null.
            var operationResult = lookupService.SearchLookupItems(id, searchString);

            return GenerateActionResult(operationResult);
        }
    }
}
