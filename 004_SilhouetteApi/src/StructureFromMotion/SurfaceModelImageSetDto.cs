/*
 * Carries one image set to API clients; Images is filled only on request and
 * SurfaceModellingResult only when the set has a process result code.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.StructureFromMotion
{
    public class SurfaceModelImageSetDto
    {
        public Guid Id { get; set; }

        public Guid FiducialTypeId { get; set; }

        public Guid? MainImageId { get; set; }

        public Guid SurfaceModelVersionId { get; set; }

        public SurfaceModelImageSetStatus State { get; set; }

        public List<SurfaceModelImageDto> Images { get; set; }

        public SurfaceModellingResult? SurfaceModellingResult { get; set; }
    }
}
