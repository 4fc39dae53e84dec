using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Galtetec.Geometry;
using Galtetec.ImageProcessing;
using DotNetMatrix;
using KDTreeDLL;
using Silhouette.Common;

namespace Silhouette.Processing.SurfaceModelling
{
    /// <summary>
    /// SplineSurfaceModel fits a smooth 3D surface to the laser profiles contained in a scan data record.
    /// The available laser profiles are cleaned and combined to form a point cloud.
    /// A simple moving average filter is first applied to the point cloud to reduce over-sensitivity to noisy data points.
    /// A decimation filter then provides a more consistent spatial distribution of points.
    /// A 2D spline surface is fit to the data and is available as the SplineSurfaceModel.Surf Spline2D object.
    /// </summary>
    public class SplineSurfaceModel : ScanDataModel
    {
        private double rbf_c;
        private double rbf_rho;
        public SplineSurfaceModelError LastError;
        public List<vector> PointCloud;
        public Spline2D Surf;
        private plane? crossingDepthPlane;
        private double aspectRatio;
        public double MaxErr = Double.NaN;
        public double RmsErr = Double.NaN;
        public List<vector> Boundary = new List<vector>(4);

        /// <summary>
        /// The plane of constant depth passing through the laser intersection point.
        /// </summary>
        private plane CrossingDepthPlane
        {
            get
            {
                // The plane is built on first use and cached. SDR.CalibrationRecord must be a
                // CalibrationRecord_Star, otherwise the cast throws.
                if (!crossingDepthPlane.HasValue)
                {
                    crossingDepthPlane = new plane(new vector(0.0, 0.0, 1.0), ((Calibration.CalibrationRecord_Star)(SDR.CalibrationRecord)).LaserIntersectionPoint);
                }
                return crossingDepthPlane.Value;
            }
        }

        //------------------------------------------------------------------------Constructor------------------------------------------------------------------------
        /// <summary>
        /// Creates a new SplineSurfaceModel instance by fitting a surface to the profile data in the SDR record.
        /// </summary>
        public SplineSurfaceModel(Silhouette.Processing.ScanDataRecord.SDR_ImageWithLaserDetections SDR) : base(SDR)
        {
            aspectRatio = (double)SDR.Resolution.Width / (double)SDR.Resolution.Height;
            LastError = SplineSurfaceModelError.None;
            MaxErr = RmsErr = Double.NaN;

            // combine the available profile data into a common point cloud
            PointCloud = new List<vector>(3000);

            List<vector> profile = SDR.GetProfile(ScanDataRecord.ProfilePlane.Laser1, ScanDataRecord.ProfileType.Filtered, ScanDataRecord.ProfileSpace.Object);
            // An empty profile from laser 1 or laser 2 aborts construction. Surf then stays null,
            // and Intersection returns NaN for every query.
            if (profile.Count == 0) { LastError = SplineSurfaceModelError.TooFewLaser1Points; return; }
            // Glitches are removed first, so that isolated short clusters cannot later be picked
            // as the vertex closest to the origin by RemoveBackground.
            RemoveGlitches(ref profile, ScanDataRecord.SDR_Star.ProfileGlitchThreshold);
            RemoveBackground(ref profile, RemoveBackgroundThreshold);
            PointCloud.AddRange(profile);

            profile = SDR.GetProfile(ScanDataRecord.ProfilePlane.Laser2, ScanDataRecord.ProfileType.Filtered, ScanDataRecord.ProfileSpace.Object);
            if (profile.Count == 0) { LastError = SplineSurfaceModelError.TooFewLaser2Points; return; }
            RemoveGlitches(ref profile, ScanDataRecord.SDR_Star.ProfileGlitchThreshold);
            RemoveBackground(ref profile, RemoveBackgroundThreshold);
            PointCloud.AddRange(profile);

            profile = SDR.GetProfile(ScanDataRecord.ProfilePlane.Laser3, ScanDataRecord.ProfileType.Filtered, ScanDataRecord.ProfileSpace.Object);
            // A null profile means laser 3 is absent and is simply skipped. An empty but non-null
            // list is treated as an error.
            if (profile != null)
            {
                if (profile.Count == 0) { LastError = SplineSurfaceModelError.TooFewLaser3Points; return; }
                RemoveGlitches(ref profile, ScanDataRecord.SDR_Star.ProfileGlitchThreshold);
                RemoveBackground(ref profile, RemoveBackgroundThreshold);
                PointCloud.AddRange(profile);
            }

            // apply a moving average filter to reduce extreme profile vertices
            double maFilterWindow = 1.4;

            // apply a decimating filter to give more uniform spatial distribution of points
            double decimationFilterWindow = 1.4;

            vector.MovingAverageFilter(ref PointCloud, maFilterWindow);

            List<vector> decimatedPointCloud = new List<vector>(PointCloud.Count);
            // The decimated cloud is a separate list. PointCloud itself keeps every smoothed
            // point, because Measure later reclassifies those points against each outline.
            decimatedPointCloud.AddRange(PointCloud);
            vector.Decimate(ref decimatedPointCloud, decimationFilterWindow);

            // fit the surface
            Surf = new Spline2D();
            // rbf_c and rbf_rho are never assigned in this class, so they hold their default value
            // of 0.
            bool SurfOK = Surf.Fit(decimatedPointCloud, rbf_c, rbf_rho);
            if (!SurfOK) { LastError = SplineSurfaceModelError.SurfaceFittingError; return; }
            Surf.GetResiduals(ref MaxErr, ref RmsErr);

            // the model covers the whole normalised image
            Boundary.Add(new vector(0f, 0f));
            Boundary.Add(new vector(1f, 0f));
            Boundary.Add(new vector(1f, 1f));
            Boundary.Add(new vector(0f, 1f));
        }


        public enum DistanceMethod { Direct = 0, Surface = 1, TapeMeasure = 2 };

        /// <summary>
        /// Finds the intersection of the given line with the fitted surface.
        /// </summary>
        public override vector Intersection(line line)
        {
            return Intersection(line, Surf);
        }

