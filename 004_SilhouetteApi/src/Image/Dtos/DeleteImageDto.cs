/*
 * Request body carrying the required version number for deleting an image.
 */
using System.ComponentModel.DataAnnotations;
using Silhouette.DataAccess.Framework;

namespace Silhouette.Api.Image.Dtos
{
    public class DeleteImageDto : IVersioned
    {
        [Required]
        public long Version { get; set; }
    }
}
