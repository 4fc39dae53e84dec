// Stand-in for NPlot.PointPlot (NPlot is not served): draws its marker at each data point.
using System.Collections.Generic;
using System.Drawing;

namespace NPlot
{
    public class PointPlot : BasePlot
    {
        public Marker Marker { get; set; } = new Marker(Marker.MarkerType.Diamond, 4, Color.Black);

        public override void Draw(Graphics g, Rectangle plotArea, Axis xAxis, Axis yAxis)
        {
            foreach (KeyValuePair<double, double> point in GetPoints())
            {
                Marker.Draw(g, ToPhysical(point, plotArea, xAxis, yAxis));
            }
        }
    }
}
