using System;
using System.Collections.Generic;
using Triangulator.Geometry;
using Triangulator;
using Galtetec.Geometry;
using Silhouette.Processing.Calibration;

namespace Silhouette.Processing.SurfaceModelling
{
    // this class is used to preform the actual measurements
    public class SplineSurfaceModelMeasureContext
    {
        private SplineSurfaceModel model;
        private double tolerance_uv;
        private Spline2D body_rbf;
        private Spline2D cap_rbf;
        private vector bbox_min;
        private vector bbox_max;
        private vector bbox_ext;
        private double grid_delta_u;
        private double grid_delta_v;
        private int grid_n_u;
        private int grid_n_v;
        private List<vector> grid_uv;
        private bool supports_full_measure;

        // create a context in order to preform a set of measurements (may be more than one)
        internal SplineSurfaceModelMeasureContext(
                SplineSurfaceModel model,
                double tolerance_uv ,
                Spline2D body_rbf,
                Spline2D cap_rbf,
                vector bbox_min,
                vector bbox_max,
                vector bbox_ext,
                List<vector> grid_uv,
                double grid_delta_u,
                double grid_delta_v,
                int grid_n_u,
                int grid_n_v,
                bool supports_full_measure
        )
        {
            this.model             = model;
            this.tolerance_uv      = tolerance_uv;
            this.body_rbf          = body_rbf;
            this.cap_rbf           = cap_rbf;
            this.bbox_min          = bbox_min;
            this.bbox_max          = bbox_max;
            this.bbox_ext          = bbox_ext;
            this.grid_uv           = grid_uv;
            this.grid_delta_u      = grid_delta_u;
            this.grid_delta_v      = grid_delta_v;
            this.grid_n_u          = grid_n_u;
            this.grid_n_v          = grid_n_v;
            this.supports_full_measure = supports_full_measure;
        }

