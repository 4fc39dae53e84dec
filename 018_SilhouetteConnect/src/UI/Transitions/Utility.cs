using System;

namespace Silhouette.Connect.UI.Transitions
{
    /// <summary>
    /// Interpolation between a start and an end value; a percentage of 0 gives the start, 1 the end.
    /// </summary>
    internal static class Utility
    {
        public static int interpolate(int iStart, int iEnd, double dPercentage)
        {
            return (int)Math.Round(iStart + (iEnd - iStart) * dPercentage);
        }

        public static double interpolate(double dStart, double dEnd, double dPercentage)
        {
            return dStart + (dEnd - dStart) * dPercentage;
        }

        public static float interpolate(float fStart, float fEnd, double dPercentage)
        {
            return (float)(fStart + (fEnd - fStart) * dPercentage);
        }
    }
}
