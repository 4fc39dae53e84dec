using Galtetec;
using Galtetec.Geometry;
using DotNetMatrix;
using log4net;
using Silhouette.Processing.Camera;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;

namespace Silhouette.Processing.SurfaceModelling
{
    /// <summary>
    /// A pointcloud.
    /// </summary>
    public class Pointcloud
    {
        private Spline2D surface2D;

        public List<(vector, double)> PointsWithError { get; }
        /// <summary>
        /// Each access builds a new list, so indexing it inside a loop copies every point on every
        /// iteration.
        /// </summary>
        public List<vector> Points => PointsWithError.Select(p => p.Item1).ToList();
        public List<double> PointsError => PointsWithError.Select(p => p.Item2).ToList();

        /// <summary>
        /// Triangles. Each triangle is a list of 3 indexes to the points of the pointcloud.
        /// </summary>
        public List<int[]> Triangles { get; set; }

        /// <summary>
        /// Normal of each triangle.
        /// </summary>
        public List<vector> FaceNormal { get; private set; }

        /// <summary>
        /// Normal of each point.
        /// </summary>
        public List<vector> VertexNormal { get; private set; }

        /// <summary>
        /// Texture mapping UV positions for each point on the surface mapped to the texture space (2D).
        /// </summary>
        public List<vector> TextureMappingUV { get; private set; }

        /// <summary>
        /// The count of points.
        /// </summary>
        public int Count
        {
            // Returns -1 only when the point list is null; an empty cloud returns 0.
            get
            {
                if (PointsWithError != null)
                    return PointsWithError.Count;
                return -1;
            }
        }


        /// <summary>
        /// The minimum Z value in the point cloud.
        /// </summary>
        public double ZMin { get; private set; }

        /// <summary>
        /// The maximum Z value in the point cloud.
        /// </summary>
        public double ZMax { get; private set; }

        /// <summary>
        /// The maximum and minimum Z value in the point cloud.
        /// </summary>
        public System.Tuple<double, double> ZBoundingBox => new System.Tuple<double, double>(ZMin, ZMax);

        /// <summary>
        /// Whether the internal two dimensional surface has been fitted OK.
        /// </summary>
        public bool Surface2DFittedOK => surface2D != null && surface2D.OK;

        public Pointcloud()
        {
            PointsWithError = new List<(vector, double)>();
        }

        /// <summary>
        /// When a camera is given its extrinsics are applied first and the axis flip second. The
        /// flip negates y and z, turning the frame 180 degrees about x.
        /// </summary>
        public Pointcloud(IEnumerable<vector> pointsWithoutError, CameraParameters camera = null, bool colmapToSilhouetteCoordinateFrame = false) : this()
        {
            foreach (var pointWithoutError in pointsWithoutError)
            {
                vector point = camera == null ? pointWithoutError : camera.ApplyExtrinsics(pointWithoutError);
                if (colmapToSilhouetteCoordinateFrame)
                {
                    point.y = -point.y;
                    point.z = -point.z;
                }
                // Points supplied without an error carry NaN as their error, and that NaN passes
                // unchanged into the DTO, the CSV and the saved file.
                PointsWithError.Add((point, double.NaN));
            }
            calcualateZLimits();
        }

        /// <summary>
        /// This follows the same order as the constructor above, but each point keeps its own error
        /// value.
        /// </summary>
        public Pointcloud(IEnumerable<(vector, double)> pointsWithError, CameraParameters camera = null, bool colmapToSilhouetteCoordinateFrame = false) : this()
        {
            foreach (var pointWithoutError in pointsWithError)
            {
                vector point = camera == null ? pointWithoutError.Item1 : camera.ApplyExtrinsics(pointWithoutError.Item1);
                if (colmapToSilhouetteCoordinateFrame)
                {
                    point.y = -point.y;
                    point.z = -point.z;
                }
                PointsWithError.Add((point, pointWithoutError.Item2));
            }
            calcualateZLimits();
        }

