/*
 * Compares two point lists element by element in order. Two null lists count as equal, a single
 * null list does not, and lists of different lengths never match.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Silhouette.Api.Image
{
    public static class PointFListComparer
    {
        public static bool Equal(IReadOnlyList<PointF> a, IReadOnlyList<PointF> b)
        {
            if (a == null)
            {
                return b == null;
            }

            if (b == null)
            {
                return false;
            }

            if (a.Count != b.Count)
            {
                return false;
            }

            for (var i=0; i<a.Count; i++)
            {
                // PointF inequality compares X and Y exactly, so points that differ by any
                // fraction count as different.
                if (a[i] != b[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
