/*
 * Builds string cache keys for rendered images and graphs, and recovers the image capture id from
 * an image key by its position in the string.
 */
using System;
using System.Text;

namespace Silhouette.Api.Caching
{
    public static class CacheKeyUtil
    {
        public static Guid GetImageCaptureId(string cacheKey)
        {
            if (string.IsNullOrEmpty(cacheKey))
            {
                return Guid.Empty;
            }

            // Skips the four-character prefix and reads the 32 hex digits written by
            // ToString("N"), so only keys in the ImageCacheKey layout parse. A shorter key throws
            // ArgumentOutOfRangeException, and non-hex text throws FormatException.
            string id = cacheKey.Substring(4, 32);
            return new Guid(id);
        }

        /// <summary>
        /// Example: with drawLasers and drawOutlines true, the other flags false, and a size of 800
        /// by 600, the key is "Img_", then 32 hex digits, then "YNYNNN800-600".
        /// </summary>
        public static string ImageCacheKey(Guid id, bool drawLasers, bool drawDetections, bool drawOutlines, bool drawRulers, bool drawAxes, bool differentColorPerLaser, int width, int height)
        {
            var sb = new StringBuilder();
            sb.Append("Img_");
            sb.Append(id.ToString("N"));
            sb.Append(drawLasers ? "Y" : "N");
            sb.Append(drawDetections ? "Y" : "N");
            sb.Append(drawOutlines ? "Y" : "N");
            sb.Append(drawRulers ? "Y" : "N");
            sb.Append(drawAxes ? "Y" : "N");
            sb.Append(differentColorPerLaser ? "Y" : "N");
            sb.Append(width);
            sb.Append("-");
            sb.Append(height);
            return sb.ToString();
        }

        public static string GraphCacheKey(Guid woundId, GraphType graphType)
        {
            var sb = new StringBuilder();
            sb.Append("Gra_");
            sb.Append(graphType);
            sb.Append("_");
            sb.Append(woundId);
            return sb.ToString();
        }
    }
}