        /// <summary>
        /// Creates a new, scaled version of the point cloud.
        /// </summary>
        /// <param name="pointcloud">The existing point cloud.</param>
        /// <param name="scale">The scale factor.</param>
        public Pointcloud(Pointcloud pointcloud, double scale = 1, double rotationZ = 0)
        {
            // The rotation about z is applied before scaling, and the error is scaled by the same
            // factor. A scale of 2 turns an error of 0.5 into 1.0.
            var rotationMatrix = Presets.RotationMatrixZ(rotationZ);

            (vector, double)[] pointsWithError = new (vector, double)[pointcloud.Count];
            System.Threading.Tasks.Parallel.For(0, pointcloud.Count, i =>
            {
                // Points and PointsError each copy the whole source list on every access, so this
                // loop copies both lists once per point.
                vector point = rotationMatrix * pointcloud.Points[i];
                (vector, double) pointWithError = (point * scale, pointcloud.PointsError[i] * scale);
                pointsWithError[i] = pointWithError;
            });
            PointsWithError = pointsWithError.ToList();
            // The limits are computed from the rotated and scaled points, not copied from the
            // source cloud.
            calcualateZLimits();
        }

        /// <summary>
        /// Creates a new pointclouds from two existing ones by concatenating their respective points.
        /// </summary>
        /// <param name="pc1"></param>
        /// <param name="pc2"></param>
        public Pointcloud(Pointcloud pc1, Pointcloud pc2) : this()
        {
            PointsWithError.AddRange(pc1.PointsWithError);
            PointsWithError.AddRange(pc2.PointsWithError);
            calcualateZLimits();
        }

        /// <summary>
        /// Creates a new pointclouds from two existing ones by concatenating the points of the first one with one or more of the points in the second one as specified.
        /// </summary>
        /// <param name="pc1"></param>
        /// <param name="pc2"></param>
        public Pointcloud(Pointcloud pc1, Pointcloud pc2, int[] pc2Indexes) : this()
        {
            PointsWithError.AddRange(pc1.PointsWithError);
            // Indexes may repeat, and a repeated index adds that point more than once. An index
            // out of range throws before the limits are updated.
            foreach (var p in pc2Indexes)
                PointsWithError.Add(pc2.PointsWithError[p]);

            calcualateZLimits();
        }

        /// <summary>
        /// Creates a new pointcloud from two existing ones by concatenating their respective points, and create triangles as given.
        /// </summary>
        /// <param name="pc1"></param>
        /// <param name="pc2"></param>
        /// <param name="triangles"></param>
        public Pointcloud(Pointcloud pc1, Pointcloud pc2, List<int[]> triangles) : this(pc1, pc2)
        {
            // Triangle indexes refer to the combined list, so indexes into pc2 must be offset by
            // the point count of pc1.
            Triangles = triangles;
        }

        public Pointcloud(PointcloudDto pc) : this()
        {
            foreach (PointDto point in pc.Pointcloud)
                PointsWithError.Add((new vector(point.X, point.Y, point.Z), point.Error));
            calcualateZLimits();
        }

        private void calcualateZLimits()
        {
            // On an empty cloud the limits stay at +infinity and -infinity, which IntersectRay
            // then uses as its plane offsets.
            ZMin = double.PositiveInfinity; ZMax = double.NegativeInfinity;
            foreach (var pError in PointsWithError)
            {
                var p = pError.Item1;
                ZMin = Math.Min(ZMin, p.z);
                ZMax = Math.Max(ZMax, p.z);
            }
        }

