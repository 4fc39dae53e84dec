/*
 * Serves timeline summaries over HTTP: it reads them by assessment type version or by attribute
 * type, and saves one from a request body. Each action delegates to the timeline summary service
 * and converts its operation result with GenerateActionResult.
 */
using log4net;
using Microsoft.Web.Http;
using Silhouette.DataAccess.Domain;
using System;
using System.Web.Http;

namespace Silhouette.Api.AssessmentType.TimelineSummary
{
    using Silhouette.Common.OperationHandling;

    [ApiVersion("4")]
    [RoutePrefix("v{version:apiVersion}/timelinesummary")]
    public class TimelineSummaryController : GaltetecApiController
    {
        private readonly ITimelineSummaryService timelineSummaryService;

        public TimelineSummaryController(ITimelineSummaryService timelineSummaryService)
        {
            this.timelineSummaryService = timelineSummaryService ?? throw new ArgumentNullException(nameof(timelineSummaryService));
        }

        [HttpGet]
        [Route("{assessmentTypeId}")]
        public IHttpActionResult Get(Guid assessmentTypeId, [FromUri] int definitionVersion)
        {
            var assessmentTypeVersionId = new AssessmentTypeVersionId(assessmentTypeId, definitionVersion);
            var operation = this.timelineSummaryService.Get(assessmentTypeVersionId);
            return this.GenerateActionResult(operation);
        }

        [HttpGet]
        [Route("attributeType/{attributeTypeId}")]
        public IHttpActionResult Get(Guid attributeTypeId)
        {
            var operation = this.timelineSummaryService.GetTimelineSummaryByAttributeType(attributeTypeId);
            return this.GenerateActionResult(operation);
        }

        [HttpPut]
        [Route("{assessmentTypeId}")]
        public IHttpActionResult Put([FromBody] TimelineSummaryDto timelineSummaryDto)
        {
            // A null body is answered with BadRequest before the service is called.
            if (timelineSummaryDto == null)
            {
                var result = OperationResult.Error(OperationStatus.BadRequest, new OperationError(nameof(TimelineSummaryDto), "The timelinesummary item must be provided."));
                return this.GenerateActionResult(result);
            }

            var operation = this.timelineSummaryService.Save(timelineSummaryDto);
            return this.GenerateActionResult(operation);
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(TimelineSummaryController));


    }
}
