/*
 * Models a closed two-dimensional polygon from a list of vectors. The vertex list, the edge list
 * derived from it and the bounding corners are all set at construction. It answers point, segment
 * and polygon relation queries and derives a pair of extent lines by several methods. Point tests
 * cast a horizontal line leftwards from the point and count boundary crossings, returning 1
 * inside, 0 on the boundary and -1 outside; the segment and polygon tests build on those results.
 * Point results and non-empty segment results are cached in dictionaries filled on demand, so they
 * stay valid only while the vertices and edges are left unchanged. Each uncached point test
 * reassigns FilteredVertex and FilteredAscendingEdgeMinY, and its two private helpers read them,
 * so those helpers only make sense during that call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using DotNetMatrix;

using OpenTK;

using Silhouette.Processing;
using Silhouette.Processing.Experimental;

namespace Galtetec.Geometry
{
    /// <summary>
    /// Edge i runs from Vertex[i] to Vertex[(i + 1) % n] as a start point plus a ray, so Edge and
    /// Vertex share indexes and the last edge closes the ring back to Vertex[0].
    /// </summary>
    public class polygon
    {
        /// <summary>
        /// All extent methods
        /// </summary>
        public enum ExtentMethod
        {
            /// <summary>
            /// key 0
            /// </summary>
            SmallestRectangle = 0,
            /// <summary>
            /// key 1
            /// </summary>
            NorthSouthEastWest_EastWestIsLength = 1,
            /// <summary>
            /// key 5
            /// </summary>
            NorthSouthEastWest_NorthSouthIsLength = 5,
            /// <summary>
            /// key 3
            /// </summary>
            LongestAxis = 3,
            /// <summary>
            /// key 4
            /// </summary>
            LongestAxis_Inside = 4,
            /// <summary>
            /// key 6
            /// </summary>
            NorthSouthEastWestRectangle_NorthSouthIsLength = 6,
            /// <summary>
            /// key 7
            /// </summary>
            NorthSouthEastWestRectangle_EastWestIsLength = 7
        }
        /// <summary>
        /// Each read builds a fresh list pairing a display label with an ExtentMethod value boxed
        /// as object; it covers four of the seven members.
        /// </summary>
        [Obsolete("Only used in v3 and does not contain the full list of supported techniques.")]
        static public List<KeyValuePair<string, object>> AxisMethods{
            get {
                return new List<KeyValuePair<string, object>> {
                    new KeyValuePair<string, object>("Longest Axis", ExtentMethod.LongestAxis),
                    new KeyValuePair<string, object>("North South East West (East/West is Length)", ExtentMethod.NorthSouthEastWest_EastWestIsLength),
                    new KeyValuePair<string, object>("North South East West (North/South is Length)", ExtentMethod.NorthSouthEastWest_NorthSouthIsLength),
                    new KeyValuePair<string, object>("Smallest Rectangle", ExtentMethod.SmallestRectangle)
                };
            }
        }
        #region Member Attributes
        /// <summary>
        /// Slack used to widen the bounding-box test, to match a point to a nearby vertex and to
        /// compare segment positions with 1.
        /// </summary>
        private const double Tolerance = 1.0000000116860974E-07;
        /// <summary>
        /// Filled from the constructor input in the same order; Edge, Min, Max, the sorted edge
        /// list and every cache are derived from it once and are not rebuilt if it changes.
        /// </summary>
        public List<vector> Vertex;
        /// <summary>
        /// The vertex list scanned by the latest uncached point test: either Vertex itself, or a
        /// variant in which runs of vertices lying exactly at the test y are reduced to their first
        /// member.
        /// </summary>
        public List<vector> FilteredVertex;
        public List<line> Edge;
        /// <summary>
        /// Used as the lower and upper corners of the axis-aligned bounding box, by the box test
        /// and by the rectangle extent methods.
        /// </summary>
        public readonly vector Min;
        public readonly vector Max;
        private List<double> Value;
        /// <summary>
        /// Filled lazily by Area and Perimeter, where 0 means not yet computed, so a polygon whose
        /// true value is 0 recomputes it on every read.
        /// </summary>
        private double area;
        private double perimeter;
        /// <summary>
        /// Pairs of (edge index, lower y of the edge's two endpoints), sorted once in the
        /// constructor; the point test walks it from the front and stops at the first entry above
        /// the test y.
        /// </summary>
        private List<tuple> AscendingEdgeMinY;
        /// <summary>
        /// Set together with FilteredVertex, and its indexes refer to FilteredVertex.
        /// </summary>
        private List<tuple> FilteredAscendingEdgeMinY;
        /// <summary>
        /// Groups vertices by exact y value; the point test uses it to see whether more than one
        /// vertex lies on the horizontal line through the tested point.
        /// </summary>
        ILookup<double, vector> LookupVectors;
        /// <summary>
        /// Keyed by exact test y; holds the sorted edge list and the filtered vertex list built for
        /// that y, so the filtering runs once per distinct y.
        /// </summary>
        private Dictionary<double, Tuple<List<tuple>, List<vector>>> cleanedVectorsAndTuples;
        // Cache data results: pointbeingtested and it's results of - (m is x is to the left of input ,p is not inside),  (p is inside polygon)
        private Dictionary<Tuple<double, double>, int> recordedPointIntersects;
        // Cache data results: lineBeingTested and it's results of  exists/doesn't exist
        private Dictionary<line, double[]> recordedLineIntersects;
        #endregion Member Attributes
        # region Constructor and Destructor

        /// <summary>
        /// ToList materialises the sequence before the list constructor runs, so a null sequence
        /// fails inside ToList rather than at the null check below.
        /// </summary>
        public polygon(IEnumerable<vector> xy)
            : this(xy.ToList())
        {
        }

        //Updated to use a collection of vectors instead of a matrix
        public polygon(List<vector> xy)
        {
            if (xy == null)
            {
                throw new ArgumentNullException("xy", "Null vector list detected");
            }

            // A ring needs at least three vertices; the message appends the coordinates of each
            // input vector.
            if (xy.Count < 3)
            {
                throw new ArgumentException("Input vector list contains less than 3 vectors." + BuildVectorStringForException(xy), "xy");
            }
            Vertex = new List<vector>(xy.Count);
            Edge = new List<line>(xy.Count);
            for (int i = 0; i < xy.Count; i++)
            {
                // A single NaN or non-two-dimensional vector rejects the whole list, and the
                // exception text lists every input vector.
                if (xy[i].IsNaN || xy[i].Dim != 2)
                {
                    throw new ArgumentOutOfRangeException("xy", string.Format("Vector is NaN or Dim is not equal to 2. IsNaN:{0}  Dim:{1}.", xy[i].IsNaN, xy[i].Dim) + BuildVectorStringForException(xy));
                }
                Vertex.Add(new vector(xy[i]));   // Equal to xy + Vector of Zeros

                // All the lines, euccept the last one is in order. The last one goes from the final point
                // back to the first point. [so we record the final and 1st points twice in the
                // polygon'Vertex' array.]
                Edge.Add(new line(Vertex[i], (xy[(i + 1) % xy.Count] - xy[i])));
            }

            Value = new List<double>(xy.Count + 1);

            this.area = 0;
            this.perimeter = 0;

            // Create shortcuts of min and max positions of the vertices
            this.Min = vector.Min(xy);
            this.Max = vector.Max(xy);

            // Create a list of edge indexes paired with the minimum y values of their vertices
            AscendingEdgeMinY = new List<tuple>(this.Vertex.Count);
            for (int i = 0; i < this.Vertex.Count; i++)
            {
                // For vertices (0,3),(2,1),(5,4), edge 0 gets lower y 1, edge 1 gets 1, and edge
                // 2, which closes back to (0,3), gets 3.
                AscendingEdgeMinY.Add(new tuple(i, vector.Min(this.Vertex[i], this.Vertex[(i + 1) % this.Vertex.Count]).y));
            }

            // The early stop in the point test depends on this order being ascending by value.
            AscendingEdgeMinY.Sort(new tuple.sorter(true));

            // Keys are exact doubles, so a vertex whose y differs from the test y only by rounding
            // is not grouped with it.
            LookupVectors = this.Vertex.ToLookup(vector => vector.y);

            //Create multiple dictionary caches.
            cleanedVectorsAndTuples = new Dictionary<double, Tuple<List<tuple>, List<vector>>>();
            // Cache data results: pointbeingtested and it's results of - (m is x is to the left of input ,p is not inside),  (p is inside polygon)
            recordedPointIntersects = new Dictionary<Tuple<double, double>, int>();
            // Cache data results: lineBeingTested and it's results of  exists/doesn't exist
            recordedLineIntersects = new Dictionary<line, double[]>();
        }


        //Updated to use the vector class
        public double Area
        {
            get
            {
                // Computed on first read and kept in the field; Perimeter follows the same
                // pattern.
                if (area == 0)
                {
                    for (int i = 0; i < Edge.Count; i++)
                    {
                        // Each edge adds its x run times the mean height of its two ends above
                        // Min.y, a signed trapezoid. For the square (0,0),(1,0),(1,1),(0,1) only
                        // the top edge adds anything, with run -1 and height 1, giving -1; Abs
                        // turns this into 1 whichever way the vertices wind.
                        area += Edge[i].ray.x * (Edge[i].point.y + Edge[i].ray.y / 2 - Min.y);                        
                    }
                    area = Math.Abs(area);
                }

                return area;
            }
        }


        //Updated to use the vector class
        public double Perimeter
        {
            get
            {
                if (perimeter == 0)
                {
                    for (int i = 0; i < Edge.Count; i++)
                    {
                        // Sum of the edge lengths, the closing edge included.
                        perimeter += Edge[i].ray.Norm;
                    }
                }
                return perimeter;
            }
        }

        public bool SelfIntersecting
        {
            get
            {
                // Runs the full pairwise search on every read; nothing is cached.
                return FirstSelfIntersectionIndexes != null;
            }
        }

        public Tuple<int, int> FirstSelfIntersectionIndexes
        {
            get
            {
                // Visits each unordered pair of distinct edges once and returns the first hit in
                // (i, j) order.
                for (int i = 0; i < this.Edge.Count; i++)
                {
                    for (int j = i; j < this.Edge.Count; j++)
                    {
                        if (i != j)
                        {
                            // Axis-aligned box rejection: if the two edges' ranges do not overlap
                            // in x or in y they cannot meet, so the costlier intersection is
                            // skipped.
                            if (this.Edge[i].Max.x < this.Edge[j].Min.x)
                            {
                                continue;
                            }
                            if (this.Edge[i].Max.y < this.Edge[j].Min.y)
                            {
                                continue;
                            }
                            if (this.Edge[j].Max.x < this.Edge[i].Min.x)
                            {
                                continue;
                            }
                            if (this.Edge[j].Max.y < this.Edge[i].Min.y)
                            {
                                continue;
                            }

                            // The code reads d[0] as the position along Edge[i] and d[1] as the
                            // position along Edge[j], 0 at an edge's start and 1 at its end; a
                            // null result counts as no crossing.
                            double[] d = this.Edge[i] & this.Edge[j];
                            if (d != null && d.Length >= 2)
                            {
                                // Positions are half-open so the vertex shared by neighbouring
                                // edges is not a hit: edges 0 and 1 meet at Vertex[1] with d = (1,
                                // 0), and edges 0 and n-1 meet at Vertex[0] with d = (0, 1), and
                                // both fail every clause, while an interior crossing such as (0.5,
                                // 0.5) passes. Landing exactly on the end of one edge counts only
                                // when the other position is strictly positive.
                                if ((d[0] >= 0 && d[0] < 1) && (d[1] >= 0 && d[1] < 1) || (d[0] == 1 && d[1] > 0) || (d[1] == 1 && d[0] > 0))
                                {
                                    return new Tuple<int, int>(i, j);
                                }
                            }
                        }
                    }
                }

                return null;
            }
        }
        #endregion Class Methods

        #region Utilized methods
        //Updated to use polygon test of teh vector class and a list of vertices as the polygon 
        public bool Inside(vector p)
        {
            // Each of these predicates compares the point test's 1 (inside), 0 (on the boundary)
            // or -1 (outside) with zero; the On variants include boundary points on their side.
            return this.Intersection(p) > 0;
        }

        public bool InsideOn(vector p)
        {
            return this.Intersection(p) >= 0;
        }

        public bool OutsideOn(vector p)
        {
            return this.Intersection(p) <= 0;
        }

        public bool Outside(vector p)
        {
            return this.Intersection(p) < 0;
        }

        //Updated to use the vector class and output a collection of lines instead of a matrix
        public List<line> Extent(ExtentMethod method) 
        {
            // Both entries start as default lines so the cases below can assign by index;
            // extent[0] holds the side the chosen method treats as the length.
            List<line> extent = new List<line>(2);
            extent.Add(new line());
            extent.Add(new line());

            // Null until LongestAxis records its first pair; later reused to hold squared lengths.
            double? extentValueZ = null;

            vector diffVector;
            vector min, max;
            GeneralMatrix matrix;
            List<vector> vertexRow;

            switch (method)
            {
                // method 0 is the approach used in pySTRex v1 and previous
                case ExtentMethod.SmallestRectangle:
                    vector minV = new vector(2), maxV = new vector(2), diff = new vector(2);
                    // Starts far above any real area so the first angle always becomes the
                    // candidate.
                    double zArea = 1e300;
                    double zDegree = 0;
                    // Tries each integer angle from 0 to 179 passed to vector.Rotate, rotating
                    // every vertex and measuring the axis-aligned box of the result.
                    for (int angle = 0; angle < 180; angle++)
                    {
                        // GetMatrix(0, 1, 0, 1) takes the top-left 2x2 block of the rotation so it
                        // can multiply two-dimensional vertices.
                        matrix = vector.Rotate(angle, vector.Axis.Z).GetMatrix(0, 1, 0, 1);
                        vertexRow = vector.Multiply(matrix, this.Vertex);
                        min = vector.Min(vertexRow);
                        max = vector.Max(vertexRow);
                        diff = max - min;
                        double area = diff[0] * diff[1];
                        // Strict less-than keeps the earliest angle when areas tie.
                        if (area < zArea)
                        {
                            minV = min;
                            maxV = max;
                            zArea = area;
                            zDegree = angle;
                        }
                    }
                    diff = maxV - minV;
                    // Builds the two midlines of the chosen box in the rotated frame: extent[0]
                    // spans its width at mid height, and extent[1] spans its height at mid width.
                    // For a box from (0,0) to (4,2), extent[0] starts at (0,1) with ray (4,0), and
                    // extent[1] starts at (2,0) with ray (0,2).
                    extent[0] = new line(minV + new vector(0, diff[1] / 2), new vector(diff[0], 0));
                    extent[1] = new line(minV + new vector(diff[0] / 2, 0), new vector(0, diff[1]));
                    // Rotating by the negated angle carries the midlines back into the polygon's
                    // own frame.
                    matrix = vector.Rotate(-zDegree, vector.Axis.Z).GetMatrix(0, 1, 0, 1);
                    extent[0] = matrix * extent[0];
                    extent[1] = matrix * extent[1];
                    // Makes extent[0] the longer of the two lines.
                    if (extent[0].ray.Norm < extent[1].ray.Norm)
                    {
                        extent.Reverse();
                    }

                    return extent;

                // method 3 is the new recommended method for Extent Calculation in pySTRex v2.
                case ExtentMethod.LongestAxis:
                    // Compares every ordered pair of vertices, each vertex with itself included.
                    // The first comparison seeds the candidate with a zero-length pair, and <=
                    // keeps the earliest of equally distant pairs. For (0,0),(4,0),(4,1),(0,1),
                    // the diagonal from (0,0) to (4,1), with squared length 17, wins, and the
                    // later pair (4,0) to (0,1) ties and is skipped.
                    foreach (vector v1 in this.Vertex)
                        foreach (vector v2 in this.Vertex)
                        {
                            diffVector = v2 - v1; // this is the vector between our candidate pair of points
                            if (extentValueZ != null && diffVector.NormSqr <= extentValueZ)
                                continue; // we only wish to check pairs of points that are further apart than the ones already tested
                            else
                            {
                                // set a new candidate for the length
                                extentValueZ = diffVector.NormSqr;
                                // set a new candidate for an extent rectangle side
                                extent[0] = new line(v1, diffVector);
                            }
                        }
                    // now rotate the found rectangle side vector by 90 degrees
                    //              ...as it's an orthogonal side of the rectangle
                    diffVector = new vector(-extent[0].ray[1], extent[0].ray[0]);
                    // Reset so that any recorded crossing beats it; the scan below keeps the
                    // longest perpendicular run from a vertex to an edge.
                    extentValueZ = double.MinValue;
                    foreach (vector v1 in this.Vertex)
                    {
                        line side2 = new line(v1, diffVector); // find out how long the width rectangle side should be
                        foreach (line poly_seg in this.Edge)
                        {
                            try
                            {
                                // The operator's result is read as (position along side2, position
                                // along poly_seg). Only hits whose edge position lies in (0, 1]
                                // count, and any exception from the operator is swallowed, so that
                                // edge is simply skipped.
                                double[] intersection = side2 & poly_seg;
                                // if we are intersecting the segment then run the test below
                                if ((intersection != null) && (intersection[1] > 0) && (intersection[1] <= 1))
                                {
                                    // side2.Eval gives the hit point, and subtracting v1 gives the
                                    // offset. The side2 position is not checked for sign, so the
                                    // offset may point either way along the perpendicular; only
                                    // its squared length is compared.
                                    vector intersectPoint = side2.Eval(intersection[0]) - v1;
                                    if (intersectPoint.NormSqr > extentValueZ)
                                    {
                                        extentValueZ = intersectPoint.NormSqr;
                                        extent[1] = new line(v1, intersectPoint);
                                    }
                                }
                            }
                            catch
                            {
                                // ignore if intersection testing fails
                            }
                        }
                    }
                    // if nothing found return the diameter
                    if (extent[1].point.Norm == 0)
                        extent[1] = new line(this.Vertex[0], diffVector);

                    // By this point, if extent[1] still had a zero point norm, meaning no crossing
                    // was taken, it has been replaced by the perpendicular from Vertex[0] with the
                    // same length as the long side, since turning a vector by 90 degrees keeps its
                    // length.
                    return extent;

                // methods 1,5 -> this is the old method for calculating the X and Y extents, as inherited from pySTRex.
                case ExtentMethod.NorthSouthEastWest_EastWestIsLength:
                case ExtentMethod.NorthSouthEastWest_NorthSouthIsLength:
                    // find extent along 0
                    extentValueZ = double.MinValue;
                    // From every vertex, a horizontal line is intersected with every edge, and the
                    // longest offset to a hit becomes extent[0]. The (0, 1] edge range drops the
                    // edge that starts at the vertex, while the edge ending there gives a zero
                    // offset, so the vertex itself never beats a real crossing.
                    foreach (vector v1 in this.Vertex)
                    {
                        line side2 = new line(v1, new vector(1, 0));
                        foreach (line poly_seg in this.Edge)
                        {
                            try
                            {
                                double[] intersection = side2 & poly_seg;
                                // if we are intersecting the segment then run the test below
                                if ((intersection != null) && (intersection[1] > 0) && (intersection[1] <= 1))
                                {
                                    vector intersectPoint = side2.Eval(intersection[0]) - v1;
                                    if (intersectPoint.NormSqr > extentValueZ)
                                    {
                                        extentValueZ = intersectPoint.NormSqr;
                                        extent[0] = new line(v1, intersectPoint);
                                    }
                                }
                            }
                            catch
                            {
                                // ignore if intersection testing fails
                            }
                        }
                    }
                    // find extent along 1
                    extentValueZ = double.MinValue;
                    // The same scan with vertical lines fills extent[1].
                    foreach (vector v1 in this.Vertex)
                    {
                        line side2 = new line(v1, new vector(0, 1));
                        foreach (line poly_seg in this.Edge)
                        {
                            try
                            {
                                double[] intersection = side2 & poly_seg;
                                // if we are intersecting the segment then run the test below
                                if ((intersection != null) && (intersection[1] > 0) && (intersection[1] <= 1))
                                {
                                    vector intersectPoint = side2.Eval(intersection[0]) - v1;
                                    if (intersectPoint.NormSqr > extentValueZ)
                                    {
                                        extentValueZ = intersectPoint.NormSqr;
                                        extent[1] = new line(v1, intersectPoint);
                                    }
                                }
                            }
                            catch
                            {
                                // ignore if intersection testing fails
                            }
                        }
                    }
                    // if we are in pySTRex v2 switch the extent's x and y lines
                    if (method == ExtentMethod.NorthSouthEastWest_NorthSouthIsLength)
                    {
                        // Swapping makes the vertical run the length.
                        line swap = extent[0];
                        extent[0] = extent[1];
                        extent[1] = swap;
                    }

                    return extent;

                // methods 6,7 these are new methods allowing us to effectively create a bounding box in either direction across the wave form.
                case ExtentMethod.NorthSouthEastWestRectangle_NorthSouthIsLength:
                case ExtentMethod.NorthSouthEastWestRectangle_EastWestIsLength:
                    // Midlines of the axis-aligned bounding box, with no intersection tests. For
                    // Min (0,0) and Max (4,2), extent[0] goes from (2,0) to (2,2) and extent[1]
                    // goes from (0,1) to (4,1); EastWestIsLength swaps them.
                    double xVal = (this.Max.x + this.Min.x) / 2.0; // mid x point
                    double yVal = (this.Max.y + this.Min.y) / 2.0; // mid y point
                    vector pNorth = new vector(xVal, this.Min.y);
                    vector pSouth = new vector(xVal, this.Max.y);
                    vector pWest = new vector(this.Min.x, yVal);
                    vector pEast = new vector(this.Max.x, yVal);
                    extent[0] = new line(pNorth, pSouth - pNorth);
                    extent[1] = new line(pWest, pEast - pWest);
                    if (method == ExtentMethod.NorthSouthEastWestRectangle_EastWestIsLength)
                    {
                        line swap = extent[0];
                        extent[0] = extent[1];
                        extent[1] = swap;
                    }

                    return extent;
                default:
                    throw new NotImplementedException("ExtentMethod not implemented yet.");
            }
        }

        // Test Extent calculations with a random polygon
        public static void ExtentTest()
        {
            // Builds a polygon from ten random points in the unit square, in the order they were
            // drawn, then runs three extent methods. Each pass takes the product of the two side
            // lengths and their dot product, which is zero when the sides are perpendicular.
            Random random = new Random();
            List<vector> vertex = new List<vector>();
            for (int i = 0; i < 10; i++)
            {
                vertex.Add(new vector(random.NextDouble(), random.NextDouble()));
            }
            polygon poly = new polygon(vertex);

            // STRexv1 version:
            List<line> extent = poly.Extent(ExtentMethod.NorthSouthEastWest_EastWestIsLength);
            double area = extent[0].ray.Norm * extent[1].ray.Norm; // measure "squareness" of bounds
            double squish = vector.Dot(extent[0].ray, extent[1].ray); // measure the squareness of encoding box

            // STRexv2 version 1 :
            extent = poly.Extent(ExtentMethod.LongestAxis);
            area = extent[0].ray.Norm * extent[1].ray.Norm;
            squish = vector.Dot(extent[0].ray, extent[1].ray); // measure the squareness of encoding box

            // STRexv2 version 2 :
            extent = poly.Extent(ExtentMethod.SmallestRectangle);
            area = extent[0].ray.Norm * extent[1].ray.Norm;
            squish = vector.Dot(extent[0].ray, extent[1].ray); // measure the squareness of encoding box

        }
        #endregion Utilized methods

        // update polygon intersection tests use ray-casting approach selecting a horizontal lane
        public int Intersection(vector pointBeingTested)
        {
            // Counts boundary crossings strictly left of the point along its horizontal line, and
            // an odd count means inside. Cheaper exits come first: the cache, the widened bounding
            // box, a nearby vertex and an on-edge check. For the square (0,0),(2,0),(2,2),(0,2)
            // and the point (1,1), the right side crosses at x 2 and is not counted, the left side
            // crosses at x 0 and is counted, and the top edge, with lower y 2, stops the walk, so
            // one crossing gives 1.
            int result;
            // Keyed by exact coordinates, so points that differ only by rounding are tested
            // separately.
            Tuple<double, double> pointKey = new Tuple<double, double>(pointBeingTested.x, pointBeingTested.y);
            if (recordedPointIntersects.TryGetValue(pointKey, out result))
            {
                return result;
            }

            if (OutsideBoundingBox(pointBeingTested))
            {
                // Points beyond the box widened by Tolerance are outside with no further work.
                recordedPointIntersects[pointKey] = -1;
                return -1;
            }

            foreach (vector point in Vertex)
            {
                // Matching within Tolerance lets a point within rounding of a vertex count as on
                // the boundary, which the exact tests below would miss.
                if (DoubleUtility.NearlyEqual(point.x, pointBeingTested.x, Tolerance) &&
                    DoubleUtility.NearlyEqual(point.y, pointBeingTested.y, Tolerance))
                {
                    recordedPointIntersects[pointKey] = 0;
                    return 0;
                }
            }

            if (IntersectionUtility.OnPolygonEdges(pointBeingTested, this))
            {
                recordedPointIntersects[pointKey] = 0;
                return 0;
            }

            int intercepts = 0;
            int currentIndex = 0;
            double targetPointY = pointBeingTested.y;
            // The exact-y lookup decides whether filtering is needed; with at most one vertex on
            // the point's line, the full lists are used unchanged.
            IEnumerable<vector> verticesMatchingTargetPointY = LookupVectors[targetPointY];

            if (verticesMatchingTargetPointY.Count() > 1)
            {
                Tuple<List<tuple>, List<vector>> cleanedData;
                
                if (!cleanedVectorsAndTuples.TryGetValue(targetPointY, out cleanedData))
                {
                    // Runs of consecutive vertices lying exactly at the test y are reduced to
                    // their first vertex, which removes the horizontal edges along that line. For
                    // (0,0),(2,1),(4,1),(6,0) and y 1, the list becomes (0,0),(2,1),(6,0), joining
                    // (2,1) straight to (6,0).
                    FilteredVertex = new List<vector>();
                    var alreadyAdded = false;
                    foreach (var vector in Vertex)
                    {
                        if (vector.y == targetPointY)
                        {
                            if (alreadyAdded)
                            {
                                continue;
                            }
                            FilteredVertex.Add(vector);
                            alreadyAdded = true;
                        }
                        else
                        {
                            FilteredVertex.Add(vector);
                            alreadyAdded = false;
                        }
                    }
                    // The sorted edge list is rebuilt from the filtered vertices because its
                    // indexes must match FilteredVertex.
                    FilteredAscendingEdgeMinY = new List<tuple>(FilteredVertex.Count);
                    for (int i = 0; i < FilteredVertex.Count; i++)
                    {
                        FilteredAscendingEdgeMinY.Add(new tuple(i, vector.Min(FilteredVertex[i], FilteredVertex[(i + 1) % FilteredVertex.Count]).y));
                    }

                    FilteredAscendingEdgeMinY.Sort(new tuple.sorter(true));
                    // Stored per y, so later points on the same horizontal line reuse these lists.
                    cleanedVectorsAndTuples.Add(targetPointY, new Tuple<List<tuple>, List<vector>>(FilteredAscendingEdgeMinY, FilteredVertex));
                }
                else
                {
                    FilteredAscendingEdgeMinY = cleanedData.Item1;
                    FilteredVertex = cleanedData.Item2;
                }
            }
            else
            {
                // Both fields must be set before the loop because CalculateXIntercept and
                // DoesPointCrossThroughYAxis read FilteredVertex.
                FilteredVertex = Vertex;
                FilteredAscendingEdgeMinY = AscendingEdgeMinY;
            }
            
            // Edges are visited in ascending lower-y order. Once an edge's lower y exceeds the
            // point's y, that edge and every later one lie wholly above the line and cannot cross
            // it.
            while (currentIndex < FilteredAscendingEdgeMinY.Count && FilteredAscendingEdgeMinY[currentIndex].value <= pointBeingTested.y)
            {
                var nextVertexIndex = (FilteredAscendingEdgeMinY[currentIndex].index + 1) % FilteredVertex.Count;
                // Only edges that strictly straddle the line are intersected. An edge starting or
                // ending exactly on the line fails this test, and its vertex is handled once, by
                // the branch for the edge that starts there, rather than through both adjacent
                // edges.
                if (DoesPointCrossThroughYAxis(pointBeingTested, FilteredAscendingEdgeMinY[currentIndex].index, nextVertexIndex))
                {
                    double xIntercept = CalculateXIntercept(pointBeingTested, FilteredAscendingEdgeMinY[currentIndex].index, nextVertexIndex);
                    // Only crossings strictly left of the point count; an intercept exactly at the
                    // point's x puts the point on the edge.
                    if (xIntercept < pointBeingTested.x)
                    {
                        intercepts++;
                    }
                    else if (xIntercept == pointBeingTested.x)
                    {
                        recordedPointIntersects[pointKey] = 0;
                        return 0;
                    }
                }
                else if (FilteredVertex[FilteredAscendingEdgeMinY[currentIndex].index].y == pointBeingTested.y) // this means the minpoint of the aceending edge has the same y value
                {
                    // the point and polygon point are the same value, it has been found to be on the polygon
                    if (FilteredVertex[FilteredAscendingEdgeMinY[currentIndex].index].x == pointBeingTested.x) // this means the x values are also the same
                    {
                        recordedPointIntersects[pointKey] = 0;
                        return 0;
                    }

                    // test if the point is on the same y axis as the minpoint and is on the right side of the polygon point
                    if (pointBeingTested.x > FilteredVertex[FilteredAscendingEdgeMinY[currentIndex].index].x)
                    {
                        // Here the line passes exactly through this edge's start vertex, which
                        // lies left of the point. The turns from the point through that vertex to
                        // each of its two neighbours are compared: differing turns, neither
                        // Straight, add one crossing, while equal turns or a Straight turn add
                        // none.
                        int prevVertexIndex = (FilteredAscendingEdgeMinY[currentIndex].index - 1 + FilteredVertex.Count) % FilteredVertex.Count;
                        vector prevVertex = FilteredVertex[prevVertexIndex];
                        vector currentVertex = FilteredVertex[FilteredAscendingEdgeMinY[currentIndex].index];
                        vector nextVertex = FilteredVertex[nextVertexIndex];

                        Turn prevTurn = TurnUtility.CalculateTurn(pointBeingTested, currentVertex, prevVertex);
                        Turn nextTurn = TurnUtility.CalculateTurn(pointBeingTested, currentVertex, nextVertex);
                        if (prevTurn != nextTurn && prevTurn != Turn.Straight && nextTurn != Turn.Straight)
                        {
                            intercepts++;
                        }
                    }
                }

                currentIndex++;
            }

            // An odd count means inside; the result is cached either way.
            if (intercepts % 2 == 1)
            {
                recordedPointIntersects[pointKey] = 1;
                return 1;
            }
            else
            {
                recordedPointIntersects[pointKey] = -1;
                return -1;
            }
        }

        private double CalculateXIntercept(vector pointBeingTested, int currentVertexIndex, int nextVertexIndex)
        {
            // Linear interpolation along the edge at the point's y: for the edge (0,0) to (4,2)
            // and y 1, the intercept is 0 + 4 * 1 / 2 = 2.
            double xIntercept = (FilteredVertex[currentVertexIndex].x + ((FilteredVertex[nextVertexIndex].x - FilteredVertex[currentVertexIndex].x) * (pointBeingTested.y - FilteredVertex[currentVertexIndex].y)) /
                                 (FilteredVertex[nextVertexIndex].y - FilteredVertex[currentVertexIndex].y));

            // NaN comes from 0/0, such as a horizontal edge at the point's own y. If both ends lie
            // on the same side of the point, the start x is returned so the caller's left-or-right
            // comparison still works; otherwise NaN is returned and fails both of the caller's
            // comparisons.
            if (double.IsNaN(xIntercept))
            {
                if (FilteredVertex[currentVertexIndex].x < pointBeingTested.x && FilteredVertex[nextVertexIndex].x < pointBeingTested.x)
                {
                    return FilteredVertex[currentVertexIndex].x;
                }
                if (FilteredVertex[currentVertexIndex].x > pointBeingTested.x && FilteredVertex[nextVertexIndex].x > pointBeingTested.x)
                {
                    return FilteredVertex[currentVertexIndex].x;
                }
            }

            return xIntercept;
        }

        private bool DoesPointCrossThroughYAxis(vector pointBeingTested, int currentVertexIndex, int nextVertexIndex)
        {
            vector currentVertex = FilteredVertex[currentVertexIndex];
            vector nextVertex = FilteredVertex[nextVertexIndex];

            // Strict comparisons on both sides mean an endpoint lying exactly on the line does not
            // count as a crossing.
            if ((currentVertex.y < pointBeingTested.y && nextVertex.y > pointBeingTested.y) ||
                (currentVertex.y > pointBeingTested.y && nextVertex.y < pointBeingTested.y))
            {
                return true;
            }

            return false;
        }

        public double[] Intersection(line lineBeingTested)
        {
            // Returns the positions along lineBeingTested, from 0 at its point to 1 at point +
            // ray, where it meets this polygon's edges, or null when it meets none.
            double[] result = null;
            if (recordedLineIntersects.TryGetValue(lineBeingTested, out result))
            {
                return result;
            }
            // side is the ray turned by 90 degrees. Its dot product with a vertex offset tells
            // which side of the infinite line the vertex lies on, with 0 meaning on the line.
            vector side = new vector(-lineBeingTested.ray.y, lineBeingTested.ray.x);
            List<double> intersections = new List<double>();
            foreach (vector point in Vertex)
            {
                intersections.Add(vector.Dot(side, point - lineBeingTested.point));
            }
            // Appending the first value lets entry i + 1 serve as the far end of edge i, the
            // closing edge included.
            intersections.Add(intersections[0]);

            int j = 0;
            for (int i = 0; i < Vertex.Count; i++)
            {
                // Endpoint values of opposite sign, or a zero, mean the edge reaches the line, so
                // only those edges pay for the exact intersection.
                if (intersections[i] * intersections[i + 1] <= 0)
                {
                    double[] line = lineBeingTested & Edge[i];
                    // The range is closed on the tested segment but half-open on the edge, so a
                    // hit at a vertex is recorded for the edge starting there and not for the edge
                    // ending there.
                    if (line != null && line.Length >= 2 && line[0] >= 0 && line[0] <= 1 && line[1] >= 0 && line[1] < 1)
                    {
                        // Hits are written back over the front of the same list; j never passes i,
                        // so no value that is still needed gets overwritten.
                        intersections[j] = line[0];
                        j++;
                    }
                }
            }

            // Only non-empty results enter the cache, so a segment that misses the polygon is
            // recomputed on every call.
            if (j > 0)
            {
                var linesFound = intersections.GetRange(0, j).ToArray();
                recordedLineIntersects.Add(lineBeingTested, linesFound);
                return linesFound;
            }

            return null;
        }

        public IntersectionType Intersection(polygon polygon, bool enableRecursiveCheck = true)
        {
            // Classifies the other polygon against this one as Inside, Outside, InsideOn,
            // OutsideOn or OverLapping. The checks run in a fixed order, and each can return
            // early: sampled containment, no contact, the shared-vertex walk, all contacts on the
            // boundary, segments touching the boundary from outside, segments with both ends
            // outside, and finally the per-segment tally in GetIntersectionType.
            if (polygon == null)
            {
                throw new ArgumentNullException("polygon");
            }

            // True only if every vertex of the other polygon lies in this polygon's bounding box.
            bool allPolygonVerticesAreInsideBoundingBox = polygon.Vertex.Select(vector => IntersectionUtility.InsideBoundingBox(vector, this)).ToList().All(value => value);
            // The other polygon's segments that meet this boundary, each tagged with how its two
            // endpoints test against this polygon.
            var intersections = GetPolygonLineIntersections(polygon);

            if (allPolygonVerticesAreInsideBoundingBox && !intersections.Any())
            {
                // With no contact and every vertex in the box, containment is sampled: up to five
                // vertices from the start, then up to five from the middle. Inside is returned
                // unless both samples contain an outside vertex.
                bool anyOutsideInFirst5 = polygon.Vertex.Take(5).Any(vector => (IntersectionResult)Intersection(vector) == IntersectionResult.Outside);
                if (!anyOutsideInFirst5) // both unlikely possibilities, but if we haven't found an outside point yet keep going
                {
                    return IntersectionType.Inside;
                }

                bool anyOutsideInHalfway = polygon.Vertex.Skip(polygon.Vertex.Count / 2).Take(5).Any(vector => (IntersectionResult)Intersection(vector) == IntersectionResult.Outside);
                if (!anyOutsideInHalfway)
                {
                    return IntersectionType.Inside;
                }
            }

            // No segment meets the boundary and containment was not shown, so the polygons are
            // disjoint.
            if (!intersections.Any())
            {
                return IntersectionType.Outside;
            }

            // The shared-vertex walk runs only when
            // PolygonUtility.OnePolygonHasAllThePointsOfOther holds, every vertex is in the box
            // and every contact segment has both ends on the boundary.
            bool onePolygonHasAllThePointsOfOther = PolygonUtility.OnePolygonHasAllThePointsOfOther(this, polygon);
            if (onePolygonHasAllThePointsOfOther && allPolygonVerticesAreInsideBoundingBox)
            {
                if (intersections.All(value => value.Item2 == IntersectionResult.On && value.Item3 == IntersectionResult.On))
                {
                    // Walks the other polygon's vertices as a ring, matching each one to a vertex
                    // of this polygon within Tolerance.
                    var polygonCircularLinkedList = new CircularLinkedList<vector>(polygon.Vertex);
                    var thisPolygonCircularLinkedList = new CircularLinkedList<vector>(Vertex);

                    var rangeFound = false;
                    var currentNode = polygonCircularLinkedList.First;
                    var iterations = 0;
                    var maxIterations = polygon.Vertex.Count;
                    var hasInsideResult = false;
                    while (currentNode != null)
                    {
                        iterations++;
                        var matchedNodeVector = thisPolygonCircularLinkedList.FirstOrDefault(vector => VectorUtility.AreVectorsNearlyEqual(vector, currentNode.Value, Tolerance));
                        var matchedNode = thisPolygonCircularLinkedList.Find(matchedNodeVector);

                        //node exists in both, not needed to continue examination.
                        if (matchedNode != null)
                        {
                            var next = polygonCircularLinkedList.NextOrFirst(currentNode);
                            var nextMatchedNode = thisPolygonCircularLinkedList.NextOrFirst(matchedNode);
                            var prevMatchedNode = thisPolygonCircularLinkedList.PreviousOrLast(matchedNode);
                            // If the other polygon's next vertex is also this polygon's neighbour
                            // on either side, the edge between them is shared and the walk moves
                            // on. The iteration cap ends the walk just over one lap in when every
                            // edge is shared; both flags then stay false and control falls
                            // through.
                            if (VectorUtility.AreVectorsNearlyEqual(next.Value, nextMatchedNode.Value, Tolerance) ||
                                VectorUtility.AreVectorsNearlyEqual(next.Value, prevMatchedNode.Value, Tolerance))
                            {
                                currentNode = polygonCircularLinkedList.NextOrFirst(currentNode);
                                if (iterations > maxIterations + 1)
                                {
                                    break;
                                }
                                continue;
                            }

                            // The first edge that is not shared is judged by its midpoint: inside
                            // this polygon gives InsideOn, otherwise the result is OutsideOn.
                            vector middleVector = VectorUtility.GenerateMidVector(matchedNodeVector, next.Value);
                            if ((IntersectionResult)Intersection(middleVector) == IntersectionResult.Inside)
                            {
                                hasInsideResult = true;
                            }
                            rangeFound = true;
                            break;
                        }
                        // A vertex with no match ends the walk with OutsideOn.
                        rangeFound = true;
                        break;
                    }
                    
                    if (hasInsideResult)
                    {
                        return IntersectionType.InsideOn;
                    }
                    if (rangeFound)
                    {
                        return IntersectionType.OutsideOn;
                    }
                }
            }

            // When every contact segment has both ends on the boundary, all vertices are
            // classified: all On gives InsideOn, all Outside or On gives OutsideOn, and any other
            // mix gives InsideOn.
            if (intersections.All(value => value.Item2 == IntersectionResult.On && value.Item3 == IntersectionResult.On))
            {
                List<IntersectionResult> list = polygon.Vertex.Select(vector => (IntersectionResult)Intersection(vector)).ToList();
                if (list.All(intersection => intersection == IntersectionResult.On))
                {
                    return IntersectionType.InsideOn;
                }

                if (list.All(intersection => (intersection == IntersectionResult.Outside || intersection == IntersectionResult.On)))
                {
                    return IntersectionType.OutsideOn;
                }

                return IntersectionType.InsideOn;
            }
            else if (intersections.All(value => value.Item2 == IntersectionResult.On && value.Item3 == IntersectionResult.Outside ||
                                                (value.Item2 == IntersectionResult.Outside && value.Item3 == IntersectionResult.On)))
            {
                // Here each contact segment has one end on the boundary and the other outside. A
                // segment whose crossings are not all near its end, with exactly two positive
                // positions, makes the pair overlapping unless the reverse test says otherwise.
                foreach (var lineIntersection in intersections)
                {
                    var lineBeingTested = lineIntersection.Item1;
                    // Every segment here came from GetPolygonLineIntersections, which kept only
                    // segments with a non-null result, and that result is cached, so ToList has a
                    // list to read.
                    var foundIntersections = (Intersection(lineBeingTested)).ToList();

                    if (!foundIntersections.TrueForAll(value => DoubleUtility.NearlyEqual(value, 1.0, Tolerance)))
                    {
                        if (foundIntersections.Count(intersection => intersection > 0) == 2)
                        {
                            if (enableRecursiveCheck)
                            {
                                // The reverse test runs with recursion disabled, so the two
                                // polygons cannot call each other endlessly. InsideOn from the
                                // other side maps to OutsideOn here, and any result not listed
                                // falls to OverLapping.
                                switch (polygon.Intersection(this, false))
                                {
                                    case IntersectionType.OverLapping:
                                        return IntersectionType.OverLapping;
                                    case IntersectionType.OutsideOn:
                                        return IntersectionType.OutsideOn;
                                    case IntersectionType.InsideOn:
                                        return IntersectionType.OutsideOn;
                                }
                            }

                            return IntersectionType.OverLapping;
                        }
                    }
                }
            }

            // A segment with both ends outside can still pass across this polygon, so these cases
            // are settled by checking for collinear overlap with this polygon's edges.
            if (intersections.Any(value => value.Item2 == IntersectionResult.Outside && value.Item3 == IntersectionResult.Outside))
            {
                return GetIntersectionTypeForOutsideLines(intersections, polygon, enableRecursiveCheck);
            }

            return GetIntersectionType(intersections);
        }

        /// <summary>
        /// True when every segment of the other polygon that meets this boundary has both ends on
        /// or inside it; with no such segment, All over the empty list gives true.
        /// </summary>
        public bool AreAllLinesTouchingAndInside(polygon polygon)
        {
            if (polygon == null)
            {
                throw new ArgumentNullException("polygon");
            }

            var polygonLineIntersections = GetPolygonLineIntersections(polygon);
            bool areAllLinesTouching =
                polygonLineIntersections.All(line => (line.Item2 == IntersectionResult.On || line.Item2 == IntersectionResult.Inside) &&
                                                     (line.Item3 == IntersectionResult.On || line.Item3 == IntersectionResult.Inside));

            return areAllLinesTouching;
        }

        private bool OutsideBoundingBox(vector pointBeingTested)
        {
            // Widening by Tolerance keeps points within rounding of the box edges in play for the
            // finer tests.
            return pointBeingTested.x < Min.x - Tolerance || pointBeingTested.y < Min.y - Tolerance ||
                   pointBeingTested.x > Max.x + Tolerance || pointBeingTested.y > Max.y + Tolerance;
        }

        private string BuildVectorStringForException(List<vector> vectors)
        {
            // Starts with a newline so the list begins on its own line after the message; null or
            // empty input yields just that newline.
            var builder = new StringBuilder();
            builder.AppendLine();
            if (vectors != null && vectors.Any())
            {
                vectors.ForEach(vector =>
                {
                    builder.AppendLine(string.Format("X:{0}  Y:{1}  Z:{2}", vector.x, vector.y, vector.z));
                });
            }
            return builder.ToString();
        }

        private List<Tuple<line, IntersectionResult, IntersectionResult>> GetPolygonLineIntersections(polygon polygon)
        {
            // Takes the other polygon's segments from VectorUtility.GetLines and keeps those for
            // which the segment test finds any crossing with this polygon; each kept segment's two
            // ends are then classified.
            var polygonLines = VectorUtility.GetLines(polygon.Vertex);
            List<line> connectedLines = polygonLines.Select(line => new { line, intersections = Intersection(line) })
                .Where(a => a.intersections != null && a.intersections.Any()).Select(a => a.line).ToList();

            var polygonLineIntersections = new List<Tuple<line, IntersectionResult, IntersectionResult>>();
            foreach (line line in connectedLines)
            {
                line lineBeingTested = line;
                // The end point is rebuilt as point + ray; both ends go through the cached point
                // test, and the result is cast to IntersectionResult.
                var lineEndPoint = lineBeingTested.point + lineBeingTested.ray;
                var startPointIntersectionResult = (IntersectionResult)Intersection(lineBeingTested.point);
                var endPointIntersectionResult = (IntersectionResult)Intersection(lineEndPoint);
                var tuple = Tuple.Create(lineBeingTested, startPointIntersectionResult, endPointIntersectionResult);
                polygonLineIntersections.Add(tuple);
            }

            return polygonLineIntersections;
        }

        private IntersectionType GetIntersectionTypeForOutsideLines(List<Tuple<line, IntersectionResult, IntersectionResult>> polygonLineIntersections, polygon polygon, bool enableRecursiveCheck)
        {
            // A contact segment is marked as on-the-line when it and some edge of this polygon lie
            // one along the other: either both ends of this edge are on the segment, or both ends
            // of the segment are on this edge.
            var thisPolygonLines = VectorUtility.GetLines(Vertex);
            var intersectingLineOutsideOnDict = new Dictionary<line, bool>();
            // Every segment starts as false; Add throws if the list holds the same line twice,
            // because Dictionary keys must be unique.
            polygonLineIntersections.ForEach(item => intersectingLineOutsideOnDict.Add(item.Item1, false));

            foreach (var polygonLineIntersection in polygonLineIntersections)
            {
                line polygonLineBeingTested = polygonLineIntersection.Item1;
                vector startVectorOfPolygonLine = polygonLineBeingTested.point;
                vector endVectorOfPolygonLine = polygonLineBeingTested.point + polygonLineBeingTested.ray;
                
                foreach (var objectLine in thisPolygonLines)
                {
                    vector startVectorOfObjectLine = objectLine.point;
                    vector endVectorOfObjectLine = objectLine.point + objectLine.ray;

                    bool areStartAndEndPolygonLineVectorsOnTheLine = IntersectionUtility.OnTheLine(startVectorOfObjectLine, startVectorOfPolygonLine, endVectorOfPolygonLine) &&
                                                                     IntersectionUtility.OnTheLine(endVectorOfObjectLine, startVectorOfPolygonLine, endVectorOfPolygonLine);

                    bool areStartAndEndObjectLineVectorsOnTheLine = IntersectionUtility.OnTheLine(startVectorOfPolygonLine, startVectorOfObjectLine, endVectorOfObjectLine) &&
                                                                    IntersectionUtility.OnTheLine(endVectorOfPolygonLine, startVectorOfObjectLine, endVectorOfObjectLine);

                    if (areStartAndEndPolygonLineVectorsOnTheLine || areStartAndEndObjectLineVectorsOnTheLine)
                    {
                        intersectingLineOutsideOnDict[polygonLineBeingTested] = true;
                        break;
                    }
                }
            }

            // When every contact segment lies along this boundary, the polygons only touch from
            // outside.
            if (intersectingLineOutsideOnDict.Values.All(isOnTheLine => isOnTheLine))
            {
                return IntersectionType.OutsideOn;
            }

            if (enableRecursiveCheck)
            {
                if (intersectingLineOutsideOnDict.Values.Any(isOnTheLine => isOnTheLine))
                {
                    // When some segments lie along the boundary, the reverse test without further
                    // recursion decides. InsideOn and OutsideOn swap meaning when seen from the
                    // other side, and any other result falls to OverLapping.
                    switch (polygon.Intersection(this, false))
                    {
                        case IntersectionType.InsideOn:
                            return IntersectionType.OutsideOn;
                        case IntersectionType.OutsideOn:
                            return IntersectionType.InsideOn;
                    }
                }
            }

            return IntersectionType.OverLapping;
        }

        /// <summary>
        /// Tallies the endpoint pairs. Any Inside-Outside pair gives OverLapping at once; otherwise
        /// an On-Outside pair gives OutsideOn ahead of an On-Inside pair, which gives InsideOn, and
        /// with neither the result is Outside. For example, the pairs (On, Outside) and (Inside,
        /// On) together give OutsideOn.
        /// </summary>
        private static IntersectionType GetIntersectionType(IEnumerable<Tuple<line, IntersectionResult, IntersectionResult>> polygonLineIntersections)
        {
            var hasOverlap = false;
            var hasAnOutsideOn = false;
            var hasAnInsideOn = false;

            foreach (var intersection in polygonLineIntersections)
            {
                IntersectionResult lineStartIntersection = intersection.Item2;
                IntersectionResult lineEndIntersection = intersection.Item3;

                if ((lineStartIntersection == IntersectionResult.On && lineEndIntersection == IntersectionResult.Outside) || (lineStartIntersection == IntersectionResult.Outside && lineEndIntersection == IntersectionResult.On))
                {
                    hasAnOutsideOn = true;
                }

                if ((lineStartIntersection == IntersectionResult.On && lineEndIntersection == IntersectionResult.Inside) || (lineEndIntersection == IntersectionResult.On && lineStartIntersection == IntersectionResult.Inside))
                {
                    hasAnInsideOn = true;
                }

                if ((lineStartIntersection == IntersectionResult.Inside && lineEndIntersection == IntersectionResult.Outside) || (lineStartIntersection == IntersectionResult.Outside && lineEndIntersection == IntersectionResult.Inside))
                {
                    hasOverlap = true;
                }

                // The loop stops at the first overlap because no other result outranks it.
                if (hasOverlap)
                {
                    break;
                }
            }

            if (hasOverlap)
            {
                return IntersectionType.OverLapping;
            }

            if (hasAnOutsideOn)
            {
                return IntersectionType.OutsideOn;
            }

            if (hasAnInsideOn)
            {
                return IntersectionType.InsideOn;
            }

            return IntersectionType.Outside;
        }
    }
}