        /// <summary>
        /// Remove points whose distance to their nearest neighbour exceeds a threshold defined by the specified number of standard deviations above the mean distance.
        /// </summary>
        /// <param name="deviations">The number of standard deviations above the mean.</param>
        /// <returns>The points that were removed.</returns>
        public List<(vector Point, double Error)> RemoveOutliers(double deviations)
        {
            double sum = 0, sum2 = 0;
            // Only the first of several identical points enters the tree. Duplicates then share
            // that point's neighbour set, so their nearest other point can be the duplicate itself
            // at distance 0.
            var tree = new KDTreeDLL.KDTree(3);
            for (int i = 0; i < Count; i++)
            {
                var p = PointsWithError[i];
                var pa = p.Item1.ToArray();
                if (tree.search(pa) == null)
                    tree.insert(pa, i);
            }

            var distances = new double[Count];

            for (int i = 0; i < Count; i++)
            {
                // This needs at least two distinct points. With fewer there is no second result to
                // read.
                var found = tree.nearest(PointsWithError[i].Item1.ToArray(), 2);  // two nearest, i.e. the first one will be that same point
                var dist = PointsWithError[i].Item1 - PointsWithError[(int)found[1]].Item1;
                distances[i] = dist.Norm;
                sum += dist.Norm;
                sum2 += dist.NormSqr;
            }

            double mean = sum / PointsWithError.Count;
            // This is the population standard deviation, computed as E[d²] − mean². Rounding can
            // make the argument slightly negative, which gives NaN; a NaN threshold then removes
            // nothing.
            double sd = Math.Sqrt(sum2 / PointsWithError.Count - mean * mean);
            // For example, a mean of 1.0, an sd of 0.2 and 3 deviations give a threshold of 1.6.
            double threshold = mean + deviations * sd;

            var removedPoints = new List<(vector, double)>();
            // The loop runs backwards so that RemoveAt does not shift the indexes still to be
            // checked. The removed points are therefore returned in reverse order.
            for (int i = Count - 1; i >= 0; --i)
            {
                if (distances[i] > threshold)
                {
                    removedPoints.Add(PointsWithError[i]);
                    PointsWithError.RemoveAt(i);
                }
            }
            calcualateZLimits();

            return removedPoints;
        }

        /// <summary>
        /// Return up to a maximum number of point indexes with the greatest distance to their nearest neighbour.
        /// </summary>
        /// <param name="maximumPoints">The maximum number of point indexes returned.</param>
        /// <returns></returns>
        public int[] MaximalDistanceIndexes(int maximumPoints)
        {
            if (maximumPoints <= 0)
                return new int[0];

            // When more points are requested than exist, every index is returned in its original
            // order, not sorted by distance.
            if (maximumPoints > Count)
            {
                var all = new int[Count];
                for (int i = 0; i < Count; i++)
                {
                    all[i] = i;
                }
                return all;
            }


            // The neighbours are searched in the xy plane only, but the reported distance below is
            // the full 3D distance to that xy neighbour.
            KDTreeDLL.KDTree tree = new KDTreeDLL.KDTree(2);
            for (int i = 0; i < Count; i++)
            {
                var p = PointsWithError[i];
                var pa = p.Item1.ToArrayXY();
                if (tree.search(pa) == null)
                    tree.insert(pa, i);
            }

            var distanceFromClosest = new List<(int index, double distance)>();

            for (int i = 0; i < Count; i++)
            {
                var found = tree.nearest(PointsWithError[i].Item1.ToArrayXY(), 2);  // two nearest, i.e. the first one will be that same point
                var dist = PointsWithError[i].Item1 - PointsWithError[(int)found[1]].Item1;
                distanceFromClosest.Add((i, dist.Norm));
            }

            var sorted = distanceFromClosest.OrderByDescending(r => r.distance);
            return sorted.Take(maximumPoints).Select(r => r.index).ToArray();
        }

        public void Fit2DSurface()
        {
            surface2D = new Spline2D();
            surface2D.Fit(Points);
        }

        /// <summary>
        /// With propPoints set, a point lying above the surface keeps its own z, and such points
        /// are counted in pushed. Any previously fitted surface is reused, not refitted.
        /// </summary>
        public Tuple<Pointcloud, int> ProjectVerticallyTo2DSurface(List<vector> xy, bool propPoints = true)
        {
            if (surface2D == null)
                Fit2DSurface();

            var z = new List<vector>(xy.Count);
            int pushed = 0;
            for (int i = 0; i < xy.Count; ++i)
            {
                var zi = Evaluate2DSurface(xy[i]);
                if (propPoints && zi < xy[i].z)
                {
                    zi = xy[i].z;
                    pushed++;
                }
                z.Add(new vector(xy[i].x, xy[i].y, zi));
            }
            return new Tuple<Pointcloud, int>(new Pointcloud(z), pushed);
        }

        public double Evaluate2DSurface(vector xy)
        {
            if (surface2D == null)
                return double.NaN;

            // This returns NaN until Fit2DSurface has run.
            return surface2D.Eval(xy);
        }

