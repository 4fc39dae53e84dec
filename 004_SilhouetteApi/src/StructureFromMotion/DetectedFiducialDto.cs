/*
 * Holds the id, the centre, two edge points and the outline points of one detected fiducial.
 */
namespace Silhouette.Api.StructureFromMotion
{
	using System;

	using Silhouette.Api.Image.Dtos;

	public class DetectedFiducialDto
	{
		public Guid Id { get; set; }

		public IcPoint Center { get; set; }

		public IcPoint Edge1 { get; set; }

		public IcPoint Edge2 { get; set; }

		public IcPoint[] Outline { get; set; }
	}
}
