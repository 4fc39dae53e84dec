/*
 * Display row for a wound state: id, active flag, and a lookup id with its text.
 */
using System;

namespace Silhouette.Api.Wound.Dto
{
	public class WoundStateDisplayDto
	{
		public Guid Id { get; set; }

		public bool IsActive { get; set; }

		public Guid AttributeLookupId { get; set; }

		public string AttributeLookupText { get; set; }
	}
}
