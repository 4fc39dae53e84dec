using DotNetMatrix;
using System;
using System.Collections.Generic;

namespace Silhouette.Processing.BoundaryDetection
{
    //  Various Legacy Code around outline alignment and snapping

    public static class EdgeSnap
    {
        public class BoundaryRefiningSettings
        {
            public int SnapDistance { get; set; }
            public double ResampleDistance { get; set; }
            public int Iterations { get; set; }
        }

        /// <summary>
        /// Returns the number of outer passes, which always equals settings.Iterations. The start
        /// points are copied, so the caller's list is left unchanged.
        /// </summary>
        public static int SnapToEdge(GeneralMatrix edgeMaskImage, List<PointI> startLocs, BoundaryRefiningSettings settings, out List<PointI> snappedLocs, out List<PointI> resampledLocs, bool closed = true)
        {
            // In each iteration, the location of the resampled outline points are aligned
            // E.g. t = 100, 110, 120 px. to the edge of the edgeMaskImage by moving to other points 
            // in the edgeMaskImage if needed. The locations are then resampled
            // again e.g. t = 92, 112, 118 px, then the process is repeated, E.g. t=91, 117, 118 px. 

            snappedLocs = new List<PointI>();
            resampledLocs = new List<PointI>(startLocs);
            int outerIterations = 0;

            for (outerIterations = 0; outerIterations < settings.Iterations; outerIterations++)
            {
                snappedLocs.Clear();

                // Points that snap to a pixel already taken are dropped, so several seeds
                // collapsing onto one edge pixel count once before resampling.
                foreach (PointI pt in resampledLocs)
                {
                    PointI np = AlignPt2Edge(edgeMaskImage, pt, settings.SnapDistance);
                    bool unique = true;
                    foreach (PointI p in snappedLocs)
                    {
                        if (p.X == np.X && p.Y == np.Y)
                        {
                            unique = false;
                        }
                    }
                    if (unique)
                    {
                        snappedLocs.Add(np);
                    }
                }

                resampledLocs = Fitting.ResamplePoints(snappedLocs, settings.ResampleDistance, closed);
            }

            return outerIterations;
        }


        /// <summary>
        /// The last argument is a percentage of the larger image side, e.g. 5 on a 640 by 480 image
        /// gives 32 pixels of search; the default, 100, searches the whole image.
        /// </summary>
        public static PointI AlignPt2Edge(GeneralMatrix maskIn, PointI pt_in, int nPercentage = 100)
        {
            int nRowCount = maskIn.RowDimension;
            int nColCount = maskIn.ColumnDimension;

            int searchDistance = (Math.Max(nColCount, nRowCount) * nPercentage) / 100;
            int i, j;
            // PointI.X is a column and Y is a row; x and y here are swapped to row and column for
            // GetElement.
            int x = pt_in.Y;
            int y = pt_in.X;
            int nDX, nDY = 0;

            PointI closestPt = pt_in;
            // A point already on a nonzero pixel is returned unchanged.
            if (maskIn.GetElement(x, y) != 0)
            {
                return closestPt;
            }

            int[] colArray;
            int[] rowArray;

            // The search grows ring by ring and returns the first hit, so the result is the
            // nearest pixel by ring, not by true distance. Within a ring, the order of the offsets
            // decides which pixel wins a tie.
            for (i = 1; i <= searchDistance; i++)
            {
                for (j = 0; j <= i; j++)
                {
                    // Offsets on the axes or the diagonals give 4 distinct cells; the other
                    // offsets give 8.
                    if (j == 0 || i == j)
                    {
                        int[] col = { j, -i, i, -j };
                        int[] row = { i, j, -j, -i };
                        colArray = (int[])col.Clone();
                        rowArray = (int[])row.Clone();
                    }
                    else
                    {
                        int[] col = { -i, -i, i, i, -j, -j, j, j };
                        int[] row = { j, -j, j, -j, i, -i, i, -i };
                        colArray = (int[])col.Clone();
                        rowArray = (int[])row.Clone();
                    }

                    for (int k = 0; k < colArray.Length; k++)
                    {
                        nDX = x + colArray[k];
                        nDY = y + rowArray[k];
                        // Cells outside the image and cells at zero or below are skipped.
                        if (nDX < 0 || nDX >= nRowCount || nDY < 0 || nDY >= nColCount || maskIn.GetElement(nDX, nDY) <= 0)
                        {
                            continue;
                        }

                        closestPt.X = nDY;
                        closestPt.Y = nDX;
                        return closestPt;
                    }
                }
            }
            // If nothing is found within the search distance, the point stays where it is.
            return pt_in;
        }
    }
}
