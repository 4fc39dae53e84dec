using System.Drawing;

namespace Silhouette.Processing.Experimental
{
	/// <summary>
	/// For modelling an Edge
	/// </summary>
	internal class PolyEdge
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PolyEdge"/> class.
		/// </summary>
		/// <param name="startPos">The start position.</param>
		/// <param name="side">The side.</param>
		public PolyEdge(PointF startPos, LineSide side)
		{
			// Next and Prev stay null here; whoever links edges must set both directions, since
			// nothing in this class keeps them consistent. DistOnLine starts at 0 and every flag
			// at false.
			StartPos = startPos;
			StartSide = side;
			DistOnLine = 0.0f;
			IsSrcEdge = false;
			IsDstEdge = false;
			Visited = false;
		}

		/// <summary>
		/// Gets or sets the start position.
		/// </summary>
		/// <value>
		/// The start pos.
		/// </value>
		public PointF StartPos { get; set; }

		/// <summary>
		/// Gets or sets the start side.
		/// </summary>
		/// <value>
		/// The start side.
		/// </value>
		public LineSide StartSide { get; set; }

		/// <summary>
		/// Gets or sets the next.
		/// </summary>
		/// <value>
		/// The next.
		/// </value>
		public PolyEdge Next { get; set; }

		/// <summary>
		/// Gets or sets the previous.
		/// </summary>
		/// <value>
		/// The previous.
		/// </value>
		public PolyEdge Prev { get; set; }

		/// <summary>
		/// Gets or sets the distance on line.
		/// </summary>
		/// <value>
		/// The distance on line.
		/// </value>
		public float DistOnLine { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is source edge.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is source edge; otherwise, <c>false</c>.
		/// </value>
		public bool IsSrcEdge { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is destination edge.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is destination edge; otherwise, <c>false</c>.
		/// </value>
		public bool IsDstEdge { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is visited.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is visited; otherwise, <c>false</c>.
		/// </value>
		public bool Visited { get; set; }
	}
}
