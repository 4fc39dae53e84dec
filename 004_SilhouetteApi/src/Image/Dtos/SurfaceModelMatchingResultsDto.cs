namespace Silhouette.Api.Image.Dtos
{
    /// <summary>
    /// DTO recording the matching results for a surface model image set.
    /// </summary>
    public class SurfaceModelMatchingResultsDto
    {
        /// <summary>
        /// The camera matrix in JSON format.
        /// </summary>
        public string Camera { get; set; }

        /// <summary>
        /// The point cloud in JSON format.
        /// </summary>
        public string PointCloud { get; set; }
    }
}