        /// <summary>
        /// Finds the intersection of the given line with the given surface using a bisection search.
        /// </summary>
        private vector Intersection(line line, Spline2D surf)
        {
            double default_mm_scale = 1000.0;
            double d_tol = 0.1;
            int maxiter = 50;

            if (surf == null)
            {
                // no surface - return invalid vector
                return vector.NaN();
            }
            // A ray whose z component is below 0.001 barely changes depth, so it cannot bracket
            // the surface reliably.
            if (Math.Abs(line.ray.z) < 0.001)
            {
                // the ray is almost parallel to the surface
                return vector.NaN();
            }
            vector p1 = line.point;
            double f1 = p1.z - surf.Eval(p1);
            // The first trial point lies 1000 mm back along the ray from its start. Dividing by
            // the ray norm makes the step a true distance, whatever the ray's length.
            vector p2 = line.Eval(-default_mm_scale / line.ray.Norm);
            double f2 = p2.z - surf.Eval(p2);
            // adjust window until upper and lower bound surround surface
            if (f1 * f2 > 0.0f)
            {
                // expand the search window up
                p2 = line.Eval(default_mm_scale / line.ray.Norm);
                f2 = p2.z - surf.Eval(p2);
            }
            if (f1 * f2 > 0.0f)
            {
                // failed to find two points which bracket the surface
                return vector.NaN();
            }

            // perform a bisection search to locate the surface crossing
            for (int i = 0; i < maxiter; i++)
            {
                vector pm = (p1 + p2) / 2f;
                double fm = pm.z - surf.Eval(pm);
                // Convergence is tested on the z residual, within 0.1, not on the segment length.
                // A steep surface can therefore exhaust all 50 iterations and return NaN.
                if (Math.Abs(fm) < d_tol)
                {
                    // within tolerance of intersection
                    return pm;
                }
                // Whichever end shares the sign of the midpoint is replaced, so the pair keeps
                // bracketing the crossing.
                if (f1 * fm > 0)
                {
                    p1 = pm;
                    f1 = fm;
                }
                else
                {
                    p2 = pm;
                    f2 = fm;
                }
            }
            return vector.NaN();
        }

        /// <summary>
        /// Converts uv to x,y,z (in mm) using the calibration model.
        /// </summary>
        public override vector uv2xyz(vector uv)
        {
            if (uv.IsNaN) return vector.NaN();
            // The ray starts at the 3D origin, taken as the camera centre, and runs along the
            // lens-inverse direction for uv.
            return Intersection(new line(new vector(3), SDR.CalibrationRecord.LensInverse(uv)));
        }
        internal vector uv2xyz(vector uv, Spline2D surf)
        {
            if (uv.IsNaN) return vector.NaN();
            return Intersection(new line(new vector(3), SDR.CalibrationRecord.LensInverse(uv)), surf);
        }
        /// <summary>
        /// Converts normalised uv to uv where the uv space is square.
        /// </summary>
        private vector uv2square(vector uv)
        {
            // Only u is scaled, by width/height, so that distances in u and v are comparable. For
            // a 4:3 image, u = 0.5 becomes 0.667.
            return new vector(uv.x * aspectRatio, uv.y);
        }

        /// <summary>
        /// Batch version of uv2square.
        /// </summary>
        public List<vector> uv2square(List<vector> uv)
        {
            var squarified_uv = new List<vector>(uv.Count);
            foreach (var item in uv) squarified_uv.Add(uv2square(item));
            return squarified_uv;
        }

        /// <summary>
        /// Converts a square uv to normalised image uv coordinates
        /// </summary>
        private vector square2uv(vector uv)
        {
            return new vector(uv.x / aspectRatio, uv.y);
        }
        /// <summary>
        /// Converts xyz to image uv using the calibration model.
        /// </summary>
        public override vector xyz2uv(vector xyz)
        {
            if (xyz.IsNaN) return vector.NaN();
            return SDR.CalibrationRecord.LensMapping(xyz);
        }

        /// <summary>
        /// Find the intersection of the given uv point's ray with the fixed depth plane.  This returns the point in space which would
        /// be measured by a planar structured light sensor.
        /// </summary>
        private vector PointOnFixedDepthPlane(vector uv)
        {
            if (uv.IsNaN) return vector.NaN();
            line uv_ray = new line(new vector(3), SDR.CalibrationRecord.LensInverse(uv));
            return uv_ray & CrossingDepthPlane;
        }

        /// <summary>
        /// Returns true if the laser intersection point lies inside the given boundary, so that depth can be measured
        /// </summary>
        public bool DepthMeasurePossible(List<vector> boundary_uv)
        {
            polygon boundaryPoly = null;
            try
            {
                boundaryPoly = new polygon(boundary_uv);
            }
            catch
            {
                return false;
            }
            vector laserIntersectionPoint = ((Calibration.CalibrationRecord_Star)(SDR.CalibrationRecord)).LaserIntersectionPoint;
            laserIntersectionPoint = xyz2uv(laserIntersectionPoint);
            // The laser point is tested in image uv, the same space as the outline.
            return boundaryPoly.Inside(laserIntersectionPoint);

        }

        private void ComputeAxesLocations(List<vector> user_boundary_uv,
            polygon.ExtentMethod extentMethod,
            out vector[] lengthAxis_location,
            out vector[] widthAxis_location)
        {
            List<vector> outline_uv_scaled = uv2square(user_boundary_uv);
            // The extents are computed in square uv so that the length and width axes are not
            // skewed by the image aspect. They are converted back to normalised uv afterwards.
            polygon intOutline = new polygon(outline_uv_scaled);
            // Index 0 is taken as the length axis and index 1 as the width axis. Each axis runs
            // from point to point + ray.
            List<line> extents = intOutline.Extent(extentMethod);
            lengthAxis_location = new vector[2];
            lengthAxis_location[0] = square2uv(extents[0].point); // convert image "square" uvs to actual uvs (non-proportional)
            lengthAxis_location[1] = square2uv(extents[0].point + extents[0].ray);
            widthAxis_location = new vector[2];
            widthAxis_location[0] = square2uv(extents[1].point);
            widthAxis_location[1] = square2uv(extents[1].point + extents[1].ray);
        }

        /// <summary>
        /// Calculates length and width axes in the standard way (using polygon class)
        /// </summary>
        public void MeasureAxes(List<vector> user_boundary_uv,
            polygon.ExtentMethod extentMethod,
            out double lengthAxis_length,
            out vector[] lengthAxis_location,
            out double widthAxis_length,
            out vector[] widthAxis_location)
        {
            ComputeAxesLocations(user_boundary_uv, extentMethod, out lengthAxis_location, out widthAxis_location);
            lengthAxis_length = Distance(lengthAxis_location[0], lengthAxis_location[1], DistanceMethod.TapeMeasure);
            widthAxis_length = Distance(widthAxis_location[0], widthAxis_location[1], DistanceMethod.TapeMeasure);
        }

