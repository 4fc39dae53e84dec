/*
 * Describes one entry of a hierarchy linked by the nullable ParentId, with level, order, text,
 * abbreviation and code.
 */
namespace Silhouette.Api.Wound.Dto
{
	using System;

	public class AnatomyDto
	{
		public string Text { get; set; }

		public string Abbrev { get; set; }

		public string Description { get; set; }

		public int Level { get; set; }

		public Guid Id { get; set; }

		public Guid? ParentId { get; set; }

		public int Order { get; set; }

		public bool AllowText { get; set; }

		public string Code { get; set; }
	}
}
