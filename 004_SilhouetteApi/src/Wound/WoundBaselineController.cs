using System;
using System.Web.Http;
using Microsoft.Web.Http;
using Silhouette.Api.Authorization;
using Silhouette.Api.Security.Authorization;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Wound
{
    /// <summary>
    /// Controller for image baseline operations.
    /// </summary>
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/wound-baseline")]
    public class WoundBaselineController : GaltetecApiController
    {
        private readonly IImageBaselineService imageBaselineService;

        /// <summary>
        /// Initializes a new instance of the <see cref="WoundBaselineController"/> class.
        /// </summary>
        /// <param name="imageBaselineService">An instance of <see cref="IImageBaselineService"/> for operating on image baseline data.</param>
        public WoundBaselineController(IImageBaselineService imageBaselineService)
        {
            this.imageBaselineService = imageBaselineService ?? throw new ArgumentNullException(nameof(imageBaselineService));
        }

        /// <summary>
        /// Gets image baselines by patient Id, or by wound Id.
        /// </summary>
        /// <param name="uriFilter">Allows filtering by patient Id and wound Id.</param>
        /// <returns>A collection of the wound image baseline data.</returns>
        [HttpGet]
        [AuthorizeSilhouetteResource(ResourceType.Patient, ResourceIdentifierParameter = "patientId", IsOptional = true)]
        [AuthorizeSilhouetteResource(ResourceType.Wound, ResourceIdentifierParameter = "woundId", IsOptional = true)]
        [Route("")]
        public IHttpActionResult GetPatientBaselines([FromUri] BaselineFilter uriFilter)
        {
            // Both ids are optional, and each authorization attribute applies only when its id is
            // supplied. At least one id is required.
            if (!uriFilter.WoundId.HasValue && !uriFilter.PatientId.HasValue)
            {
                var error = new OperationError(nameof(uriFilter), "Either a patient or a wound Id must be provided.");
                return this.GenerateActionResult(OperationResult.Error(OperationStatus.UriFilterParametersAreIncorrect, error));
            }

            // When both ids are given, the wound id wins and the patient id is ignored.
            if (uriFilter.WoundId.HasValue)
            {
                IOperationResult<Dto.ImageBaselineDto[]> woundResult = this.imageBaselineService.GetWoundImageBaselines(uriFilter.WoundId.Value);
                return this.GenerateActionResult(woundResult);
            }

            // PatientId is known to have a value here because of the check above.
            IOperationResult<Dto.ImageBaselineDto[]> result = this.imageBaselineService.GetPatientImageBaselines(uriFilter.PatientId.Value);
            return this.GenerateActionResult(result);
        }

        /// <summary>
        /// Represents a filter object for image baselines.
        /// </summary>
        public sealed class BaselineFilter
        {
            /// <summary>
            /// Gets or sets the patient Id the search is filtered to.
            /// </summary>
            public Guid? PatientId { get; set; }

            /// <summary>
            /// Gets or sets the wound Id the search is filtered to.
            /// </summary>
            public Guid? WoundId { get; set; }
        }
    }
}
