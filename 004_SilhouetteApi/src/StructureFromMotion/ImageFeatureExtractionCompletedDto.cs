/*
 * Reports one image's feature extraction outcome within an image set, with a
 * SurfaceModellingResult status and flags for retry and acceptance.
 */
using System;

namespace Silhouette.Api.StructureFromMotion;

public class ImageFeatureExtractionCompletedDto
{
    public Guid                 PatientId    { get; set; }

    public Guid                 ImageSetId   { get; set; }

    public int                  ImageIndex   { get; set; }

    public SurfaceModellingResult Status       { get; set; }

    public bool                 WillRetry    { get; set; }

    public bool                 Accepted     { get; set; }
}
