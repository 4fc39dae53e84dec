using System;
using System.Collections.Generic;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Orders version strings part by part ("1.10.0" after "1.9.2"): parts that are numbers
    /// compare as numbers, other parts as text, and a version with more parts comes after its
    /// prefix.
    /// </summary>
    public class SoftwareVersionComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;

            string[] xParts = x.Split('.');
            string[] yParts = y.Split('.');

            for (int i = 0; i < Math.Min(xParts.Length, yParts.Length); i++)
            {
                int result = long.TryParse(xParts[i], out long xNumber) && long.TryParse(yParts[i], out long yNumber)
                    ? xNumber.CompareTo(yNumber)
                    : string.Compare(xParts[i], yParts[i], StringComparison.OrdinalIgnoreCase);

                if (result != 0)
                {
                    return result;
                }
            }

            return xParts.Length.CompareTo(yParts.Length);
        }
    }
}
