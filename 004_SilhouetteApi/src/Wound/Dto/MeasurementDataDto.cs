/*
 * One point in a wound's measurement series for an assessment. It holds nullable area, perimeter,
 * area-reduction, depth and volume values, the days since baseline and whether this point is the
 * baseline.
 */
namespace Silhouette.Api.Wound.Dto
{

	using System;

	using NodaTime;

	public class MeasurementDataDto
	{
		public OffsetDateTime Date { get; set; }

		public double? Area { get; set; }

		public double? Perimeter { get; set; }

		public double? AreaReduction { get; set; }

		public int? DaysSinceBaseline { get; set; }

		public bool IsBaseline { get; set; }

		public double? MaxDepth { get; set; }

		public double? MeanDepth { get; set; }

		public double? Volume { get; set; }

		public Guid AssessmentId { get; set; }
	}
}
