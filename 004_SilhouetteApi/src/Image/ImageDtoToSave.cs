/*
 * Immutable pairing of a required ImageDto with an optional wound attribute id; a null DTO throws
 * at construction, while the id defaults to null.
 */
using System;
using Silhouette.Api.Image.Dtos;

namespace Silhouette.Api.Image
{
    public sealed class ImageDtoToSave
    {
        public Guid? WoundAttributeId { get; }

        public ImageDto ImageDto { get; }

        public ImageDtoToSave(ImageDto imageDto, Guid? woundAttributeId = null)
        {
            WoundAttributeId = woundAttributeId;

            ImageDto = imageDto ?? throw new ArgumentNullException(nameof(imageDto));
        }
    }
}
