/*
 * Carries an uploaded attribute file's id, name, type, upload time and flags back to callers; Id
 * defaults to Guid.Empty and IsAttached to true.
 */
using System;
using System.Web;
using Silhouette.DataAccess.DataTypes;
using NodaTime;

namespace Silhouette.Api.AttributeFile
{
    public class AttributeFileDto
    {
        public Guid Id { get; set; } = Guid.Empty;
        public string FileName { get; set; }
        public FileAttributeFileTypes Type { get; set; }
        public OffsetDateTime UploadedDate { get; set; }
        public bool SupportsThumbnail { get; set; }
        public bool IsAttached { get; set; } = true;
    }
}
