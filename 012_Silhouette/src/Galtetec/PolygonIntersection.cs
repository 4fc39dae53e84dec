using System.Collections.Generic;
using System.Linq;

namespace Galtetec
{
	namespace Geometry
	{
		/// <summary>
		/// Holds no logic beyond HasIntersections; every other member is set by whoever computes
		/// the crossing, so this class does not keep the start and end vectors, the line and the
		/// list consistent.
		/// </summary>
		public sealed class PolygonIntersection
		{
			public PolygonIntersection()
			{
				// Starts as an empty list, so HasIntersections is false until a crossing is added;
				// since the setter may later assign null, HasIntersections still tests for null.
				this.Intersections = new List<vector>();
			}

			/// <summary>
			/// Gets or sets a value indicating whether the <see cref="Line"/> is inside of the polygon.
			/// </summary>
			/// <value><c>true</c> if is inside polygon; otherwise, <c>false</c>.</value>
			public bool IsInsidePolygon { get; set; }

			/// <summary>
			/// Gets or sets the start vector of the <see cref="line"/>.
			/// </summary>
			/// <value>The start vector.</value>
			public vector StartVector { get; set; }

			/// <summary>
			/// Gets or sets the end vector of the <see cref="line"/>.
			/// </summary>
			/// <value>The end vector.</value>
			public vector EndVector { get; set; }

			/// <summary>
			/// Gets or sets the line.
			/// </summary>
			/// <value>The line.</value>
			public line Line { get; set; }

			/// <summary>
			/// Gets or sets the intersections.
			/// </summary>
			/// <value>The intersections.</value>
			public List<vector> Intersections { get; set; }

			/// <summary>
			/// Gets or sets the sequence number.
			/// </summary>
			/// <value>The sequence number.</value>
			public int SequenceNumber { get; set; }

			/// <summary>
			/// Gets a value indicating whether <see cref="Intersections" /> is not null and they are any in it.
			/// </summary>
			/// <value><c>true</c> if has intersections; otherwise, <c>false</c>.</value>
			public bool HasIntersections { get { return this.Intersections != null && this.Intersections.Any(); } }
		}
	}
}
