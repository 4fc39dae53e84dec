/*
 * Pairs an id with its points; ImageCaptureViewModel holds arrays of these for outlines and
 * rulers.
 */
using System;
using System.Collections.Generic;

namespace Silhouette.M2.Api.Dtos
{
    public class IdAndPoints
    {
        public Guid Id { get; set; }

        public List<IcPoint> Points { get; set; }
    }
}
