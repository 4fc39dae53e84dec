/*
 * One drawn outline as an array of points, flagged when it is an island.
 */
using System.Drawing;

// ReSharper disable once CheckNamespace

namespace Silhouette.DataAccess.DataTypes
{
    public class OutlineDetails
    {
        public bool IsIsland { get; set; }
        public PointF[] Outline { get; set; }
    }
}
