using System.Collections.Generic;

namespace Silhouette.Processing
{
    /// <summary>
    /// A run of outline points added in one go, numbered by Index in the order the runs were
    /// started.
    /// </summary>
    public class SegmentF
    {
        public int Index { get; set; }

        public List<EditPointF> Points { get; set; } = new List<EditPointF>();
    }
}
