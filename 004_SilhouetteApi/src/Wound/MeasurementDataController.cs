using System;
using System.Web.Http;
using Microsoft.Web.Http;
using Silhouette.Api.Authorization;
using Silhouette.Api.Security.Authorization;
using Silhouette.Api.Wound.Dto;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Wound
{
    /// <summary>
    /// Controller for retreiving data, for graphed measurement data 
    /// </summary>
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/measurementdata")]
    public class MeasurementDataController : GaltetecApiController
    {
        private readonly IGraphMeasurementService graphMeasurementService;

        /// <summary>
        /// Initializes a new instance of the <see cref="MeasurementDataController" /> class.
        /// </summary>
        /// <param name="graphMeasurementService">An instance of <see cref="IGraphMeasurementService"/></param>
        public MeasurementDataController(IGraphMeasurementService graphMeasurementService)
        {
            this.graphMeasurementService = graphMeasurementService ?? throw new ArgumentNullException(nameof(graphMeasurementService));
        }

        /// <summary>
        /// Returns the graphs of a wound, with their measurement data.
        /// </summary>
        /// <param name="id">The id of the wound to Get.</param>
        /// <returns>A collection of the graphs for this wound.</returns>
        [AuthorizeSilhouetteResource(ResourceType.Wound)]
        [Route("{id}")]
        [HttpGet]
        public IHttpActionResult Get(Guid id)
        {
            IOperationResult<System.Collections.Generic.IReadOnlyList<WoundGraphDto>> result = this.graphMeasurementService.GetWoundGraphs(id);
            return this.GenerateActionResult(result);
        }
    }
}
