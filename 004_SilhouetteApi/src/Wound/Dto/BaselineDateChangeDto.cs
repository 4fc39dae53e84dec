/*
 * Carries a baseline date with its offset and a time zone id.
 */
using NodaTime;

namespace Silhouette.Api.Wound.Dto
{
	public class BaselineDateChangeDto
	{
		public OffsetDateTime Date { get; set; }

		public string TimeZoneId { get; set; }
	}
}
