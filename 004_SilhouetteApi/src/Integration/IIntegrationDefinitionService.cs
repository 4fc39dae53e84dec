using System.IO;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Integration
{
    /// <summary>
    /// Exports definitions for integration.
    /// </summary>
    public interface IIntegrationDefinitionService
    {
        /// <summary>
        /// Gets the full list of assessment and questions for the workflow.
        /// The data is returned as a CSV to the provided stream
        /// </summary>
        IOperationResult GetAssessmentDefinitions(Stream output);
    }
}