        /// <summary>
        /// Calculates axis measurements when the outline is to be projected onto a plane.
        /// </summary>
        public void MeasureAxesPlanar(List<vector> user_boundary_uv,
            polygon.ExtentMethod extentMethod,
            out double lengthAxis_length,
            out vector[] lengthAxis_location,
            out double widthAxis_length,
            out vector[] widthAxis_location)
        {
            ComputeAxesLocations(user_boundary_uv, extentMethod, out lengthAxis_location, out widthAxis_location);
            lengthAxis_length = PlanarDistance(lengthAxis_location[0], lengthAxis_location[1]);
            widthAxis_length = PlanarDistance(widthAxis_location[0], widthAxis_location[1]);
        }

        /// <summary>
        /// This method accepts multiple outline measurements, which collectively make up a wound
        /// </summary>
        public override OutlineMeasurementResult[] MeasureOutline(List<vector>[] outlines, polygon.ExtentMethod extentMethod)
        {
            if (outlines == null) throw new ArgumentNullException("outlines");

            OutlineMeasurementResult[] intOutlineMeasurementResults = new OutlineMeasurementResult[outlines.Length];

            // interpret all boundaries
            var interpreter = new ScanBoundaryModel();
            // The result array is indexed in the same order as interpreter.ModelBoundaries. This
            // relies on one model boundary per input outline.
            foreach (var item in outlines) interpreter.AddBoundary(new ModelBoundary(item, BoundaryType.Wound));

            // find measurements of outer boundaries
            for (int i = 0; i < interpreter.ModelBoundaries.Count; i++)
            {
                var boundary = interpreter.ModelBoundaries[i];
                intOutlineMeasurementResults[i] = new OutlineMeasurementResult { Errors = boundary.Errors.ToArray() };
                // Islands are skipped on the first pass. They are measured in the second pass,
                // once their parent has a result and a context.
                if (!(boundary.IsMeasurable && !boundary.ResultValid && !boundary.IsIsland)) continue;

                MeasureResultSet r = new MeasureResultSet();
                r.Outer = Measure(boundary.Vectors, extentMethod);
                r.Inner = new List<MeasureResult>();
                boundary.Result = r.Outer;
                for (int j = 0; j < boundary.Children.Count; j++)
                {
                    // Children reuse the parent's context, so they are measured against the same
                    // fitted surfaces as the parent.
                    r.Inner.Add(MeasureInContext(boundary.Children[j].Vectors, r.Outer.context, extentMethod));
                    boundary.Children[j].Result = r.Inner[j];
                }
            }

            // find those inner boundaries not measured in the context of their parents
            foreach (var boundary in interpreter.ModelBoundaries)
            {
                if (!(boundary.IsMeasurable && !boundary.ResultValid && boundary.IsIsland)) continue;
                // This assumes the parent was measured in the first pass. If the parent's Result
                // or context is null, this line throws.
                boundary.Result = MeasureInContext(boundary.Vectors, boundary.Parent.Result.context, extentMethod);
            }

            // copy over results
            for (int i = 0; i < interpreter.ModelBoundaries.Count; i++)
            {
                var boundary = interpreter.ModelBoundaries[i];
                intOutlineMeasurementResults[i].IsIsland = boundary.IsIsland;

                if (boundary.Result == null) continue;

                if (boundary.Result.Error == SplineSurfaceModelError.None)
                {
                    // cap_area is in cm² and becomes mm² here. Volume is converted from cm³ to
                    // mm³, so MeanDepth = mm³ / mm² is in mm. For example, 2000 mm³ over 400 mm²
                    // gives 5. Perimeter and the axes stay in mm.
                    intOutlineMeasurementResults[i].Area = MeasurementUtilities.ConvertUnits(boundary.Result.cap_area, MeasurementUnit.cmSqr, MeasurementUnit.mmSqr, false);
                    intOutlineMeasurementResults[i].Perimeter = boundary.Result.perimeter;
                    intOutlineMeasurementResults[i].Volume = MeasurementUtilities.ConvertUnits(boundary.Result.volume, MeasurementUnit.cmCubed, MeasurementUnit.mmCubed, false);
                    intOutlineMeasurementResults[i].MeanDepth = intOutlineMeasurementResults[i].Volume / intOutlineMeasurementResults[i].Area;
                    intOutlineMeasurementResults[i].MaxDepth = boundary.Result.maxDepth;
                    intOutlineMeasurementResults[i].LengthAxisLength = boundary.Result.length_axisLength;
                    intOutlineMeasurementResults[i].LengthAxisLocation = boundary.Result.length_axisLocation;
                    intOutlineMeasurementResults[i].WidthAxisLength = boundary.Result.width_axisLength;
                    intOutlineMeasurementResults[i].WidthAxisLocation = boundary.Result.width_axisLocation;
                    intOutlineMeasurementResults[i].AxisExtentMethod = extentMethod;
                }
                else if (boundary.Result.Error == SplineSurfaceModelError.AreaOnly)
                {
                    intOutlineMeasurementResults[i].Area = MeasurementUtilities.ConvertUnits(boundary.Result.cap_area, MeasurementUnit.cmSqr, MeasurementUnit.mmSqr, false);
                    intOutlineMeasurementResults[i].Perimeter = boundary.Result.perimeter;
                    intOutlineMeasurementResults[i].Volume = null;
                    intOutlineMeasurementResults[i].MeanDepth = null;
                    intOutlineMeasurementResults[i].MaxDepth = null;
                    intOutlineMeasurementResults[i].LengthAxisLength = boundary.Result.length_axisLength;
                    intOutlineMeasurementResults[i].LengthAxisLocation = boundary.Result.length_axisLocation;
                    intOutlineMeasurementResults[i].WidthAxisLength = boundary.Result.width_axisLength;
                    intOutlineMeasurementResults[i].WidthAxisLocation = boundary.Result.width_axisLocation;
                    intOutlineMeasurementResults[i].AxisExtentMethod = extentMethod;
                }
                else
                {
                    // some error was encountered during measurement
                    intOutlineMeasurementResults[i].Errors = intOutlineMeasurementResults[i].Errors.Concat(new[] { BoundaryError.ModelMeasurementError }).ToArray();
                }
            }
            return intOutlineMeasurementResults;
        }

