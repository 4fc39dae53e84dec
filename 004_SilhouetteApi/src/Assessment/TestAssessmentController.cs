using Microsoft.Web.Http;
using Silhouette.Api.Assessment.Dtos;
using System;
using System.Web.Http;

namespace Silhouette.Api.Assessment
{
    /// <summary>
    /// Supports API calls that are used during the testing
    /// of partially completed assessments.
    /// </summary>
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/test-assessment")]
    public class TestAssessmentController : GaltetecApiController
    {
        private readonly ITestAssessmentService assessmentService;

        /// <summary>
        /// Prevent instantiation without a valid assessment validation service.
        /// </summary>
        /// <param name="assessmentService"></param>
        public TestAssessmentController(ITestAssessmentService assessmentService)
        {
            this.assessmentService = assessmentService ?? throw new ArgumentNullException(nameof(assessmentService));
        }

        /// <summary>
        /// Checks if the visibility expressions in an assessment are valid
        /// </summary>
        /// <param name="assessment">The assessment to validate</param>
        [Route("validate")]
        [HttpPost]
        public IHttpActionResult ValidateAssessment(AssessmentDto assessment)
        {
            // No rights attribute is applied, so any caller reaching the controller can run
            // validation; nothing is saved.
            var result = assessmentService.Validate(assessment);
            return GenerateActionResult(result);
        }
    }
}