        /// <summary>
        /// Intersect a ray from the origin in the direction specified, with this spline surface.
        /// </summary>
        /// <param name="ray">The ray specified as a 3D vector.</param>
        /// <param name="delta">The delta used to determine whether the intersection was good enough in the z plane.</param>
        /// <param name="maxIterations">The maximum number of iterations.</param>
        /// <returns>The intersection point or nan if none.</returns>
        public vector IntersectRay(vector ray, double delta = 1e-5, int maxIterations = 100)
        {
            if (PointsWithError == null || surface2D == null)
                return vector.NaN();

            // The ray starts at the origin, so it is assumed to be expressed in a frame centred on
            // the camera.
            line l = new line(new vector(0, 0, 0), ray);
            l = l.Normalize;

            plane zMin = new plane(new vector(0, 0, 1), ZMin);
            plane zMax = new plane(new vector(0, 0, 1), ZMax);

            // Both end points are negated so that the bisection interval lies between the ZMin and
            // ZMax planes along the ray.
            vector maxPoint = -(zMin & l);
            vector minPoint = -(zMax & l);

            vector p;
            double z;

            int iter = 0;
            do
            {
                // This is a bisection. A point above the surface moves the near end to p, so it
                // assumes the ray crosses the surface exactly once between the two planes. If it
                // does not converge, the last midpoint is returned after maxIterations, not NaN.
                p = (minPoint + maxPoint) / 2;
                z = surface2D.Eval(p.x, p.y);

                var zDist = p.z - z;
                if (zDist > 0)
                    minPoint = p;
                else
                    maxPoint = p;
                ++iter;
            }
            while (Math.Abs(p.z - z) > delta && iter < maxIterations);

            return p;
        }




        /// <summary>
        /// The triangulation uses only x and y; z is ignored. A triangle is kept when its centroid
        /// lies inside the outline and outside every inline polygon.
        /// </summary>
        public void TriangulateXY(vector[] outline = null, List<vector[]> inlines = null)
        {
            var points = new List<Triangulator.Geometry.Point>(PointsWithError.Count);
            foreach (var p in PointsWithError)
            {
                var pp = p.Item1;
                points.Add(new Triangulator.Geometry.Point(pp.x, pp.y));
            }

            var t = Triangulator.Delauney.Triangulate(points);
            polygon outlinePolygon = null;
            if (outline != null)
            {
                var points2D = new List<vector>();
                foreach (var p in outline)
                    points2D.Add(new vector(p.x, p.y));
                outlinePolygon = new polygon(points2D);
            }

            var outlinesPolygon = new List<polygon>();
            if (inlines != null)
            {
                foreach (var pp in inlines)
                {
                    var points2D = new List<vector>();
                    foreach (var p in pp)
                        points2D.Add(new vector(p.x, p.y));
                    outlinesPolygon.Add(new polygon(points2D));
                }
            }

            Triangles = new List<int[]>();
            foreach (var tri in t)
            {
                bool valid = true;
                // The centroid is computed with the 3D points, but the polygon tests are assumed
                // to look at x and y only.
                vector centre = (PointsWithError[tri.p1].Item1 + PointsWithError[tri.p2].Item1 + PointsWithError[tri.p3].Item1) / 3.0;

                if (outlinePolygon != null)
                {
                    if (outlinePolygon.Outside(centre))
                        valid = false;
                }
                foreach (var p in outlinesPolygon)
                {
                    if (p.Inside(centre))
                        valid = false;
                }
                if (valid)
                    Triangles.Add(new[] { tri.p3, tri.p2, tri.p1 });
            }
        }

        public void GenerateFaceNormals()
        {
            if (Triangles == null)
                return;

            FaceNormal = new List<vector>(Triangles.Count);
            foreach (var T in Triangles)
            {
                // The normal direction follows the vertex order: (T1−T0)×(T2−T0).
                vector normal = vector.Cross(PointsWithError[T[1]].Item1 - PointsWithError[T[0]].Item1, PointsWithError[T[2]].Item1 - PointsWithError[T[0]].Item1);
                FaceNormal.Add(normal.Normalize);
            }
        }

