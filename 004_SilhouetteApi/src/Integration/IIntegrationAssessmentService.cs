using System;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Integration
{
    /// <summary>
    /// Reads assessments for hospital integration.
    /// </summary>
    public interface IIntegrationAssessmentService
    {
        /// <summary>
        /// Gets an assessment by id for integration
        /// </summary>
        /// <param name="id">The id of assessment to be retrieved</param>
        IOperationResult<IntegrationAssessment> Get(Guid id);
    }
}
