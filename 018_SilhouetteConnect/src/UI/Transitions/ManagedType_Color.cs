/*
 * Lets the transition engine animate System.Drawing.Color values. copy rebuilds the colour from
 * its packed ARGB integer. getIntermediateValue interpolates alpha, red, green and blue separately
 * with Utility.interpolate and recombines them.
 */
using System.Drawing;

namespace Silhouette.Connect.UI.Transitions
{
    class ManagedType_Color : IManagedType
    {
        public System.Type getManagedType()
        {
            return typeof(System.Drawing.Color);
        }

        public object copy(object o)
        {
            var c = (System.Drawing.Color)o;
            // Rebuilding from ToArgb keeps all four channel values but drops any named-colour
            // identity.
            return System.Drawing.Color.FromArgb(c.ToArgb());
        }

        public object getIntermediateValue(object start, object end, double dPercentage)
        {
            var cStart = (System.Drawing.Color)start;
            var cEnd = (System.Drawing.Color)end;

            int r1 = cStart.R;
            int g1 = cStart.G;
            int b1 = cStart.B;
            int a1 = cStart.A;

            int r2 = cEnd.R;
            int g2 = cEnd.G;
            int b2 = cEnd.B;
            int a2 = cEnd.A;

            int r3 = Utility.interpolate(r1, r2, dPercentage);
            int g3 = Utility.interpolate(g1, g2, dPercentage);
            int b3 = Utility.interpolate(b1, b2, dPercentage);
            int a3 = Utility.interpolate(a1, a2, dPercentage);

            // FromArgb takes alpha as its first argument.
            return System.Drawing.Color.FromArgb(a3, r3, g3, b3);
        }
    }

}