        public void GenerateVertexNormals()
        {
            if (Triangles == null)
                return;

            // Face normals are reused if they already exist. After Triangles changes they must be
            // regenerated, or they will no longer match the triangles.
            if (FaceNormal == null)
                GenerateFaceNormals();

            VertexNormal = new List<vector>(PointsWithError.Count);

            //first, splat the triangle indexes at each point
            List<int>[] point2Tri = new List<int>[PointsWithError.Count];
            for (int p = 0; p < PointsWithError.Count; p++)
                point2Tri[p] = new List<int>();

            for (int t = 0; t < Triangles.Count; t++)
            {
                var T = Triangles[t];
                point2Tri[T[0]].Add(t);
                point2Tri[T[1]].Add(t);
                point2Tri[T[2]].Add(t);
            }


            var normals = new List<vector>(PointsWithError.Count);

            foreach (var faceList in point2Tri)
            {
                var normal = new vector(0, 0, 0);
                foreach (var i in faceList)
                    normal += FaceNormal[i];
                // A point that belongs to no triangle sums to a zero vector, and what Normalize
                // returns for it is left to the vector type.
                normals.Add(normal.Normalize);
            }

            VertexNormal = normals;
        }

        public void TextureMap(CameraParameters camera)
        {
            if (PointsWithError == null)
                return;

            var mapping = new List<vector>(PointsWithError.Count);
            foreach (var pwe in PointsWithError)
            {
                var p = pwe.Item1;
                var p2 = camera.XYZ2Loc(p);
                // The point is projected to image location and then to UV, giving one UV entry per
                // point in the same order as the points.
                var uv = camera.Loc2UV(p2); //in the 0:1 range
                mapping.Add(uv);
            }

            TextureMappingUV = mapping;
        }

        public PointcloudDto ToDto()
        {
            var dtoPoints = new PointDto[PointsWithError.Count];

            for (int i = 0; i < PointsWithError.Count; i++)
            {
                dtoPoints[i] = new PointDto()
                {
                    X = PointsWithError[i].Item1.x,
                    Y = PointsWithError[i].Item1.y,
                    Z = PointsWithError[i].Item1.z,
                    Error = PointsWithError[i].Item2
                };
            }

            return new PointcloudDto()
            {
                Pointcloud = dtoPoints
            };
        }

        public string ToCSV()
        {
            StringBuilder builder = new StringBuilder();
            foreach (var pwe in PointsWithError)
            {
                var p = pwe.Item1;
                var error = pwe.Item2;
                // G17 with the invariant culture writes doubles that round-trip exactly and always
                // use '.' as the decimal separator.
                string line = string.Format("{0},{1},{2},{3}", p.x.ToString("G17", System.Globalization.CultureInfo.InvariantCulture),
                    p.y.ToString("G17", System.Globalization.CultureInfo.InvariantCulture),
                    p.z.ToString("G17", System.Globalization.CultureInfo.InvariantCulture),
                    error.ToString("G17", System.Globalization.CultureInfo.InvariantCulture)
                    );
                builder.AppendLine(line);
            }

            return builder.ToString();
        }

        public void SavePoints(string filename, Color pointColour)
        {
            var directory = Path.GetDirectoryName(filename);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            using (StreamWriter writer = new StreamWriter(filename))
            {
                foreach (var pwe in PointsWithError)
                {
                    var p = pwe.Item1;
                    var error = pwe.Item2;
                    // Like ToCSV, doubles are written with G17 and the invariant culture, so they
                    // round-trip exactly and always use '.' as the decimal separator.
                    writer.WriteLine("{0},{1},{2},{3},{4},{5},{6}",
                        p.x.ToString("G17", System.Globalization.CultureInfo.InvariantCulture),
                        p.y.ToString("G17", System.Globalization.CultureInfo.InvariantCulture),
                        p.z.ToString("G17", System.Globalization.CultureInfo.InvariantCulture),
                        pointColour.R,
                        pointColour.G,
                        pointColour.B,
                        error.ToString("G17", System.Globalization.CultureInfo.InvariantCulture)
                        );
                }
            }
        }
    }
}
