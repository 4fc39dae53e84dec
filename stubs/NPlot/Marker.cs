// Stand-in for NPlot.Marker (NPlot is not served): the symbol drawn at each point of a PointPlot.
using System.Drawing;

namespace NPlot
{
    public class Marker
    {
        public enum MarkerType
        {
            Diamond,
            DiamondWithCross,
            FilledCircle
        }

        public Marker(MarkerType type, int size, Color color)
        {
            Type = type;
            Size = size;
            Color = color;
        }

        public MarkerType Type { get; set; }

        public int Size { get; set; }

        public Color Color { get; set; }

        internal void Draw(Graphics g, PointF p)
        {
            float h = Size / 2f;
            using (Pen pen = new Pen(Color, 1f))
            using (Brush brush = new SolidBrush(Color))
            {
                switch (Type)
                {
                    case MarkerType.FilledCircle:
                        g.FillEllipse(brush, p.X - h, p.Y - h, Size, Size);
                        break;

                    case MarkerType.DiamondWithCross:
                        g.DrawPolygon(pen, Diamond(p, h));
                        g.DrawLine(pen, p.X - h, p.Y, p.X + h, p.Y);
                        g.DrawLine(pen, p.X, p.Y - h, p.X, p.Y + h);
                        break;

                    default:
                        g.DrawPolygon(pen, Diamond(p, h));
                        break;
                }
            }
        }

        private static PointF[] Diamond(PointF p, float h)
        {
            return new[] { new PointF(p.X, p.Y - h), new PointF(p.X + h, p.Y), new PointF(p.X, p.Y + h), new PointF(p.X - h, p.Y) };
        }
    }
}
