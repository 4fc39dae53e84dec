// Stand-in for NPlot.IDrawable (NPlot is not served): something a plot surface draws in its plot area.
using System.Drawing;

namespace NPlot
{
    public interface IDrawable
    {
        /// <summary>
        /// Draws in the plot area, mapping world values through the two axes.
        /// </summary>
        void Draw(Graphics g, Rectangle plotArea, Axis xAxis, Axis yAxis);
    }
}
