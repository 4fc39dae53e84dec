// Stand-in for NPlot.PlotSurface2D (NPlot is not served): the axis positions a drawable is added against.
namespace NPlot
{
    public class PlotSurface2D
    {
        public enum XAxisPosition
        {
            Top,
            Bottom
        }

        public enum YAxisPosition
        {
            Left,
            Right
        }
    }
}
