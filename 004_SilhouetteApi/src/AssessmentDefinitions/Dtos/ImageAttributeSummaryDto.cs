/*
 * Pairs an attribute's id and name with the ImageCaptureSource enum value it uses; data only.
 */
using Silhouette.DataAccess.DataTypes;
using System;

namespace Silhouette.Api.AssessmentDefinitions.Dtos
{
    public class ImageAttributeSummaryDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public ImageCaptureSource ImageCaptureSource { get; set; }
    }
}