        /// <summary>
        /// Measures the given uv->uv vector over the surface, and returns the distance, or null if it cannot be measured
        /// </summary>
        public override double? MeasureRuler(vector start, vector end)
        {
            var d = Distance(start, end, DistanceMethod.TapeMeasure);
            // A NaN distance is reported as null to the caller.
            if (Double.IsNaN(d)) return null;
            return d;
        }

        /// <summary>
        /// Measures an outline without an existing measurement context.
        /// </summary>
        public MeasureResult Measure(List<vector> outline, polygon.ExtentMethod extentMethod)
        {
            return MeasureInContext(outline, null, extentMethod);
        }

        /// <summary>
        /// Measures an outline projected onto the fixed depth plane.  Only area, perimeter and axes are available.
        /// </summary>
        public MeasureResult PlanarMeasure(List<vector> user_boundary_uv, polygon.ExtentMethod extentMethod)
        {
            List<vector> outline_xyz = user_boundary_uv.ConvertAll(v => PointOnFixedDepthPlane(v));
            List<vector> outline_xy = outline_xyz.ConvertAll(v => new vector(v.x, v.y));
            polygon planarOutline = new polygon(outline_xy);

            MeasureResult result = new MeasureResult();
            result.method = MeasurementMethod.FixedDepthPlane;
            // The polygon area is in mm² and becomes cm² here, so it matches the outline results.
            // The perimeter is left in mm.
            result.body_area = planarOutline.Area / 100.0;
            result.cap_area = planarOutline.Area / 100.0;
            result.cap = null;
            result.context = null;
            // Always AreaOnly, because a flat plane gives no volume or depth.
            result.Error = SplineSurfaceModelError.AreaOnly;
            result.exterior = null;
            result.interior = null;
            result.perimeter = planarOutline.Perimeter;
            result.uv = user_boundary_uv;
            result.volume = double.NaN;
            result.xyz = null;

            double length_axisLength, width_axisLength;
            vector[] length_axisLocation, width_axisLocation;
            MeasureAxesPlanar(user_boundary_uv, extentMethod, out length_axisLength, out length_axisLocation, out width_axisLength, out width_axisLocation);
            result.length_axisLength = length_axisLength;
            result.length_axisLocation = length_axisLocation;
            result.width_axisLength = width_axisLength;
            result.width_axisLocation = width_axisLocation;
            return result;
        }

        /// <summary>
        /// Measures the given outline, using the given measurement context when one is supplied.
        /// </summary>
        public MeasureResult MeasureInContext(List<vector> user_boundary_uv, SplineSurfaceModelMeasureContext context, polygon.ExtentMethod extentMethod)
        {
            MeasureResult result = new MeasureResult();
            double ba, ca, md, vol, perim;
            List<vector> uvs, xyzs;
            List<int[]> interior, exterior, cap;
            SplineSurfaceModelMeasureContext nctx = null;

            if (context == null)
            {
                result.Error = Measure(user_boundary_uv,
                    out ba,
                    out ca,
                    out md,
                    out vol,
                    out perim,
                    out uvs,
                    out xyzs,
                    out interior,
                    out exterior,
                    out cap,
                    out nctx);
            }
            else
            {
                // Measuring inside an existing context reuses its surfaces. nctx stays null here,
                // so the result carries no context of its own.
                result.Error = context.Measure(user_boundary_uv,
                    out ba,
                    out ca,
                    out md,
                    out vol,
                    out perim,
                    out uvs,
                    out xyzs,
                    out interior,
                    out exterior,
                    out cap);
            }

            if (result.Error == SplineSurfaceModelError.None || result.Error == SplineSurfaceModelError.AreaOnly)
            {
                double length_axisLength = double.NaN, width_axisLength = double.NaN;
                vector[] length_axisLocation = null, width_axisLocation = null;

                MeasureAxes(user_boundary_uv, extentMethod, out length_axisLength, out length_axisLocation, out width_axisLength, out width_axisLocation);

                // An axis that cannot be measured invalidates the whole result, even when the
                // areas were valid.
                if (double.IsNaN(length_axisLength) || double.IsNaN(width_axisLength))
                {
                    result.Error = SplineSurfaceModelError.InvalidAxes;
                }
                else
                {
                    result.length_axisLength = length_axisLength;
                    result.length_axisLocation = length_axisLocation;
                    result.width_axisLength = width_axisLength;
                    result.width_axisLocation = width_axisLocation;

                    result.context = nctx;
                    result.body_area = ba;
                    result.cap_area = ca;
                    // On AreaOnly, maxDepth and volume keep the defaults of MeasureResult.
                    if (result.Error != SplineSurfaceModelError.AreaOnly)
                    {
                        result.maxDepth = md;
                        result.volume = vol;
                    }
                    result.perimeter = perim;
                    result.uv = new List<vector>(uvs.Count);
                    result.xyz = new List<vector>(xyzs.Count);
                    result.exterior = new List<int[]>(exterior.Count);
                    result.interior = new List<int[]>(interior.Count);
                    result.cap = new List<int[]>(cap.Count);
                    result.uv.AddRange(uvs);
                    result.xyz.AddRange(xyzs);
                    result.exterior.AddRange(exterior);
                    result.interior.AddRange(interior);
                    result.cap.AddRange(cap);
                }
            }
            return result;
        }


