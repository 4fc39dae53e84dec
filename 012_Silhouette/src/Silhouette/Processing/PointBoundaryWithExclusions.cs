using System;
using System.Collections.Generic;

namespace Silhouette.Processing
{
	/// <summary>
	/// Format for a wound boundary, along with a list of boundaries that
	/// should be excluded from it
	/// </summary>
	public class PointBoundaryWithExclusions
	{
		/// <summary>
		/// The array of points that make up the
		/// wound to be drawn
		/// </summary>
		public PointBoundary BoundaryToDraw { get; }

		/// <summary>
		/// The list of point boundaries that fall within the wound
		/// to be drawn, and should be "subtracted"
		/// </summary>
		public List<PointBoundary> Exclusions { get; }

		/// <summary>
		/// Both arguments are required. An empty exclusion list is allowed, but null is rejected.
		/// </summary>
		public PointBoundaryWithExclusions(PointBoundary boundaryToDraw, List<PointBoundary> exclusions)
		{
			BoundaryToDraw = boundaryToDraw ?? throw new ArgumentNullException(nameof(boundaryToDraw));
			Exclusions = exclusions ?? throw new ArgumentNullException(nameof(exclusions));
		}
	}
}
