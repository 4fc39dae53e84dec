/*
 * Carries one surface model image's id, its set id, its index in the set and its processing state.
 */
using System;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.StructureFromMotion
{
    public class SurfaceModelImageDto
    {
        public Guid Id { get; set; }

        public Guid SurfaceModelImageSetId { get; set; }

        public int ImageIndex { get; set; }

        public SurfaceModelImageStatus State { get; set; }
    }
}