        public SplineSurfaceModelError Measure(List<vector> boundary_uv,
            out double body_area,
            out double cap_area,
            out double max_depth,
            out double volume,
            out double perimeter)
        {
            List<vector> uv;
            List<vector> xyz;
            List<int[]> interior;
            List<int[]> exterior;
            List<int[]> cap;
            SplineSurfaceModelMeasureContext context = null;

            return Measure(boundary_uv, out body_area, out cap_area, out max_depth, out volume, out perimeter, out uv, out xyz, out interior, out exterior, out cap, out context);
        }
        public SplineSurfaceModelError Measure(List<vector> outline,
            out double body_area,
            out double cap_area,
            out double max_depth,
            out double volume,
            out double perimeter,
            out List<vector> uv,
            out List<vector> xyz,
            out List<int[]> interior,
            out List<int[]> exterior,
            out List<int[]> cap,
            out SplineSurfaceModelMeasureContext context)
        {
            // point_tol must be a small positive number that is much smaller than the typical radius of curvature of the basal surface,
            // but bigger than any likely numerical error of inverting the splines and such.
            double point_tol = 1e-3;
            double equal_tol = 0.5;

            // default (failing) return values
            body_area = Double.NaN;
            cap_area = Double.NaN;
            max_depth = Double.NaN;
            volume = Double.NaN;
            perimeter = Double.NaN;
            uv = null;
            xyz = null;
            exterior = null;
            interior = null;
            cap = null;
            context = null;

            // preset parameters
            double default_margin = 0.2;
            int default_vertices = 400;

            // Fewer than 3 points cannot enclose an area.
            if (outline.Count < 3)
            {
                return SplineSurfaceModelError.InvalidBoundary;
            }

            // ensure the boundary is closed
            List<vector> path = outline.GetRange(0, outline.Count);
            // The first point is appended so the closing segment is also refined by RefinePath.
            path.Add(path[0]);

            // add vertices to the path
            List<vector> new_path = RefinePath(path);

            // establish a polygon for the region
            polygon boundary = null;
            try
            {
                boundary = new polygon(new_path);
            }
            catch
            {
                return SplineSurfaceModelError.InvalidBoundary;
            }

            // find the location of the laser intersection point
            vector laserIntersectionPoint = ((Calibration.CalibrationRecord_Star)(SDR.CalibrationRecord)).LaserIntersectionPoint;
            laserIntersectionPoint = xyz2uv(laserIntersectionPoint);

            // see if that location is inside the refined outline (in uv space)
            bool isPointInside = boundary.InsideOn(laserIntersectionPoint);

            // determine extents with margin
            vector vector_min = boundary.Min;
            vector vector_max = boundary.Max;

            vector vector_extents = vector_max - vector_min;
            // Each side is widened by 20% of the extent. For a box 0.1 wide, the range grows by
            // 0.02 on each side, to 0.14.
            vector_min -= vector_extents * default_margin;
            vector_max += vector_extents * default_margin;

            vector_extents = vector_max - vector_min;

            // estimate spacing of vertices
            double area = (vector_extents.x + 0.01) * (vector_extents.y / aspectRatio + 0.01);
            // The spacing is chosen to give about 400 grid cells. The v spacing is scaled by the
            // aspect ratio so that the cells come out square in pixels.
            double xs = Math.Sqrt(area / default_vertices);
            double ys = xs * aspectRatio;

            int nx = (int)(1 + vector_extents.x / xs);
            int ny = (int)(1 + vector_extents.y / ys);

            // The box is recentred on a whole number of cells of size xs by ys, so the grid sits
            // symmetrically around the outline.
            vector_min = (vector_min + vector_max - new vector(nx * xs, ny * ys)) / 2f;
            vector_max = vector_min + new vector(nx * xs, ny * ys);

            // regular grid of samples within the image
            List<vector> old_path = new List<vector>((nx + 1) * (ny + 1));
            for (int i = 0; i <= nx; i++)
            {
                double x = vector_min.x + i * xs;
                // Grid samples outside the normalised image are dropped.
                if (x < 0.0f || x > 1.0f)
                    continue;
                for (int j = 0; j <= ny; j++)
                {
                    double y = vector_min.y + j * ys;
                    if (y < 0.0f || y > 1.0f)
                        continue;
                    vector v = new vector(x, y);
                    old_path.Add(v);
                }
            }

            // add the crossings of the grid lines with the boundary to the refined path
            path = new List<vector>(new_path.Count + nx + ny + 2);
            path.AddRange(new_path);
            for (int i = 0; i <= nx; i++)
            {
                double x = vector_min.x + i * xs;
                if (x < 0.0f || x > 1.0f)
                    continue;
                double y = vector_min.y;
                // Vertical grid lines are intersected with the outline. Those crossings become
                // extra path samples, so the mesh edges line up with the grid.
                line line = new line(new vector(x, y), new vector(0f, 1f));

                double[] z_array = boundary.Intersection(line);

                if (z_array == null) continue;

                for (int k = 0; k < z_array.Length; k++)
                {
                    vector z = line.Eval(z_array[k]);
                    path.Add(z);
                }

            }

            for (int j = 0; j <= ny; j++)
            {
                double y = vector_min.y + j * ys;
                if (y < 0.0f || y > 1.0f)
                    continue;
                double x = vector_min.x;

                line line = new line(new vector(x, y), new vector(1f, 0f));

                double[] z_array = boundary.Intersection(line);

                if (z_array == null) continue;

                for (int k = 0; k < z_array.Length; k++)
                {
                    vector z = line.Eval(z_array[k]);
                    path.Add(z);
                }
            }

            // Grid crossings can coincide with outline vertices. Duplicates are removed within
            // point_tol.
            vector.RemoveDuplicates(ref path, point_tol);

            List<vector> iuv = new List<vector>(PointCloud.Count);
            List<vector> ixyz = new List<vector>(PointCloud.Count);

            Spline2D surfIn = new Spline2D();
            Spline2D surfOut = new Spline2D();

            // When the laser point lies inside the outline, the local cloud is split into inner
            // and outer points, and separate surfaces are fitted to each.
            if (isPointInside)
            {
                // reduce the number of points in the point cloud to aid speed and remove noise spikes
                List<vector> PointCloudSlimmed = new List<vector>(PointCloud.Count);

                double ns = 1.4;
                int nt = 50;

                foreach (var vec in PointCloud)
                {
                    vector v = xyz2uv(vec);
                    if (!v.IsNaN && v.x > vector_min.x && v.y > vector_min.y && v.x < vector_max.x && v.y < vector_max.y)
                        PointCloudSlimmed.Add(vec); // within the image rectangle around the outline
                }

                vector.Decimate(ref PointCloudSlimmed, ns);
                List<vector> PointCloudDecimated = PointCloudSlimmed;

                // With fewer than 50 points, the spacing is scaled down in proportion to the
                // count. For example, 20 points give 1.4 × 20/50 + 0.1 = 0.66.
                if (PointCloudDecimated.Count < nt)
                {
                    // too few points remain, so decimate again with a smaller spacing
                    double ns_new = ns * PointCloudDecimated.Count / nt + 0.1; // adding a small amount to ensure non-zero
                    // The list is refilled from the full cloud, because Decimate has already
                    // thinned it in place.
                    PointCloudDecimated.Clear();
                    foreach (var vec in PointCloud)
                    {
                        vector v = xyz2uv(vec);
                        if (!v.IsNaN && v.x > vector_min.x && v.y > vector_min.y && v.x < vector_max.x && v.y < vector_max.y)
                            PointCloudDecimated.Add(vec);
                    }
                    vector.Decimate(ref PointCloudDecimated, ns_new);
                }

                // store points inside and points outside
                foreach (var vec in PointCloudDecimated)
                {
                    vector v = xyz2uv(vec);
                    if (!v.IsNaN && v.x > vector_min.x && v.y > vector_min.y && v.x < vector_max.x && v.y < vector_max.y)
                    {
                        if (boundary.Inside(v))
                        {
                            iuv.Add(vec);
                        }
                        else
                        {
                            // ixyz holds the points outside the outline, that is, the surrounding
                            // skin.
                            ixyz.Add(vec);
                        }
                    }
                }

                // If either split fit fails, the code falls back to the global surface and to
                // area-only results.
                isPointInside = isPointInside && surfIn.Fit(iuv, rbf_c, rbf_rho) && surfOut.Fit(ixyz, rbf_c, rbf_rho);
            }

            if (!isPointInside)
            {
                // the measurement point is on the edge or outside the outline, so the point cloud cannot be classified
                surfIn = Surf;
                surfOut = Surf;
            }

            // intersect the path with the surface to get xyz values in real units for dimensional measurements
            List<vector> path3D = new List<vector>(path.Count);
            foreach (vector v in path)
            {
                // Outline points are projected onto the outer surface, so the rim follows the
                // surrounding skin rather than the wound bed.
                vector pIn = uv2xyz(v, surfOut);
                if (!pIn.IsNaN)
                {
                    path3D.Add(pIn);
                }
            }

            int numPoints = PointCloud.Count + path.Count;
            List<vector> pc_all = new List<vector>(numPoints);
            Spline2D surfNew = new Spline2D();

            // add the path samples and the classified point cloud
            pc_all.Clear();
            pc_all.AddRange(path3D);
            pc_all.AddRange(ixyz);
            pc_all.AddRange(iuv);

            KDTree surfTree = new KDTree(2);

            foreach (var item in path)
            {
                double[] key = new[] { item[0], item[1] };
                // check if the location has already been inserted
                if (surfTree.search(key) == null)
                    surfTree.insert(key, item);
            }

            // add grid samples inside the boundary which are not near any path sample
            foreach (var uv_coord in old_path)
            {
                if (boundary.Inside(uv_coord))
                {
                    // The exclusion box is 1/20 of the diagonal of the padded extent. Grid points
                    // that close to the outline are not added, to avoid crowding at the edge.
                    double delta_u = vector_extents.Norm / 20.0;
                    double[] p0 = new[] { uv_coord[0] - delta_u / 2, uv_coord[1] - delta_u / 2 };
                    double[] p1 = new[] { uv_coord[0] + delta_u / 2, uv_coord[1] + delta_u / 2 };
                    if (surfTree.range(p0, p1) == null)
                    {
                        vector pNear = uv2xyz(uv_coord, surfIn);
                        if (!pNear.IsNaN)
                            pc_all.Add(pNear);
                    }
                }
            }

            // Points closer than 0.5 are merged before the fit.
            vector.RemoveDuplicates(ref pc_all, equal_tol);

            isPointInside = isPointInside && surfNew.Fit(pc_all, rbf_c, rbf_rho);

            Spline2D surfOld = new Spline2D();
            pc_all.Clear();
            pc_all.AddRange(path3D);
            if (path3D.Count > 2)
            {
                // The centroid of the rim is added so the lid surface has an interior support
                // point. Fitting only the rim would be poorly constrained.
                pc_all.Add(vector.Mean(path3D));
            }
            // surfOld is the lid, or base, surface spanning the outline. surfNew is the wound
            // surface including the interior.
            isPointInside = isPointInside && surfOld.Fit(pc_all, rbf_c, rbf_rho);
            if (!isPointInside)
            {
                surfNew = Surf;
                surfOld = Surf;
            }

            pc_all.Clear();

            context = new SplineSurfaceModelMeasureContext(this, point_tol, surfNew, surfOld, vector_min, vector_max, vector_extents, old_path, xs, ys, nx, ny, isPointInside);

            SplineSurfaceModelError result = context.Measure(outline, out body_area, out cap_area, out max_depth, out volume, out perimeter, out uv, out xyz, out interior, out exterior, out cap);
            switch (result)
            {
                case SplineSurfaceModelError.None:
                case SplineSurfaceModelError.AreaOnly:

                    // max_depth starts at 0. Only depths greater than 0 are collected, so the
                    // result is 0 when nothing lies below the lid.
                    max_depth = 0f;

                    if (isPointInside)
                    {
                        // find the best plane for which to measure things against
                        bestfit plane_bestfit = new bestfit(path3D);
                        plane p_plane = plane_bestfit.BestPlane;

                        // If the rim is not plane-like, the code measures along the camera z axis
                        // instead.
                        if (plane_bestfit.PlaneLike < 1.0f) p_plane = new plane(new vector(0f, 0f, 1f), 0f);

                        // measure max depth against the surface fitted to the outline
                        List<double> depths = new List<double>(iuv.Count);
                        foreach (vector item in iuv)
                        {
                            line p_line = new line(item, p_plane.normal);
                            vector start = item;

                            vector end = this.Intersection(p_line, surfOld);

                            double depth = (end - start).Norm;

                            // Only points where the lid lies above the wound point, in +z, count
                            // as depth.
                            if (end.z > start.z && depth > max_depth)
                                depths.Add(depth);
                        }

                        if (depths.Count > 0)
                        {
                            // sort ascending
                            depths.Sort();

                            // take nearly maximum depth
                            max_depth = depths[(depths.Count * 95) / 100];
                        }
                    }
                    if (!isPointInside)
                        return SplineSurfaceModelError.AreaOnly;
                    return SplineSurfaceModelError.None;
                default:
                    return result;
            }
        }
        /// <summary>
        /// Calculates actual, non-linear distance between two given uv points, in mm.  This operates in xyz space, and does take into account the curvature of the
        /// calibration surface
        /// </summary>
        public double Distance(vector uv1, vector uv2, DistanceMethod method)
        {
            if (method == DistanceMethod.Direct)
            {
                return (uv2xyz(uv2) - uv2xyz(uv1)).Norm;
            }

            // Surface, as well as Direct, refines without the convex option. Only TapeMeasure
            // bridges across concavities.
            bool useSurface = method == DistanceMethod.TapeMeasure;

            List<vector> list = new List<vector>(new[] { uv1, uv2 });
            list = RefinePath(list, useSurface);
            list = uv2xyz(list);
            double distance = 0;
            for (int i = 1; i < list.Count; i++)
                distance += (list[i] - list[i - 1]).Norm;
            return distance;
        }

