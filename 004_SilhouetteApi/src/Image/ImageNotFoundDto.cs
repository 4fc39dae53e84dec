namespace Silhouette.Api.Image
{
    /// <summary>
    ///     Describes the response to send when an image is not found
    /// </summary>
    public sealed class ImageNotFoundDto
    {
        /// <summary>
        /// The reason why the image was not found
        /// </summary>
        public int Reason { get; set; }
    }
}
