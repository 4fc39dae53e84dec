/*
 * Maps MIME content types to attribute file types through a fixed table. A lookup scans each
 * type's list and returns the first type whose list holds the given content type.
 */
using Silhouette.DataAccess.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.Api.AttributeFile
{
    public static class AttributeFileTypeContentTypeMapping
    {
        private static readonly Dictionary<FileAttributeFileTypes, string[]> Mapping =
            new Dictionary<FileAttributeFileTypes, string[]>
            {
                { FileAttributeFileTypes.Audio, new [] { "audio/mp4", "audio/x-m4a", "audio/mpeg", "audio/wav" } },
                { FileAttributeFileTypes.Image, new[]  { "image/jpeg", "image/pjpeg", "image/png"} },
                { FileAttributeFileTypes.Pdf, new []  { "application/pdf" } },
                { FileAttributeFileTypes.Video, new [] { "video/mp4", "video/mpeg", "video/quicktime", "video/webm" } }
            };

        /// <summary>
        /// Matching is ordinal and case-sensitive, so "image/PNG" finds nothing. A null or unknown
        /// content type returns false with type set to null, and on success type always has a
        /// value.
        /// </summary>
        public static bool TryGetAttributeFileType(string contentType, out FileAttributeFileTypes? type)
        {
            foreach (var map in Mapping)
            {
                if (map.Value.Contains(contentType))
                {
                    type = map.Key;
                    return true;
                }
            }

            type = null;
            return false;
        }
    }
}