        /// <summary>
        /// Returns distance in xyz space according to the fixed depth plane
        /// </summary>
        public double PlanarDistance(vector uv1, vector uv2)
        {
            return (PointOnFixedDepthPlane(uv2) - PointOnFixedDepthPlane(uv1)).Norm;
        }


        /// <summary>
        /// Will refine a path so it rests directly on the surface, without concession for measurability (edges off the bed, etc.)
        /// </summary>
        public List<vector> RefinePath(List<vector> path)
        {
            return RefinePath(path, false);
        }

        /// <summary>
        /// Will refine a path so it rests directly on the surface: long segments are subdivided and the shortest path over the
        /// surface among a range of twist angles is chosen.
        /// </summary>
        public List<vector> RefinePath(List<vector> path, bool Convex)
        {
            List<vector> result = new List<vector>(path == null ? 0 : path.Count);
            // Returns an empty list when no surface exists or path is null.
            if (Surf == null || !Surf.OK || path == null) return result;
            // maximum amount of twist, in degrees, that can make up a path segment (to deal with concavity)
            double maxConcaveTwist = 20.0;
            double twistSteps = 3.0;

            // segments longer than this are refined
            double perpSubdivideDistance = 0.1;
            // spacing of the samples along a refined segment
            double perpSubdivideSmallDistance = 0.05;

            List<vector> path3D = new List<vector>();
            List<vector> this3D = new List<vector>();
            List<vector> bestTwist = new List<vector>();

            // refine segment by segment
            for (int i = 0; i < path.Count; i++)
            {
                double perpDist = 0f;
                if (i < path.Count - 1)
                {
                    perpDist = (path[i + 1] - path[i]).Norm;
                    if (perpDist > perpSubdivideDistance)
                    {
                        bestTwist.Clear();
                        double minimumLength = double.PositiveInfinity;
                        // For example, a segment 0.3 long gives 2 + 6 = 8 samples, about 0.05
                        // apart.
                        int divisions = 2 + (int)(perpDist / perpSubdivideSmallDistance);

                        vector currentSpace = uv2xyz(path[i]);
                        vector nextSpace = uv2xyz(path[i + 1]);
                        vector norm = nextSpace - currentSpace;

                        // evenly spaced samples along the straight segment in xyz space
                        path3D.Clear();
                        for (int k = 0; k < divisions; k++)
                        {
                            path3D.Add(currentSpace + norm * k / (double)(divisions - 1));
                        }

                        // Probe directions are tilted from +z by -20 to +20 degrees in 3-degree
                        // steps, rotating about the segment direction. The path with the shortest
                        // surface length wins.
                        for (double twistDegree = -maxConcaveTwist; twistDegree <= maxConcaveTwist; twistDegree += twistSteps)
                        {
                            GeneralMatrix R = vector.Rotate(twistDegree, norm);
                            vector twistedVector = R * new vector(0.0, 0.0, 1.0);
                            this3D.Clear();
                            foreach (vector sample in path3D)
                            {
                                vector currentProbed = Intersection(new line(sample, twistedVector));
                                if (currentProbed.IsNaN)
                                {
                                    // One failed probe voids the whole tilt, giving it infinite
                                    // length.
                                    this3D.Clear();
                                    break;
                                }
                                this3D.Add(currentProbed);
                            }

                            if (Convex)
                            {
                                // ensure all the points are convex and refine to convex points only
                                int oldcount;
                                do
                                {
                                    oldcount = this3D.Count;
                                    int k = 1;
                                    while (k < this3D.Count - 1)
                                    {
                                        line thisLine = new line(this3D[k - 1], this3D[k + 1] - this3D[k - 1]);
                                        double s = thisLine & this3D[k];
                                        vector EvalPoint = thisLine.Eval(s);
                                        // Points below the chord of their neighbours are dropped
                                        // repeatedly, so the path spans hollows like a tape
                                        // measure.
                                        if (this3D[k].z < EvalPoint.z)
                                        {
                                            this3D.RemoveAt(k);
                                        }
                                        else
                                        {
                                            k++;
                                        }
                                    }
                                } while (this3D.Count < oldcount);
                            }

                            double length = 0.0;
                            if (this3D.Count == 0)
                            {
                                length = double.PositiveInfinity;

                            }
                            else
                            {
                                for (int k = 1; k < this3D.Count; k++)
                                {
                                    length += (this3D[k] - this3D[k - 1]).Norm;
                                }
                            }

                            if (length < minimumLength)
                            {
                                minimumLength = length;
                                bestTwist.Clear();
                                bestTwist.AddRange(this3D);
                            }
                        }

                        if (minimumLength < double.PositiveInfinity)
                        {
                            // The last point of the segment is omitted because it starts the next
                            // segment. For the final point, the last line of the loop adds it.
                            for (int j = 0; j < bestTwist.Count - 1; j++)
                            {
                                result.Add(xyz2uv(bestTwist[j])); // surface
                            }

                            continue;
                        }

                        // If every tilt failed, only the original vertex is kept.
                        result.Add(path[i]);
                        continue;
                    }
                }

                result.Add(path[i]);
            }

            return result;
        }

