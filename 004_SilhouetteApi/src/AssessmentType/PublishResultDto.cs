namespace Silhouette.Api.AssessmentType
{
    using Silhouette.DataAccess;

    /// <summary>
    /// Result returned after a publish request.
    /// </summary>
    public class PublishResultDto
    {
        /// <summary>
        /// Gets or sets the status of the Publish call
        /// </summary>
        public PublishResultStatus Status { get; set; }
    }
}
