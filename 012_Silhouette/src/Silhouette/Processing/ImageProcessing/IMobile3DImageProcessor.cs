using System.IO;
using System.Threading.Tasks;

namespace Silhouette.Processing.ImageProcessing
{
    /// <summary>
    /// Transforms e.g. downsample images for specific jpg formats
    /// </summary>
    public interface IMobile3DImageProcessor
    {
        /// <summary>
        /// Loads a jpeg, transforms it and saves it (2nd one is optional)
        /// </summary>
        /// <param name="jpegData"></param>
        /// <param name="destination"></param>
        Task SaveMobile3DImage(Stream jpegData, Stream destination);
    }
}
