// ReSharper disable InconsistentNaming
namespace Silhouette.Api.AssessmentDefinitions.Dtos
{
    /// <summary>
    /// Holds nullable minimum and maximum bounds for images, outlines and rulers, which
    /// AttributeMapper copies from an ImageCaptureValidation row.
    /// </summary>
    public class ImageValidationDto
    {
        public int? ImageMin { get; set; }
        public int? ImageMax { get; set; }
        public int? OutlineMin { get; set; }
        public int? OutlineMax { get; set; }
        public int? RulerMin { get; set; }
        public int? RulerMax { get; set; }
    }
}
