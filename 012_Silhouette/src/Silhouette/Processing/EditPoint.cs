/*
 * Holds boundary points that carry an IsGenerated flag, in an integer version and a floating-point
 * version, plus triplet types that group three such points. PointBoundary stores EditPointF
 * objects in its segments and returns a PointFTriplet of previous, nearest and next point from
 * GetNearestPoint.
 */
using System.Drawing;

namespace Silhouette.Processing
{
    public class EditPoint
    {
        private Point point;
        public Point Point { get => point; set => point = value; }
        public bool IsGenerated { get; set; } //Is this point added automatically to round nearby points off?

        public EditPoint(Point point)
            : this(point, false)
        {
        }

        public EditPoint(Point point, bool isGenerated)
        {
            this.point = point;
            this.IsGenerated = isGenerated;
        }
    }

    public class PointTriplet
    {
        public EditPoint P1 { get; set; }
        public EditPoint P2 { get; set; }
        public EditPoint P3 { get; set; }
        public PointTriplet(EditPoint p1, EditPoint p2, EditPoint p3)
        {
            this.P1 = p1;
            this.P2 = p2;
            this.P3 = p3;
        }
    }

    /// <summary>
    /// No Equals override is shown, so list lookups such as IndexOf match an EditPointF by
    /// reference, not by coordinates.
    /// </summary>
    public class EditPointF
    {
        private PointF point;
        public PointF Point { get => point; set => point = value; }
        public bool IsGenerated { get; set; } //Is this point added automatically to round nearby points off?

        public EditPointF(PointF point)
            : this(point, false)
        {
        }

        public EditPointF(PointF point, bool isGenerated)
        {
            this.point = point;
            this.IsGenerated = isGenerated;
        }
    }

    /// <summary>
    /// The members can be null: GetNearestPoint leaves all three null when the boundary has no
    /// points.
    /// </summary>
    public class PointFTriplet
    {
        public EditPointF P1 { get; set; }
        public EditPointF P2 { get; set; }
        public EditPointF P3 { get; set; }
        public PointFTriplet(EditPointF p1, EditPointF p2, EditPointF p3)
        {
            this.P1 = p1;
            this.P2 = p2;
            this.P3 = p3;
        }
    }
}
