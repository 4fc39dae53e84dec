/*
 * Maps an image-type header value to the ImageType enum after trimming whitespace; matching is
 * case-sensitive. Null, empty or whitespace-only input means Sdr, and any other unknown value
 * throws ArgumentException.
 */
using System;

using Silhouette.Common.Util;

namespace Silhouette.M2.Api.Services
{
    public class ImageTypeHelper
    {
        public static readonly string[] SupportedImageTypes =
        {
            "sdr", "lite", "lite-plus"
        };

        public static ImageType GetImageType(string imageType)
        {
            var normalizedImageType = imageType?.Trim() ?? string.Empty;

            switch (normalizedImageType)
            {
                case "":
                case "sdr":
                    return ImageType.Sdr;
                case "lite":
                    return ImageType.Lite;
                case "lite-plus":
                    return ImageType.LitePlus;
                default:
                    throw new ArgumentException("Unsuported image type", nameof(imageType));
            }
        }
    }
}