        // preform a set of measurements
        public SplineSurfaceModelError Measure(
                          List<vector> user_boundary_uv, // input
                          out double  body_area,            // (cm^2) skin area
                          out double  onOrAboveBodyCap_area,// (cm^2) skin area
                          out double  max_depth,            // (cm)   maximum depth
                          out double  volume,               // (cm^3) volume
                          out double  perimeter,            // (mm)   boundary perimeter
                          out List<vector> uv,      // user boundary and grid in uv
                          out List<vector> xyz,     // xyz points for each uv point
                          out List<int[]>  interior,// index of vertices in each interior triangle
                          out List<int[]>  exterior,// index of vertices in each exterior triangle
                          out List<int[]> onOrAboveBodyCap// for cap measurements
        )
        {
            // tolerance in uv units
            double tol = this.tolerance_uv;

            // initialise the outputs
            body_area                       = Double.NaN;
            onOrAboveBodyCap_area           = Double.NaN;
            max_depth                       = Double.NaN;
            volume                          = Double.NaN;
            perimeter                       = Double.NaN;
            uv                              = null;
            xyz                             = null;
            exterior                        = null;
            interior                        = null;
            onOrAboveBodyCap                = null;
            // A boundary of fewer than three points cannot enclose an area, so it is rejected with
            // every output still NaN or null.
            if( user_boundary_uv.Count < 3 )
                return SplineSurfaceModelError.InvalidBoundary;

            // Copy user boundary with first point repeated at the end of path
            List<vector> boundary_uv = user_boundary_uv.GetRange(0, user_boundary_uv.Count);
            // The first point is repeated at the end so the refined path is closed and area and
            // perimeter include the closing side.
            boundary_uv.Add( boundary_uv[0] );

            // boundary points in unit domain (includes interpolated points).
            // The first and last points should be the same for this list
            // (otherwise the area and perimeter calculations will be off by one line)
            List<vector> unit_boundary_uv = this.model.RefinePath( boundary_uv );

            // an invalid boundary path fails to build a polygon
            polygon poly;
            try {
                // Any failure to build the polygon, such as an unusable refined path, is reported
                // as an invalid boundary.
                poly = new polygon(unit_boundary_uv);
            }
            catch {
               return SplineSurfaceModelError.InvalidBoundary;
            }

            // uv coordinates of the center of the laser
            vector laser_uv = ((CalibrationRecord_Star)this.model.SDR.CalibrationRecord).LaserIntersectionPoint;
            // The laser centre is converted to picture coordinates here but is not used further in
            // this method.
            laser_uv = this.model.xyz2uv(laser_uv);

            // create a list of uv points that includes the refined boundary
            boundary_uv = new List<vector>(
                unit_boundary_uv.Count + grid_n_u + grid_n_v + 2
            );
            boundary_uv.AddRange(unit_boundary_uv);

            // determine the grid points in the interior of the boundary_uv
            for(int i_u = 0; i_u <= grid_n_u; i_u++)
            {
                double u = bbox_min.x + i_u * grid_delta_u;
                // Grid lines outside the unit picture domain are skipped.
                if( 0.0 <= u && u <= 1.0 )
                {
                    // intersect vertical line with this u with the wound boundary
                    var bottom = bbox_min.y;
                    var grid  = new line(new vector(u, bottom), new vector(0.0, 1.0));
                    var intersections = poly.Intersection(grid);
                    // add each of the intersections to boundary_uv
                    for (var i =0; intersections != null && i != intersections.Length; ++i) boundary_uv.Add(grid.Eval(intersections[i]));
                }
            }
            for(int i_v = 0; i_v <= grid_n_v; i_v++)
            {
                double v = bbox_min.y + i_v * grid_delta_v;
                if( 0.0 <= v && v <= 1.0 )
                {
                    // intersect horizontal line with this v with the wound boundary
                    var left = bbox_min.x;
                    var grid = new line(new vector(left, v), new vector(1.0, 0.0));
                    var intersections = poly.Intersection(grid);
                    // add each of the intersections to boundary_uv
                    for (var i = 0; intersections != null && i != intersections.Length; ++i) boundary_uv.Add(grid.Eval(intersections[i]));
                }
            }

            // remove nearly duplicate points from boundary_uv
            vector.RemoveDuplicates(ref boundary_uv, tol);

            // surface point cloud + boundary
            int n = this.model.PointCloud.Count + boundary_uv.Count;

            // output_uv list
            uv  = new List<vector>(n);
            xyz = new List<vector>(n);

            // unit boundary + grid + surface grid in uv coordinates
            uv.Clear();

            // cap measurements
            uv.AddRange(grid_uv);

            // cavity measurements
            uv.AddRange(boundary_uv);

            // remove duplicates from these combined points
            vector.RemoveDuplicates(ref uv, tol);

            // xyz points corresponding to each uv value
            // Note If uv is NaN then remove it
            xyz.Clear();
            // Points the body surface cannot evaluate are dropped, keeping uv and xyz the same
            // length and index for index.
            for(int i = 0; i < uv.Count; ) {
                // big body (to make sure every point can be used)
                vector xyz_i = this.model.uv2xyz(uv[i], body_rbf);
                if( xyz_i.IsNaN )
                    uv.RemoveAt(i);
                else {
                    xyz.Add(xyz_i);
                    i++;
                }
            }

            // create list of points to triangulate
            List<Point> points = new List<Point>(uv.Count);
            foreach( vector uv_i in uv) {
                Point p = new Point(uv_i.x, uv_i.y);
                points.Add(p);
            }

            // initialize triagnles to contain 2 side per point x 3 vertices per side
            List<Triangle> triangles =  new List<Triangle>(points.Count * 2 );
            try {
                // Any failure in triangulation leaves no triangles and is reported as a
                // triangulation error.
                triangles =  Delauney.Triangulate(points);
            }
            catch {
                // rare circumstance when Triangulate fails
                triangles.Clear();
            }
            if( triangles.Count == 0 )
                return SplineSurfaceModelError.SurfaceTriangulationError;

            // split the triangles into interior and exterior triangles
            exterior = new List<int[]>( triangles.Count );
            interior = new List<int[]>( triangles.Count );
            // the initial cap triangles are all interior cap
            onOrAboveBodyCap = new List<int[]>( interior.Count );

            // surface measurements
            body_area                  = 0.0;
            onOrAboveBodyCap_area      = 0.0;
            max_depth                  = 0.0;
            volume                     = 0.0;
            perimeter                  = 0.0;

            // cap measurments
            double sum = 0.0;
            // Surface measurements
            double surface_sum = 0.0;

            // create cap xyz boundary points
            List<vector> cap_xyz = new List<vector>( unit_boundary_uv.Count );
            foreach(vector uv_i in unit_boundary_uv)
                cap_xyz.Add( this.model.uv2xyz(uv_i, cap_rbf) );


            // Check for the evaluation errors before continuing to avoid cascade of measurement invalid errors
            for (var i = 0; i < cap_xyz.Count; ++i) {
                // Any NaN on the cap boundary stops the measurement, since it would make the
                // perimeter and every later value NaN.
                if ((cap_xyz[(i + 1) % cap_xyz.Count].IsNaN == true) || (cap_xyz[i].IsNaN == true))
                    return SplineSurfaceModelError.EvaluationError;
                // The modulo closes the loop, so the last point links back to the first.
                perimeter += (cap_xyz[(i + 1) % cap_xyz.Count] - cap_xyz[i]).Norm;
            }

            foreach (Triangle tri  in triangles)
            {
                int[] index = new int[3];
                index[0] = tri.p1;
                index[1] = tri.p2;
                index[2] = tri.p3;
                // determine if center of triangle is inside of the boundary
                vector tri_uv = (uv[index[0]] + uv[index[1]] + uv[index[2]]) / 3.0;
                // A triangle counts as interior when its centroid lies inside the refined boundary
                // polygon.
                if( poly.Inside(tri_uv) )
                    interior.Add(index);
                else
                    exterior.Add(index);
            }

            // create the cap triangles
            int boundary_offset = uv.Count;
            var cap_surface_xyz = new List<vector>(boundary_offset);
            for (var i = 0; i < boundary_offset; ++i)
            {
                // use the cover function to determine the cap of the wound

                // cap value based on cap_rbf
                var cap = cap_rbf.Eval(xyz[i].x, xyz[i].y);

                // determine the min and max value from the surface cap
                var lower = Math.Min(cap, xyz[i].z);
                var upper = Math.Max(cap, xyz[i].z);

                // Surface - Min of Cap & Surface (only used in measurements,
                // so we dont need to add to the triangle indexing)
                cap_surface_xyz.Add(new vector(xyz[i].x, xyz[i].y , lower));
                xyz.Add(new vector(xyz[i].x, xyz[i].y, upper));
                uv.Add(uv[i]);
            }

            // adjust the indices for the interior triangles
            for (int i = 0; i < interior.Count; i++) {
                // create a copy of the interior index
                int[] index = new int[3];
                interior[i].CopyTo(index, 0); // Not an aliased copy

                // create surface facet
                var surface_facet = new facet(xyz[index[0]], xyz[index[1]], xyz[index[2]]);
                body_area = body_area + surface_facet.Area;

                // area of projection onto x,y-plane
                vector surface_direction1 = surface_facet.b - surface_facet.a;
                vector surface_direction2 = surface_facet.c - surface_facet.a;
                // Signed projected area from the cross product, so the sign follows the triangle's
                // winding.
                var surface_x_y_area      = (surface_direction1.x * surface_direction2.y - surface_direction1.y * surface_direction2.x) / 2.0;

                // mean height of the surface facet
                var surface_z_area        = (surface_facet.a.z + surface_facet.b.z + surface_facet.c.z) / 3.0;

                // facet on the lower of cap and surface
                var cap_facet        = new facet(cap_surface_xyz[index[0]], cap_surface_xyz[index[1]], cap_surface_xyz[index[2]]);
                surface_sum         += cap_facet.Area;
                // height of the surface above the lower facet
                var cap_heightabove = surface_z_area - (cap_facet.a.z + cap_facet.b.z + cap_facet.c.z) / 3.0;

                if(cap_heightabove > 0.0)
                    // surface above the cap_rbf surface
                    sum += surface_x_y_area * cap_heightabove;

                // update index for storage into onOrAboveBodyCap (upper points)
                for(int j = 0; j < 3; j++)
                    index[j] += boundary_offset;

                // add interior triangle to onOrAboveBodyCap to calculate cap_area and cap_volume
                onOrAboveBodyCap.Add(index);

                surface_facet = new facet(xyz[index[0]], xyz[index[1]], xyz[index[2]]);
                onOrAboveBodyCap_area += surface_facet.Area;

                // height of the upper facet above the surface
                cap_heightabove = (surface_facet.a.z + surface_facet.b.z + surface_facet.c.z) / 3.0 - surface_z_area;

                if(cap_heightabove > 0.0)
                    //  volume above the surface
                    volume = volume + surface_x_y_area * cap_heightabove;
            }

            // Boolean indicating if the cap area is well defined and volume errors has been handled
            var area_valid = true;

            // correct the cap area for the average slope
            var area_correction_factor = 1.0;
            if (surface_sum > 0.0)
            {
                var average_slope = sum / surface_sum;
                var slope_factor = Math.Pow(average_slope, 2)/ surface_sum;
                // For example a slope factor of 0.05 gives 1 + 1.1135 × 0.05 ≈ 1.056.
                area_correction_factor = 1.0 + 1.1135 * slope_factor;

                // hard limit at 10% increase to alleviate small slopes being blown
                // out of proportion
                area_correction_factor = Math.Min(area_correction_factor, 1.099);
            }
            onOrAboveBodyCap_area = onOrAboveBodyCap_area * area_correction_factor;

            // correct the volume by its ratio to the cap area
            var volume_correction_factor = 1.0;
            // The volume correction grows with volume relative to cap area to the power 1.5, and
            // is skipped for zero cap area.
            if (onOrAboveBodyCap_area > 0.0)
            {
                var vol_ca_factor = volume / onOrAboveBodyCap_area;
                var vol_ca_factor_sqrt = vol_ca_factor / Math.Sqrt(onOrAboveBodyCap_area);

                const double intercept = 1.0600;
                const double surface_expected = 1.1945;
                const double sim_volume = 0.31283;
                volume_correction_factor = intercept + vol_ca_factor_sqrt * (surface_expected - intercept) / sim_volume;

                // hard limit the increase to alleviate small slopes being blown
                // out of proportion
                volume_correction_factor = Math.Min(volume_correction_factor, surface_expected );
            }
            volume = volume * volume_correction_factor;

            // convert area units from mm^2 to cm^2
            body_area = body_area / 100.0;
            onOrAboveBodyCap_area = onOrAboveBodyCap_area / 100.0;

            // convert volume units of mm^3 to cm^3
            volume = volume / 1000.0;

            // volume is never negative
            volume = Math.Max(0, volume);

            // The values are computed either way; AreaOnly only marks that the context does not
            // support a full measurement.
            return supports_full_measure == true ? SplineSurfaceModelError.None : SplineSurfaceModelError.AreaOnly;
        }
    }
}
