/*
 * Carries a wound's image baseline for one attribute type. Map copies an ImageBaseline domain
 * object field by field and converts its dates to NodaTime OffsetDateTime.
 */
namespace Silhouette.Api.Wound.Dto
{
	using System;

	using NodaTime;

	using Silhouette.DataAccess.Measurements;

	public class ImageBaselineDto
	{
		public Guid AttributeTypeKey { get; set; }

		public Guid WoundId { get; set; }

		public OffsetDateTime WoundBaselineDate { get; set; }

		public Guid? AssessmentId { get; set; }

		public OffsetDateTime? AssessmentDate { get; set; }

		public double? Area { get; set; }

		/// <summary>
		/// The ?. lets a baseline without an assessment map to a null AssessmentDate, while
		/// WoundBaselineDate is always converted.
		/// </summary>
		public static ImageBaselineDto Map(ImageBaseline imageBaseline)
		{
			return new ImageBaselineDto
			       {
				       Area = imageBaseline.Area,
				       AssessmentDate = imageBaseline.AssessmentDate?.ToOffsetDateTime(),
				       AssessmentId = imageBaseline.AssessmentId,
				       AttributeTypeKey = imageBaseline.AttributeTypeKey,
				       WoundBaselineDate = imageBaseline.WoundBaselineDate.ToOffsetDateTime(),
				       WoundId = imageBaseline.WoundId
			       };
		}
	}
}
