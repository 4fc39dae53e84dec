/*
 * Carries an anatomical site's id, abbreviation and text.
 */
using System;

namespace Silhouette.Api.Wound.Dto
{
	public class AnatomicalSiteDto
	{
		public Guid Id { get; set; }

		public string Abbreviation { get; set; }

		public string Text { get; set; }
	}
}