        public double CalibrationCheck(int num_vertices, double true_area, ref Bitmap image, out vector[] blobLocations)
        {
            blobLocations = null;
            if (Surf == null || !Surf.OK) return Double.NaN;
            if (num_vertices < 3) return Double.NaN;
            if (true_area <= 0) return Double.NaN;
            PixelArray pa = SDR.Texture.Image;
            List<Blobs.Blob> blobs = new List<Blobs.Blob>();
            double acceptableLevelPixels = 183.63;
            if (SDR.ScannerInfo.CameraModel == ScanDataRecord.CameraModel.SilhouetteStar5MP)
            {
                acceptableLevelPixels = 170.89;
            }

            // The expected marker size is scaled with the image width. A camera-specific reference
            // value is used for the 5 MP model.
            double TypicalBlobSize = 10 * SDR.Resolution.Width / acceptableLevelPixels;

            vector laserIntersectionPoint = ((Calibration.CalibrationRecord_Star)(SDR.CalibrationRecord)).LaserIntersectionPoint;
            vector intersectionDotInCameraSpace = SDR.CalibrationRecord.LensMapping(laserIntersectionPoint);

            double range_fraction = 1.0f;

            int rec2Capture = -1;

            // search for num_vertices markers on the image
            bool writeMaskRegions = false;

            blobs = Blobs.FindAllBlobsSStarCalCheckTarget(pa, null, 0.5f * TypicalBlobSize, 1.5f * TypicalBlobSize,
                1.5f, num_vertices, writeMaskRegions, rec2Capture, range_fraction, intersectionDotInCameraSpace);

            blobs = Blobs.AngleSortBlobs(blobs);
            List<vector> imageVs = new List<vector>(blobs.Count);
            foreach (var b in blobs) imageVs.Add(new vector(b.u, b.v));

            if (image != null)
            {
                pa.ToBitmap(image);
                DrawVertices(image, imageVs);
            }

            // The image is drawn before this check so that a failed detection can still be
            // inspected.
            if (imageVs.Count < num_vertices) return Double.NaN;

            // store the calibration board location in the image
            blobLocations = imageVs.ToArray();

            // compute the area of the board in the camera
            List<vector> boardVerticesInCameraInMillimetres = uv2xyz(imageVs);
            vector boardCentreInCameraInMillimetres = vector.Mean(boardVerticesInCameraInMillimetres);
            double areaInMillimetres = 0.0f;
            for (int i = 0; i < boardVerticesInCameraInMillimetres.Count; i++)
            {
                // The board is split into triangles fanning from its 3D centroid. For a convex
                // board, their absolute areas sum to its surface area.
                facet f = new facet(boardVerticesInCameraInMillimetres[i], boardVerticesInCameraInMillimetres[(i + 1) % boardVerticesInCameraInMillimetres.Count], boardCentreInCameraInMillimetres);
                areaInMillimetres += Math.Abs(f.Area);
            }
            double areaInCentimetres = areaInMillimetres / 100f;
            // The result is the relative error, where 0.02 means the board measured 2% too large.
            // true_area is in cm².
            double area_error = (areaInCentimetres / true_area) - 1;
            return area_error;
        }
        public static void DrawVertices(Bitmap image, IEnumerable<vector> uv)
        {
            foreach (var item in uv)
            {
                int row = (int)(item.y * image.Height);
                int col = (int)(item.x * image.Width);
                // The cross arms are 1/20 of the image height. Pixels are not clipped in x for
                // rows or in y for columns, so vertices at the image edge can throw in SetPixel.
                int extent = image.Height / 20;
                for (int i = Math.Max(0, row - extent); i < Math.Min(image.Height, row + extent); i++)
                {
                    image.SetPixel(col, i, Color.Red);
                }
                for (int i = Math.Max(0, col - extent); i < Math.Min(image.Width, col + extent); i++)
                {
                    image.SetPixel(i, row, Color.Red);
                }
            }
        }
        private void RemoveGlitches(ref List<vector> profile, int min)
        {
            // compute distance values
            List<double> distances = new List<double>(profile.Count - 1);
            for (int i = 0; i < profile.Count - 1; i++)
            {
                distances.Add((profile[i] - profile[i + 1]).Norm);
            }

            // compute median distance
            distances.Sort();
            // Sorts the segment lengths and takes the middle one, so a handful of long jumps
            // cannot inflate the threshold. For example, lengths 1, 1, 2, 9, 50 give a median of 2
            // and a threshold of 8. If the profile has fewer than two points the list is empty and
            // this index throws.
            double median_dist = distances[distances.Count / 2];
            double threshold = median_dist * 4f;
            // scan for clusters of closely spaced vertices and remove those smaller than min (glitches)
            int j = 0;
            while (j < profile.Count)
            {
                int i = j;
                // A cluster is a run of consecutive vertices where each step is shorter than the
                // threshold. The run stops at the first long jump or at the last vertex.
                while (i < profile.Count - 1 && (profile[i] - profile[i + 1]).Norm < threshold)
                {
                    i++;
                }
                // A run of (i - j) + 1 vertices that is shorter than min is removed in place. j
                // stays where it is, so the next run, which has shifted down to index j, is
                // examined next.
                if ((i - j) + 1 < min)
                {
                    profile.RemoveRange(j, (i - j) + 1);
                }
                else
                {
                    j = i + 1;
                }
            }
        }

