using System.Collections.Generic;
using Galtetec.Geometry;

namespace Silhouette.Processing.Experimental
{
    /// <summary>
    /// https://github.com/CloudCompare/CloudCompare/blob/master/CC%20Library/ccIntersectionSplit.cpp
    /// </summary>
    interface IPolySplitter
    {
        /// <summary>
        /// The interface has no modifier, so it is internal to this assembly and its members are
        /// implicitly public.
        /// </summary>
        List<polygon> Split(polygon polygon, line line);

        void SplitEdges(polygon poly, line line);

        /// <summary>
        /// SortEdges takes no polygon, so any edges it sorts must be held by the implementation
        /// itself.
        /// </summary>
        void SortEdges(line line);

        /// <summary>
        /// Split each polygon
        /// </summary>
        void SplitPolygon();

        /// <summary>
        /// Figure out which polygons are now whole.
        /// </summary>
        /// <returns></returns>
        List<polygon> CollectPolys();

        /// <summary>
        /// In case of error...
        /// </summary>
        void VerifyCycles();

        /// <summary>
        /// Line between two edges on two polygons so the polygon 
        /// pass between the edges.
        /// </summary>
        void CreateBridge(PolyEdge srcEdge, PolyEdge dstEdge);
    }
}
