/*
 * Maps a FileTypes value to a file name or search pattern. For every type except XmlZipHeader, the
 * result is prefixed by the image set id.
 */
using Silhouette.Common;
using System;

namespace Silhouette.DataAccess.Framework
{
    public static class FileTypeExtensions
    {
        public static string GetFilePattern(this FileTypes fileTypes, Guid? imageSetId = null)
        {
            // Only XmlZipHeader may omit the id; every other type throws ArgumentException when
            // imageSetId is null.
            if (!imageSetId.HasValue &&
                fileTypes != FileTypes.XmlZipHeader)
            {
                throw new ArgumentException("The imageSetId parameter is requiered.");
            }

            // Guid.ToString uses the hyphenated format, so FileTypes.Fiducial yields the id
            // followed by "_0_fiducial.json".
            string prefix = imageSetId.HasValue ? imageSetId.ToString() : string.Empty;
            switch (fileTypes)
            {
                case FileTypes.All:
                    return prefix + "*.*";

                case FileTypes.Image:
                    return prefix + "*.jpeg";

                case FileTypes.Database:
                    return prefix + "*.db";

                case FileTypes.Log:
                    return prefix + "*.log";

                case FileTypes.Fiducial:
                    return prefix + "_0_fiducial.json";

                case FileTypes.Camera:
                    return prefix + "_primaryCamera.json";

                case FileTypes.PointCloud:
                    return prefix + "_pointcloud.json";

                case FileTypes.XmlZipHeader:
                    // Returns a fixed name and ignores any supplied id.
                    return "[Content_Types].xml";

                default:
                    // Enum values without a case here throw instead of returning a pattern.
                    throw new NotImplementedException(string.Format("The string definition for file type {0} has not been defined yet", fileTypes));
            }
        }
    }
}
