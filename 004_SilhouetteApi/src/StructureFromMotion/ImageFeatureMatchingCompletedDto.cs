/*
 * Reports feature matching for a whole image set, with no image index, plus a
 * SurfaceModellingResult status and retry and acceptance flags.
 */
using System;

namespace Silhouette.Api.StructureFromMotion;

public class ImageFeatureMatchingCompletedDto
{
    public Guid                 PatientId    { get; set; }

    public Guid                 ImageSetId   { get; set; }

    public SurfaceModellingResult Status       { get; set; }

    public bool                 WillRetry    { get; set; }

    public bool                 Accepted     { get; set; }
}
