/*
 * Describes an email template record. Its annotations require Id and Subject, limit FileName to
 * 256 characters, and limit DisplayFilename and Subject to 128.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Silhouette.Api.Admin
{
    public class EmailTemplateDto
    {
        [Required]
        public Guid Id { get; set; }

        [MaxLength(256)]
        public string FileName { get; set; }

        public DateTime CreatedDateTime { get; set; }

        [MaxLength(128)]
        public string DisplayFilename { get; set; }

        [Required]
        [MaxLength(128)]
        public string Subject { get; set; }
    }
}
