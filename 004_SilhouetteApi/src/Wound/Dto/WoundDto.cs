/*
 * Outgoing view of a wound: id, label, optional X/Y coordinates, anatomy id and abbreviation,
 * patient, a WoundStateDto, active flag, index, and baseline date with its time zone id.
 */
using System;

using NodaTime;

namespace Silhouette.Api.Wound.Dto
{
	public class WoundDto
	{
		public Guid Id { get; set; }

		public string Label { get; set; }

		public int? CoorX { get; set; }

		public int? CoorY { get; set; }

		public Guid AnatomyId { get; set; }

		public string Abbreviation { get; set; }

		public string AuxText { get; set; }

		public Guid PatientId { get; set; }

		public WoundStateDto WoundState { get; set; }

		public bool IsActive { get; set; }

		public int Index { get; set; }

		public OffsetDateTime BaselineDate { get; set; }

		public string BaselineTimeZoneId { get; set; }
	}
}
