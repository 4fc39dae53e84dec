// Stand-in for NPlot.Grid (NPlot is not served): grid lines drawn at the axes' tick positions.
using System.Drawing;

namespace NPlot
{
    public class Grid : IDrawable
    {
        public enum GridType
        {
            None,
            Coarse,
            Fine
        }

        public GridType HorizontalGridType { get; set; } = GridType.Coarse;

        public GridType VerticalGridType { get; set; } = GridType.Coarse;

        public void Draw(Graphics g, Rectangle plotArea, Axis xAxis, Axis yAxis)
        {
            // Fine lines are thin and light; coarse ones a little darker.
            if (VerticalGridType != GridType.None)
            {
                using (Pen pen = GridPen(VerticalGridType))
                {
                    foreach (double x in xAxis.GetTicks())
                    {
                        float px = xAxis.WorldToPhysical(x, plotArea.Left, plotArea.Right);
                        g.DrawLine(pen, px, plotArea.Top, px, plotArea.Bottom);
                    }
                }
            }

            if (HorizontalGridType != GridType.None)
            {
                using (Pen pen = GridPen(HorizontalGridType))
                {
                    foreach (double y in yAxis.GetTicks())
                    {
                        float py = yAxis.WorldToPhysical(y, plotArea.Bottom, plotArea.Top);
                        g.DrawLine(pen, plotArea.Left, py, plotArea.Right, py);
                    }
                }
            }
        }

        private static Pen GridPen(GridType type)
        {
            return type == GridType.Fine ? new Pen(Color.FromArgb(220, 220, 220), 0.5f) : new Pen(Color.LightGray, 1f);
        }
    }
}
