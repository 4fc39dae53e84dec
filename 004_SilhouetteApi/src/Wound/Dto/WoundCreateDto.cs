/*
 * Input for creating or updating a wound; WoundValidator requires Id only on update.
 */
using System;

namespace Silhouette.Api.Wound.Dto
{
	public class WoundCreateDto
	{
		public Guid? Id { get; set; }

		public Guid PatientId { get; set; }

		public Guid AnatomyId { get; set; }

		public string AuxText { get; set; }

		public WoundStateDto WoundState { get; set; }
	}
}