        public readonly double RemoveBackgroundThreshold = 30.0;

        private void RemoveBackground(ref List<vector> profile, double threshold)
        {
            if (profile == null || profile.Count < 2)
            {
                return;
            }

            // find the vertex closest to the intersection point
            int imin = 0;
            double min_dist = double.MaxValue;
            for (int i = 0; i < profile.Count; i++)
            {
                // Distance is measured in the xy plane only, from the object-space origin. The
                // comment above treats that origin as the laser intersection point.
                double dist = (profile[i].x * profile[i].x) + (profile[i].y * profile[i].y);
                if (dist < min_dist)
                {
                    imin = i;
                    min_dist = dist;
                }
            }

            // scan towards the upper indices until vertex has large change in z value
            int j = imin + 1;
            for (; j < profile.Count; j++)
            {
                // Written as !(dz < threshold) so that a NaN z difference also counts as a break.
                // Only the signed z change is tested. Object points lie at negative z, so the
                // profile is cut where the outer vertex drops to a lower z, farther from the
                // camera; a large step towards the camera does not cut it.
                if (!((profile[j - 1] - profile[j]).z < threshold))
                {
                    // Everything from the first large step outward is discarded. Vertices beyond
                    // it are assumed to lie on the background.
                    profile.RemoveRange(j, profile.Count - j);
                    break;
                }
            }

            // scan towards the lower indices until vertex has large change in z value
            j = imin;
            // Stops at j > 0, so when a break is found the vertices before index j are removed and
            // vertex j is kept.
            for (; j > 0; j--)
            {
                if (!((profile[j] - profile[j - 1]).z < threshold))
                {
                    profile.RemoveRange(0, j);
                    break;
                }
            }
        }
    }
}
