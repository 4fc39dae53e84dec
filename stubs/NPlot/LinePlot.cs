// Stand-in for NPlot.LinePlot (NPlot is not served): joins the data points with straight lines.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace NPlot
{
    public class LinePlot : BasePlot
    {
        public Color Color { get; set; } = Color.Black;

        public override void Draw(Graphics g, Rectangle plotArea, Axis xAxis, Axis yAxis)
        {
            List<PointF> points = GetPoints().Select(p => ToPhysical(p, plotArea, xAxis, yAxis)).ToList();
            if (points.Count < 2)
            {
                return;
            }

            using (Pen pen = new Pen(Color, 1f))
            {
                g.DrawLines(pen, points.ToArray());
            }
        }
    }
}
