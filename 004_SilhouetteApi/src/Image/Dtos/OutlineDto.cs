using System;

namespace Silhouette.Api.Image.Dtos
{
    /// <summary>
    /// A wound outline with its points in the same coordinates the client sent or received.
    /// </summary>
    public class OutlineDto
    {
        /// <summary>
        /// Gets or sets the unique identifier for new or existing outlines. If this
        /// outline is new, its identifier will be an empty GUID, otherwise it will be
        /// the identifier that refers to the existing outline.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the points for the new, or modified outline
        /// </summary>
        public IcPoint[] Points { get; set; }
    }
}
