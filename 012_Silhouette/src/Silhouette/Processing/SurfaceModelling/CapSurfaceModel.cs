/*
 * Measures outlines drawn on a camera image against a 3D pointcloud, reporting area, perimeter,
 * volume, depth and axis lengths, and measures ruler lengths along the fitted surface.
 * MeasureOutline builds a boundary model from the outlines. It makes a context for each root
 * outline by partitioning the full pointcloud, fitting a surface to the surrounding points and
 * projecting the inside points onto a cap. It derives nested outlines' contexts from their
 * parent's context, then triangulates each context and measures it. MeasureOutline fills Models,
 * OutsideAll and OutsideAllAndOutlines, which PrepareForRender reads, so it must run first.
 * MeasureRulerPath uses only the full pointcloud and parameters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Galtetec.Geometry;
using log4net;
using Loyc.Geometry;
using Silhouette.Processing.Camera;
using Silhouette.Processing.DepthProcessing;
using ModellingPolygon = Galtetec.Geometry.polygon;
using ModellingPoint = Galtetec.Geometry.vector;
using ModellingLine = Galtetec.Geometry.line;
using ModellingFacet = Galtetec.Geometry.facet;
using PartitionResult = Silhouette.Processing.DepthProcessing.DepthProcessing.PartitionResult;

namespace Silhouette.Processing.SurfaceModelling
{
    #region Measurement Analysis Classes
    /// <summary>
    /// Holds the camera, pointcloud and parameters, plus the per-outline contexts produced by the
    /// last MeasureOutline call.
    /// </summary>
    public class CapSurfaceModel : IScanDataModel
    {
        private static readonly log4net.ILog Log = LogManager.GetLogger(typeof(CapSurfaceModel));

        // Input
        private readonly CameraParameters Camera;
        /// <summary>
        /// Every root context and every ruler partitions this cloud; nested outlines partition
        /// their parent's inside points instead.
        /// </summary>
        private readonly Pointcloud FullPointcloud;
        /// <summary>
        /// Most settings are nullable; each use site logs and falls back to a default when one is
        /// null.
        /// </summary>
        private readonly CapSurfaceModelParameters Parameters;

        // In object variables

        // The context of each supplied outline, if able to be generated
        public CapSurfaceModelContext[] Models;

        // The outside points beyond all supplied outlines
        public Pointcloud OutsideAll { get; private set; }

        // The outside and outlinepoints, used for exterior rendering purposes
        public Pointcloud OutsideAllAndOutlines { get; private set; }

        /// <summary>
        /// Only stores the inputs; no partitioning or fitting happens until a measure method is
        /// called.
        /// </summary>
        public CapSurfaceModel(CameraParameters camera, Pointcloud fullPointcloud, CapSurfaceModelParameters parameters)
        {
            this.Camera = camera;
            this.FullPointcloud = fullPointcloud;
            this.Parameters = parameters;
        }

        #region Outline public methods

        /// <summary>
        /// Returns one result per supplied outline, indexed like Models. Measurable wound outlines
        /// with no failed context get values; all others get an Errors array. Throws
        /// ArgumentNullException when outlines is null.
        /// </summary>
        public OutlineMeasurementResult[] MeasureOutline(List<vector>[] outlines, ModellingPolygon.ExtentMethod extentMethod)
        {
            if (outlines == null)
            {
                Log.Warn($"Outline measurement attempted without an outline");
                throw new ArgumentNullException("outlines");
            }

            // Each outline is wrapped as a wound boundary; the boundary model works out nesting
            // (Parent, Parents, IsIsland) and per-boundary errors.
            ScanBoundaryModel outlineModel = new ScanBoundaryModel();
            foreach (var o in outlines)
            {
                outlineModel.AddBoundary(new ModelBoundary(o, BoundaryType.Wound));
            }

            Log.Debug($"Outline model determined, {outlineModel.ModelBoundaries.Count} outlines");

            // Boundary errors are only logged here; measurement still goes ahead, and each
            // boundary's errors are copied into its result further down.
            if (outlineModel.Error != BoundaryError.None)
            {
                StringBuilder el = new StringBuilder();
                foreach (var e in outlineModel.Errors)
                {
                    el.Append($" {e}");
                }

                Log.Warn($"Outline errors: {el}");
            }

            // Generate context for measurement of each root outline - i.e. one not contained in another
            // Same boolean spatial partition of a pointcloud used for all contexts

            Models = new CapSurfaceModelContext[outlines.Length];
            CapMeasureResult[] measure = new CapMeasureResult[outlines.Length];

            // Every point starts as outside; root outlines then overwrite the points they contain,
            // and what is left becomes OutsideAll at the end.
            PartitionResult[] outsideAll = new PartitionResult[FullPointcloud.Count];
            for (int i = 0; i < outsideAll.Length; i++)
            {
                outsideAll[i] = PartitionResult.outside;
            }

            // Starts empty on every call; resampled root outlines are appended in the loop below
            // and the outside points after it.
            OutsideAllAndOutlines = new Pointcloud();

            for (int i = 0; i < outlineModel.ModelBoundaries.Count; i++)
            {
                // Its a root outline, use surrounding points for the context
                ModelBoundary thisBoundary = outlineModel.ModelBoundaries[i];
                // Only root outlines are handled in this pass, so their contexts exist in Models
                // before the nested pass below looks them up.
                if (thisBoundary.IsMeasurable && thisBoundary.Parent == null && thisBoundary.BoundaryType == BoundaryType.Wound)
                {
                    Models[i] = GenerateMeasureContext(thisBoundary.Vectors);
                    Log.Debug($"Context of top-level outline {i} done");

                    // Mark the points inside or on this outline
                    for (int j = 0; j < Models[i].PointClassification.Length; j++)
                    {
                        // Only inside and on results overwrite the shared array, so a point
                        // claimed by any root outline stays claimed even if a later root marks it
                        // outside.
                        if (Models[i].PointClassification[j] == PartitionResult.inside ||
                            Models[i].PointClassification[j] == PartitionResult.on)
                        {
                            outsideAll[j] = Models[i].PointClassification[j];
                        }
                    }

                    // OutlineResampledPC stays null when the context stopped early (too few nearby
                    // points or a failed surface fit), so such outlines add nothing to the
                    // exterior cloud.
                    if (Models[i].OutlineResampledPC != null)
                    {
                        // The two-cloud constructor yields a cloud holding both sets of points; it
                        // is rebuilt on each append.
                        OutsideAllAndOutlines = new Pointcloud(OutsideAllAndOutlines, Models[i].OutlineResampledPC);
                    }
                }
            }

            // Nested outlines are built from their parent's context rather than the full cloud, so
            // this pass must follow the root pass.
            for (int iter = 0; iter < outlineModel.ModelBoundaries.Count; iter++)
            {
                ModelBoundary outlineModelBoundary = outlineModel.ModelBoundaries[iter];
                if (outlineModelBoundary.IsMeasurable && outlineModelBoundary.BoundaryType == BoundaryType.Wound && outlineModelBoundary.Parent != null)
                {
                    // The parent is found by reference in ModelBoundaries. Its context must
                    // already be in Models, so a parent that is itself nested has to appear
                    // earlier in the list.
                    int modelIndex = outlineModel.ModelBoundaries.FindIndex(o => o == outlineModelBoundary.Parents[0]);
                    Models[iter] = GenerateSubModelContext(Models[modelIndex], outlineModelBoundary.Vectors);
                    Log.Debug($"Sub-model of outline {iter} using context {modelIndex} done");
                }
            }

            // Now extract dimensions for the top level, including from child outlines where required
            for (int i = 0; i < outlineModel.ModelBoundaries.Count; i++)
            {
                // Boundaries that are not measurable wounds leave measure[i] null, which sends
                // them to the error branch when results are built.
                if (outlineModel.ModelBoundaries[i].IsMeasurable && outlineModel.ModelBoundaries[i].BoundaryType == BoundaryType.Wound)
                {
                    // A context that failed keeps its error code, so AreaOnly never comes from
                    // here; that code is set only inside MeasureOutlineUsingContext.
                    if (Models[i].Error == CapSurfaceModelError.None)
                    {
                        measure[i] = MeasureOutlineUsingContext(Models[i], extentMethod);
                    }
                    else
                    {
                        measure[i] = new CapMeasureResult() { Error = Models[i].Error };
                    }
                }
            }

            OutlineMeasurementResult[] results = new OutlineMeasurementResult[outlines.Length];
            for (int i = 0; i < outlineModel.ModelBoundaries.Count; i++)
            {
                results[i] = new OutlineMeasurementResult();
                // IsIsland is copied for every boundary, whether or not it was measured.
                results[i].IsIsland = outlineModel.ModelBoundaries[i].IsIsland;
                if (measure[i] != null && measure[i].Error == CapSurfaceModelError.None)
                {
                    results[i].Area = measure[i].CapArea;
                    results[i].Perimeter = measure[i].Perimeter;
                    results[i].Volume = measure[i].Volume;
                    // Mean depth is volume over cap area; for example, a volume of 12 over a cap
                    // area of 4 gives 3. A zero cap area gives an infinite or NaN result by double
                    // division.
                    results[i].MeanDepth = measure[i].Volume / measure[i].CapArea;
                    results[i].MaxDepth = measure[i].MaxDepth;
                    results[i].LengthAxisLength = measure[i].LengthAxisLength;
                    results[i].LengthAxisLocation = measure[i].LengthAxisLocation;
                    results[i].WidthAxisLength = measure[i].WidthAxisLength;
                    results[i].WidthAxisLocation = measure[i].WidthAxisLocation;
                    results[i].AxisExtentMethod = extentMethod;
                }
                else if (measure[i] != null && measure[i].Error == CapSurfaceModelError.AreaOnly)
                {
                    results[i].Area = measure[i].CapArea;
                    results[i].Perimeter = measure[i].Perimeter;
                    results[i].Volume = null;
                    results[i].MeanDepth = null;
                    results[i].MaxDepth = null;
                    results[i].LengthAxisLength = measure[i].LengthAxisLength;
                    results[i].LengthAxisLocation = measure[i].LengthAxisLocation;
                    results[i].WidthAxisLength = measure[i].WidthAxisLength;
                    results[i].WidthAxisLocation = measure[i].WidthAxisLocation;
                    results[i].AxisExtentMethod = extentMethod;
                }
                else
                {
                    // The boundary's own errors are kept, and ModelMeasurementError is appended so
                    // every failed result carries at least one error.
                    results[i].Errors = outlineModel.ModelBoundaries[i].Errors.Concat(new BoundaryError[] { BoundaryError.ModelMeasurementError }).ToArray();
                }
            }

            // Extracted only after all root outlines have marked their points, so OutsideAll
            // excludes points inside or on any root outline.
            OutsideAll = DepthProcessing.DepthProcessing.ExtractPoints(FullPointcloud, outsideAll, PartitionResult.outside);
            OutsideAllAndOutlines = new Pointcloud(OutsideAllAndOutlines, OutsideAll);
            return results;
        }

        #endregion

        #region Ruler public methods

        /// <summary>
        /// Convenience wrapper returning only the length. On the early-error paths of
        /// MeasureRulerPath the Length property is never assigned.
        /// </summary>
        public double? MeasureRuler(ModellingPoint start, ModellingPoint end)
        {
            CapSurfaceModelRuler ruler = MeasureRulerPath(start, end);
            return ruler.Length;
        }

        /// <summary>
        /// Builds a capsule-shaped region in UV around the start and end points and takes the cloud
        /// points it partitions as inside or outside. It fits a surface to those points, then
        /// traces a tape-measure path from start to end over it. Failures are returned in Error
        /// with PathXYZ and Length unset.
        /// </summary>
        public CapSurfaceModelRuler MeasureRulerPath(ModellingPoint start, ModellingPoint end)
        {
            // Prepare output
            CapSurfaceModelRuler output = new CapSurfaceModelRuler() { StartUV = start, EndUV = end };

            // Define limits around ruler to also include in dataset
            List<Point<double>> ellipsePointsLoc = new List<Point<double>>();
            double rulerOutsideKeepRadiusPixelsU;
            if (Parameters.RulerOutsideKeepRadiusPixels == null)
            {
                Log.Info($"Ruler surface inclusion radius not supplied, defaulting to 1% of the image dimensions");
            }

            // The pixel radius is turned into UV units by dividing by the image size, e.g. 20 px
            // over an XSize of 2000 gives 0.01. A null parameter makes the division null, so the
            // ?? applies the 0.01 default.
            rulerOutsideKeepRadiusPixelsU = Parameters.RulerOutsideKeepRadiusPixels / Camera.XSize ?? 0.01;
            double rulerOutsideKeepRadiusPixelsV = Parameters.RulerOutsideKeepRadiusPixels / Camera.YSize ?? 0.01;

            // Twelve samples at 30 degree steps around each endpoint trace an ellipse with the U
            // and V radii, giving 24 points in all.
            for (var theta = 0.0; theta < 360.0; theta += 30)
            {
                double du = Math.Sin(theta * Math.PI / 180.0) * rulerOutsideKeepRadiusPixelsU;
                double dv = Math.Cos(theta * Math.PI / 180.0) * rulerOutsideKeepRadiusPixelsV;
                ellipsePointsLoc.Add(new Point<double>(start.x + du, start.y + dv));
                ellipsePointsLoc.Add(new Point<double>(end.x + du, end.y + dv));
            }

            List<PointF> rulerOutsidePoints = new List<PointF>();
            // The convex hull of both ellipses covers the whole ruler segment. Its vertices are
            // converted from UV to image location coordinates because Partition takes locations.
            foreach (var p in PointMath.ComputeConvexHull(ellipsePointsLoc))
            {
                rulerOutsidePoints.Add(new PointF(Convert.ToSingle(Camera.U2LocX(p.X)), Convert.ToSingle(Camera.V2LocY(p.Y))));
            }

            // A null parameter becomes a cap of 500 outside points.
            int? rulerOutsideMaxPoints = Parameters.RulerOutsideMaxPoints;
            if (Parameters.RulerOutsideMaxPoints == null)
            {
                Log.Info($"Measure ruler outside point count parameter not supplied, defaulting to 500 points.");
                rulerOutsideMaxPoints = 500;
            }

            // Get both inside and outside for this ruler measurement
            // From these determine the local boundary
            // Partition is a rough surface describing the area either side of the ruler
            PartitionResult[] spp = DepthProcessing.DepthProcessing.Partition(FullPointcloud, Camera, rulerOutsidePoints, null, rulerOutsideMaxPoints);
            // Inside and outside points are combined; points classed as on the hull are left out
            // of the ruler cloud.
            Pointcloud rulerInsideAll = DepthProcessing.DepthProcessing.ExtractPoints(FullPointcloud, spp, PartitionResult.inside);
            Pointcloud rulerOutsideAll = DepthProcessing.DepthProcessing.ExtractPoints(FullPointcloud, spp, PartitionResult.outside);
            output.RulerPC = new Pointcloud(rulerInsideAll, rulerOutsideAll);

            // With no points there is nothing to fit, so the ruler stops here with an error.
            if (output.RulerPC.Count == 0)
            {
                Log.Warn($"Insufficent points in vacinity of ruler");
                output.Error = CapSurfaceModelError.InsufficentNearbyPoints;
                return output;
            }

            Log.Debug($"Ruler surface using {output.RulerPC.Count} points");
            // Path casts camera rays onto this fitted surface, so the fit must succeed before
            // tracing.
            output.RulerPC.Fit2DSurface();
            if (output.RulerPC.Surface2DFittedOK == false)
            {
                Log.Warn($"Ruler surface fitting error");
                output.Error = CapSurfaceModelError.SurfaceFittingError;
                return output;
            }

            // Ruler path to follow the surface fitted to outside points
            output.PathXYZ = Path(output.RulerPC, start, end, DistanceMethod.TapeMeasure);
            // The path may hold fewer points than were sampled, because tape-measure refinement
            // removes points.
            Log.Debug($"Ruler path using {output.PathXYZ.Count} points");
            // Length is the sum of the 3D segment lengths; a path of fewer than two points gives
            // NaN.
            output.Length = Distance(output.PathXYZ.ToArray());
            return output;
        }

        #endregion

        /// <summary>
        /// Which normals PrepareForRender asks the clouds to generate: none, per face or per
        /// vertex.
        /// </summary>
        public enum RenderNormals { none, face, vertex };

        /// <summary>
        /// Must run after MeasureOutline, since it walks Models and relies on the triangles
        /// MeasureOutlineUsingContext assigned to the composite clouds. Normals are generated
        /// before texture mapping. The exterior is only triangulated, given normals and texture
        /// mapped when textureMapExterior is true.
        /// </summary>
        public void PrepareForRender(RenderNormals normals = RenderNormals.none, bool textureMapExterior = false)
        {
            foreach (CapSurfaceModelContext o in Models)
            {
                // Only contexts without errors are rendered; failed contexts may lack composite
                // clouds or triangles.
                if (o != null && o.Error == CapSurfaceModelError.None)
                {
                    switch (normals)
                    {
                        case RenderNormals.none:
                            break;
                        case RenderNormals.face:
                            // The cap cloud shares the body cloud's triangle list, so both get
                            // normals over the same faces.
                            o.InsideAndOutlinePC.GenerateFaceNormals();
                            o.CapAndOutlinePC.GenerateFaceNormals();
                            break;
                        case RenderNormals.vertex:
                            o.InsideAndOutlinePC.GenerateVertexNormals();
                            o.CapAndOutlinePC.GenerateVertexNormals();
                            break;
                    }
                }
            }

            foreach (CapSurfaceModelContext o in Models)
            {
                if (o != null && o.Error == CapSurfaceModelError.None)
                {
                    // Only the body surface is texture mapped; the cap cloud gets normals but no
                    // texture here.
                    o.InsideAndOutlinePC.TextureMap(Camera);
                }
            }

            if (textureMapExterior)
            {
                List<vector[]> outlines = new List<vector[]>();
                foreach (var o in Models)
                {
                    // Contexts are included even if they later failed measurement, as long as the
                    // outline was placed in 3D.
                    if (o != null && o.OutlineResampledXYZ != null)
                    {
                        outlines.Add(o.OutlineResampledXYZ);
                    }
                }

                // The placed outlines are passed to the triangulation alongside the exterior
                // cloud, which already contains those outline points.
                OutsideAllAndOutlines.TriangulateXY(null, outlines);
                switch (normals)
                {
                    case RenderNormals.face:
                        // Exterior normals come only after the triangulation just above;
                        // RenderNormals.none falls through with no case.
                        OutsideAllAndOutlines.GenerateFaceNormals();
                        break;
                    case RenderNormals.vertex:
                        OutsideAllAndOutlines.GenerateVertexNormals();
                        break;
                }

                OutsideAllAndOutlines.TextureMap(Camera);
            }
        }

        #region Compute spatial data required for measurement

        /// <summary>
        /// Builds a root outline's context. It partitions the full cloud by the outline and fits a
        /// surface to the surrounding outside points. Outline points are placed on that surface by
        /// camera rays, and the inside points are projected onto a cap. On failure it returns a
        /// partial context with Error set, leaving later fields null.
        /// </summary>
        private CapSurfaceModelContext GenerateMeasureContext(List<ModellingPoint> outline)
        {
            // Prepare spatial context for supplied outline
            CapSurfaceModelContext context = new CapSurfaceModelContext();
            // Fewer than three points cannot enclose an area; PointClassification is left null in
            // this case.
            if (outline == null || outline.Count < 3)
            {
                context.Error = CapSurfaceModelError.InvalidBoundary;
                return context;
            }

            // Outline vertices arrive in UV and are converted to image location coordinates for
            // partitioning.
            context.SuppliedOutline = new List<PointF>(OutlineVector2PointF(Camera, outline));

            // The 500 default applies only when both the radius and the count are null. With a
            // radius but no count, null is passed on as the count.
            var maxCount = Parameters.OutlineOutsideMaxPoints;
            if (Parameters.OutlineOutsideKeepRadiusPixels == null && 
                Parameters.OutlineOutsideMaxPoints == null)
            {
                Log.Info($"Outline measurement parameters OutlineOutsideKeepRadiusPixels & OutlineOutsideMaxPoints not specified, defaulting to a maximum of 500 outside points");
                maxCount = 500;
            }

            // Classifies every point of the full cloud against the outline; the radius and count
            // arguments limit how many surrounding points are kept as outside.
            context.PointClassification = DepthProcessing.DepthProcessing.Partition(FullPointcloud, Camera,
                context.SuppliedOutline,
                Parameters.OutlineOutsideKeepRadiusPixels, maxCount);

            context.InsidePC = DepthProcessing.DepthProcessing.ExtractPoints(FullPointcloud, context.PointClassification, PartitionResult.inside);
            context.OutsidePC = DepthProcessing.DepthProcessing.ExtractPoints(FullPointcloud, context.PointClassification, PartitionResult.outside);
            // The cap surface is fitted only to outside points, so none means no context. An empty
            // inside is allowed and later leads to AreaOnly.
            if (context.OutsidePC.Count == 0)
            {
                context.Error = CapSurfaceModelError.InsufficentNearbyPoints;
                return context;
            }

            // A spacing of double.MaxValue means no segment is long enough to need extra points.
            double maxDistance = Parameters.OutlineResampleMaxSpacingPixels ?? double.MaxValue;
            if (Parameters.OutlineResampleMaxSpacingPixels == null)
            {
                Log.Info($"Outline resampling parameter not supplied, defaulting to no extra point insertion");
            }

            // Resample outline, determine XYZ of resampled outline and outline pointcloud
            context.ResampledOutline = ModellingUtilities.ResampleOutline(context.SuppliedOutline, maxDistance);
            Log.Debug($"Context outline resampled: {outline.Count()} original locations, {context.ResampledOutline.Count} resampled locations");
            // The surface fitted to the surrounding points spans across the outline and serves as
            // the cap reference for depth.
            context.OutsidePC.Fit2DSurface();
            if (context.OutsidePC.Surface2DFittedOK == false)
            {
                context.Error = CapSurfaceModelError.SurfaceFittingError;
                return context;
            }

            context.OutlineResampledUV = new List<ModellingPoint>(context.ResampledOutline.Count);
            context.OutlineResampledXYZ = new ModellingPoint[context.ResampledOutline.Count];
            for (int j = 0; j < context.ResampledOutline.Count; j++)
            {
                context.OutlineResampledUV.Add(Camera.LocXY2UV(context.ResampledOutline[j].X, context.ResampledOutline[j].Y));
                // Each resampled outline point is placed in 3D by casting its camera ray onto the
                // surrounding surface, so the outline lies on the cap.
                context.OutlineResampledXYZ[j] = context.OutsidePC.IntersectRay(Camera.UV2Direction(context.OutlineResampledUV[j]));
            }

            // Outline points with measure error of zero
            context.OutlineResampledPC = new Pointcloud(context.OutlineResampledXYZ);

            // Outline and measure patch combined - measure patch needed for capped depth measures
            var results = context.OutlineResampledPC.ProjectVerticallyTo2DSurface(context.InsidePC.Points);
            // CapPC must stay index-aligned with InsidePC, since depths later subtract InsidePC
            // point i from CapPC point i; Item2 counts points that were propped.
            context.CapPC = results.Item1;
            Log.Debug($"Context cap formed: {context.CapPC.Count} locations, including {results.Item2} propped");

            // A null parameter defaults to 500 inside points.
            int contextInsideMaxPoints = Parameters.OutlineContextInsideMaxPoints ?? 500; // give the wound measurements / bed axis computation more robustness
            if (Parameters.OutlineContextInsideMaxPoints == null)
            {
                Log.Info($"Outline measurement parameter ContextInsideMaxPoints not specified, defaulting to a maximum of 500 points");
            }

            Log.Debug($"Pointcount of inside points limited to {contextInsideMaxPoints} (+outline points)");
            // The same index subset is applied to both composites, so vertex k is the same XY
            // location in the body and cap clouds; this lets them share one triangle list.
            int[] contextInsideIndex = context.InsidePC.MaximalDistanceIndexes(contextInsideMaxPoints);
            // Outline points come first in both composites, followed by the selected inside or cap
            // points.
            context.InsideAndOutlinePC = new Pointcloud(context.OutlineResampledPC, context.InsidePC, contextInsideIndex);
            context.CapAndOutlinePC = new Pointcloud(context.OutlineResampledPC, context.CapPC, contextInsideIndex);
            Log.Debug($"Context composite inside+outline & cap+outline caps formed: {context.InsideAndOutlinePC.Count} locations each");
            return context;
        }

        /// <summary>
        /// Builds a nested outline's context from its parent's context rather than the full cloud.
        /// The parent's body surface places the outline in 3D, and its cap surface gives the cap
        /// heights for the nested inside points. Failures return a partial context with Error set.
        /// </summary>
        private CapSurfaceModelContext GenerateSubModelContext(CapSurfaceModelContext context, List<ModellingPoint> outline)
        {
            // Prepare spatial context for supplied outline
            CapSurfaceModelContext submodelContext = new CapSurfaceModelContext();
            if (outline == null || outline.Count < 3)
            {
                submodelContext.Error = CapSurfaceModelError.InvalidBoundary;
                return submodelContext;
            }

            submodelContext.SuppliedOutline = new List<PointF>(OutlineVector2PointF(Camera, outline));
            // Only the parent's inside points are partitioned, with zero keep radius and count.
            PartitionResult[] partitionResult = DepthProcessing.DepthProcessing.Partition(context.InsidePC, Camera, submodelContext.SuppliedOutline, 0, 0);

            // OutsidePC here is the parent's inside points outside this outline; it is never
            // fitted in this method.
            submodelContext.InsidePC = DepthProcessing.DepthProcessing.ExtractPoints(context.InsidePC, partitionResult, PartitionResult.inside);
            submodelContext.OutsidePC = DepthProcessing.DepthProcessing.ExtractPoints(context.InsidePC, partitionResult, PartitionResult.outside);

            // Resample outline
            double maxDistance = Parameters.OutlineResampleMaxSpacingPixels ?? double.MaxValue;
            submodelContext.ResampledOutline = ModellingUtilities.ResampleOutline(submodelContext.SuppliedOutline, maxDistance);
            Log.Debug($"Sub-model outline resampled: {outline.Count()} original locations, {submodelContext.ResampledOutline.Count} resampled locations");
            // The parent's surrounding-surface fit is checked instead of fitting one for the
            // nested outline.
            if (context.OutsidePC.Surface2DFittedOK == false)
            {
                submodelContext.Error = CapSurfaceModelError.SurfaceFittingError;
                return submodelContext;
            }

            // The parent's composites are fitted lazily, the first time a nested outline needs
            // them.
            if (context.InsideAndOutlinePC.Surface2DFittedOK == false)
            {
                context.InsideAndOutlinePC.Fit2DSurface();
            }

            if (context.CapAndOutlinePC.Surface2DFittedOK == false)
            {
                context.CapAndOutlinePC.Fit2DSurface();
            }

            // Determine XYZ of outline
            vector[] interiorOutline = new vector[submodelContext.ResampledOutline.Count];
            vector[] exteriorOutline = new vector[submodelContext.ResampledOutline.Count];

            submodelContext.OutlineResampledUV = new List<vector>(submodelContext.ResampledOutline.Count);
            submodelContext.OutlineResampledXYZ = new ModellingPoint[submodelContext.ResampledOutline.Count];
            for (int j = 0; j < submodelContext.ResampledOutline.Count; j++)
            {
                submodelContext.OutlineResampledUV.Add(Camera.LocXY2UV(submodelContext.ResampledOutline[j].X, submodelContext.ResampledOutline[j].Y));
                // The outline is placed on the parent's body surface, not on its cap.
                interiorOutline[j] = context.InsideAndOutlinePC.IntersectRay(Camera.UV2Direction(submodelContext.OutlineResampledUV[j]));

                // Store the subcontext outline XYZ
                submodelContext.OutlineResampledXYZ[j] = interiorOutline[j];

                // Pointcloud to triangulate for the cap
                double outlineHeightZ = context.CapAndOutlinePC.Evaluate2DSurface(interiorOutline[j]);
                // The cap outline takes the higher of body z and parent cap height, so cap minus
                // body at the outline is never negative. For example, body z 5 with cap height 3
                // gives 5.
                exteriorOutline[j] = new vector(interiorOutline[j].x, interiorOutline[j].y, Math.Max(interiorOutline[j].z, outlineHeightZ));
            }

            // Outline points with measure error of zero
            submodelContext.OutlineResampledPC = new Pointcloud(submodelContext.OutlineResampledXYZ);

            // Outline and measure patch combined - measure patch needed for capped depth measures
            var results = context.CapAndOutlinePC.ProjectVerticallyTo2DSurface(submodelContext.InsidePC.Points);
            submodelContext.CapPC = results.Item1;
            Log.Debug($"Sub-mdoel cap formed: {submodelContext.CapPC.Count} locations, including {results.Item2} propped");

            // Unlike root contexts, inside points come first and the outline after, with no
            // subsampling.
            submodelContext.InsideAndOutlinePC = new Pointcloud(submodelContext.InsidePC, submodelContext.OutlineResampledPC);
            // The cap composite uses the same order (cap points, then outline) so its vertices
            // line up with InsideAndOutlinePC for the shared triangles.
            submodelContext.CapAndOutlinePC = new Pointcloud(submodelContext.CapPC, new Pointcloud(exteriorOutline));
            return submodelContext;
        }
        #endregion

        #region Compute measurements from spatial data

        /// <summary>
        /// Per-outline measurement values; everything starts at zero or null with no error, so an
        /// error-only instance carries just its Error.
        /// </summary>
        private class CapMeasureResult
        {
            public CapSurfaceModelError Error { get; set; }
            public double BodyArea { get; set; }
            public double CapArea { get; set; }
            public double MaxDepth { get; set; }
            public double Volume { get; set; }
            public double Perimeter { get; set; }
            public double LengthAxisLength { get; set; }
            public vector[] LengthAxisLocation { get; set; }
            public double WidthAxisLength { get; set; }
            public vector[] WidthAxisLocation { get; set; }
            public MeasurementMethod Method { get; set; }

            public CapMeasureResult()
            {
                BodyArea = 0;
                CapArea = 0;
                MaxDepth = 0;
                Volume = 0;
                Perimeter = 0;
                LengthAxisLength = 0;
                LengthAxisLocation = null;
                WidthAxisLength = 0;
                WidthAxisLocation = null;
                Method = MeasurementMethod.SurfModel;
                Error = CapSurfaceModelError.None;
            }
        }

        /// <summary>
        /// Triangulates the body composite, reuses the triangles for the cap composite, then sums
        /// facet areas, the closed perimeter, a percentile-based maximum depth and a prism-sum
        /// volume. Axes come from MeasureAxes.
        /// </summary>
        private CapMeasureResult MeasureOutlineUsingContext(CapSurfaceModelContext dataset,
            ModellingPolygon.ExtentMethod extentMethod)
        {
            // Triangulate to create a cap (maximal extent) from the outline
            dataset.InsideAndOutlinePC.TriangulateXY(dataset.OutlineResampledXYZ);
            Log.InfoFormat($"Wound bed/Cap triangles formed, count {dataset.InsideAndOutlinePC.Triangles.Count}");
            // Without triangles no area or volume can be computed.
            if (dataset.InsideAndOutlinePC.Triangles.Count == 0)
            {
                return new CapMeasureResult() { Error = CapSurfaceModelError.SurfaceTriangulationError };
            }

            // Valid only because both composites list the same XY locations in the same order, as
            // built by the context methods.
            dataset.CapAndOutlinePC.Triangles = dataset.InsideAndOutlinePC.Triangles;

            // Process each triangle to determine area covered
            // - Cap Surface Area
            // - Body Surface Area
            // - Volume under Cap
            // - Perimeter length

            // Perimeter
            double perimeter = 0;
            for (int i = 0; i < dataset.OutlineResampledXYZ.Length; i++)
            {
                // The modulo closes the loop: with 4 points the segments are 0-1, 1-2, 2-3 and
                // 3-0.
                int ip1 = (i + 1) % dataset.OutlineResampledXYZ.Length;
                perimeter += (dataset.OutlineResampledXYZ[ip1] - dataset.OutlineResampledXYZ[i]).Norm;
            }

            // Preliminaries for surface area and volume
            List<ModellingFacet> body = new List<ModellingFacet>();
            List<ModellingFacet> cap = new List<ModellingFacet>();
            // Each triangle gives a body facet from the measured points and a cap facet from the
            // same indices in the cap cloud.
            foreach (int[] t in dataset.InsideAndOutlinePC.Triangles)
            {
                body.Add(new ModellingFacet(
                    dataset.InsideAndOutlinePC.PointsWithError[t[0]].Item1,
                    dataset.InsideAndOutlinePC.PointsWithError[t[1]].Item1,
                    dataset.InsideAndOutlinePC.PointsWithError[t[2]].Item1
                ));
                cap.Add(new ModellingFacet(
                    dataset.CapAndOutlinePC.PointsWithError[t[0]].Item1,
                    dataset.CapAndOutlinePC.PointsWithError[t[1]].Item1,
                    dataset.CapAndOutlinePC.PointsWithError[t[2]].Item1
                ));
            }

            // Surface areas
            double bodyArea = body.Sum(f => f.Area);
            // Both areas are true 3D facet areas; the cap area is the one reported as Area.
            double capArea = cap.Sum(f => f.Area);

            // Max depth and volume
            double depthMax = 0;
            double volume = 0;
            var error = CapSurfaceModelError.None;

            // Without inside points there are no depths; depth and volume stay 0 and
            // MeasureOutline reports them as null.
            if (dataset.InsidePC.Count == 0)
            {
                Log.Info($"No points within outline, reverting to AreaOnly measurements");
                error = CapSurfaceModelError.AreaOnly;
            }
            else
            {
                // This being greater than 100% is nonsense, but will choose the maximum depth as requested.
                // This being less than 0% is also nonsense, but will become 0%, which isn't guaranteed to be the minimum depth.
                List<double> d = new List<double>();
                for (int i = 0; i < dataset.InsidePC.Count; i++)
                {
                    // Depth at each inside point is cap z minus body z, relying on CapPC being
                    // index-aligned with InsidePC.
                    d.Add(dataset.CapPC.PointsWithError[i].Item1.z - dataset.InsidePC.PointsWithError[i].Item1.z);
                }

                var sd = d.OrderBy(x => x).ToList();

                // Ignore any values at the upper end of the scale, and choose the top one, as specified.
                double? maxDepthPercentile = Parameters.MaxDepthPercentile;
                if (Parameters.MaxDepthPercentile == null)
                {
                    Log.Info($"Maximum Depth Percentile not specified, defaulting to 100%");
                    maxDepthPercentile = 100;
                }

                int? maxDepthIgnoreCount = Parameters.MaxDepthIgnoreCount;
                if (Parameters.MaxDepthIgnoreCount == null)
                {
                    Log.Info($"Maximum Depth ignore count not specified, defaulting to 0");
                    maxDepthIgnoreCount = 0;
                }

                // With 10 sorted depths, a 95 percentile gives floor(9.5) = 9 (capped at 9), and
                // an ignore count of 2 gives 10 - 1 - 2 = 7. The smaller, 7, picks the
                // third-largest depth. At 100 percent with ignore 0, index 9 is the maximum. An
                // ignore count beyond the list clamps to 0, the smallest depth.
                int i1inPercentileBound = Math.Min(Convert.ToInt32(Math.Floor((double)sd.Count * (double)maxDepthPercentile / 100.0)), sd.Count - 1);
                int i1inIgnoreCountBound = Math.Max(sd.Count - 1 - (int)maxDepthIgnoreCount, 0);
                int i1 = Math.Min(i1inPercentileBound, i1inIgnoreCountBound);

                Log.Debug($"Using maximum depth percentile of {maxDepthPercentile} %, ignore minimum of {maxDepthIgnoreCount}, final ignore count {sd.Count - 1 - i1}");
                depthMax = sd[i1];

                for (int i = 0; i < body.Count; i++)
                {
                    ModellingFacet triangleBody = body[i];
                    ModellingFacet triangleCap = cap[i];

                    vector e1 = triangleBody.b - triangleBody.a;
                    vector e2 = triangleBody.c - triangleBody.a;
                    // Volume uses the triangle's area projected onto XY, half the 2D cross
                    // product; for edges (2,0) and (0,3) that is 3.
                    double triangleArea = Math.Abs(e1.x * e2.y - e1.y * e2.x) / 2;

                    double bodyHeight = (triangleBody.a.z + triangleBody.b.z + triangleBody.c.z) / 3;
                    double capHeight = (triangleCap.a.z + triangleCap.b.z + triangleCap.c.z) / 3;
                    // Mean cap height minus mean body height over the three vertices; where the
                    // body rises above the cap the term is negative and reduces the volume.
                    double depth = capHeight - bodyHeight;

                    volume += depth * triangleArea;
                }
            }

            // Measurements of the wound along (lengthAxisN) and across (widthAxisN) its long axis
            AxesMeasurement axes = MeasureAxes(dataset, dataset.OutlineResampledUV, extentMethod);

            // Return results
            CapMeasureResult output = new CapMeasureResult()
            {
                Error = error,
                CapArea = capArea,
                BodyArea = bodyArea,
                MaxDepth = depthMax,
                Volume = volume,
                Perimeter = perimeter,
                LengthAxisLength = axes.LengthAxisLength,
                LengthAxisLocation = axes.LengthAxisLocation,
                WidthAxisLength = axes.WidthAxisLength,
                WidthAxisLocation = axes.WidthAxisLocation
            };
            // BodyArea is filled in here, but MeasureOutline copies only the cap area into its
            // results.
            return output;
        }

        /// <summary>
        /// Axis end points come from the outline in UV, using the camera aspect ratio and the
        /// chosen extent method. Their lengths are tape-measure paths over the body composite. The
        /// 3D paths are stored on the context in AxisXYZ.
        /// </summary>
        private AxesMeasurement MeasureAxes(CapSurfaceModelContext context, List<ModellingPoint> outline, ModellingPolygon.ExtentMethod extentMethod)
        {
            // Wound bed length and width using longest axis and across it, forming a bounding box around the wound

            // Compute the length and width axes using the selected method
            AxesMeasurement measure = AxesMeasurement.ComputeAxesLocations(outline, Camera.AspectRatio, extentMethod);

            // Trace over a surface between start and end locations
            var lengthAxisPath = Path(context.InsideAndOutlinePC, measure.LengthAxisLocation[0], measure.LengthAxisLocation[1], DistanceMethod.TapeMeasure);
            // NaN when the traced path has fewer than two points.
            double lengthAxisTapeMeas = Distance(lengthAxisPath.ToArray());

            var widthAxisPath = Path(context.InsideAndOutlinePC, measure.WidthAxisLocation[0], measure.WidthAxisLocation[1], DistanceMethod.TapeMeasure);
            double widthAxisTapeMeas = Distance(widthAxisPath.ToArray());

            context.AxisXYZ = new Tuple<List<vector>, List<vector>>(lengthAxisPath, widthAxisPath);

            AxesMeasurement output = new AxesMeasurement()
            {
                LengthAxisLocation = measure.LengthAxisLocation,
                LengthAxisLength = lengthAxisTapeMeas,
                WidthAxisLocation = measure.WidthAxisLocation,
                WidthAxisLength = widthAxisTapeMeas
            };
            return output;
        }

        #endregion

        #region Utility 

        /// <summary>
        /// Converts UV outline vertices to image location coordinates, narrowed to float for
        /// PointF.
        /// </summary>
        private List<PointF> OutlineVector2PointF(CameraParameters cam, List<ModellingPoint> outline)
        {
            List<PointF> rt = new List<PointF>(outline.Count);
            foreach (var p in outline)
            {
                var loc = cam.UV2Loc(p);
                rt.Add(new PointF(Convert.ToSingle(loc.x), Convert.ToSingle(loc.y)));
            }

            return rt;
        }

        /// <summary>
        /// Direct uses only the two end points; Surface samples between them without refinement;
        /// TapeMeasure samples and then drops points lying below the chord of their neighbours.
        /// </summary>
        private enum DistanceMethod { Direct, Surface, TapeMeasure };
        /// <summary>
        /// The returned points are camera-ray intersections with the cloud's fitted surface, one
        /// per kept UV sample.
        /// </summary>
        private List<vector> Path(Pointcloud pc, vector uv1, vector uv2, DistanceMethod method)
        {
            // The surface is fitted on demand, so callers may pass clouds that were not yet
            // fitted.
            if (pc.Surface2DFittedOK == false)
            {
                pc.Fit2DSurface();
            }

            // Direction from start to end locations
            List<vector> pathUV = new List<vector>();
            if (method == DistanceMethod.Direct)
            {
                pathUV.Add(uv1);
                pathUV.Add(uv2);
            }
            else
            {
                // Determine points on the ray between start and end
                vector xyz1 = pc.IntersectRay(Camera.UV2Direction(uv1));
                vector xyz2 = pc.IntersectRay(Camera.UV2Direction(uv2));
                vector direction = xyz2 - xyz1;
                double distance = direction.Norm;
                // The sample count comes from the 3D straight-line distance, e.g. 25 mm at a 10 mm
                // spacing gives 3 segments. A null spacing gives one segment for any positive
                // distance, and a zero distance gives 0, so only the end points are kept.
                int resampleCount = Convert.ToInt32(Math.Ceiling(distance / (Parameters.Measurement1DResampleMaxSpacingMM ?? double.MaxValue)));
                pathUV.Add(uv1);
                // Samples are spaced evenly in UV between the end points, not evenly along the 3D
                // surface.
                direction = uv2 - uv1;
                for (int i = 1; i < resampleCount; i++)
                {
                    vector uv = uv1 + i * direction / resampleCount;
                    pathUV.Add(uv);
                }

                pathUV.Add(uv2);
            }

            // Project the 1-D path onto the surface by casting camera rays
            List<vector> xyz = new List<vector>();
            foreach (vector uv in pathUV)
            {
                vector xyzProjected = pc.IntersectRay(Camera.UV2Direction(uv));
                xyz.Add(xyzProjected);
            }

            // With two points there are no interior points to drop.
            if (method == DistanceMethod.TapeMeasure && xyz.Count > 2)
            {
                // Measure over the pointcloud using a tape measure
                // Each segment is refined until no segment is below the direct path
                int outerIter = xyz.Count;
                bool underC = true;
                int iter = 0;
                while (underC && iter < outerIter)
                {
                    iter++;
                    underC = false;
                    // Walking backwards means RemoveAt only shifts entries already visited in this
                    // pass.
                    for (int i = xyz.Count - 2; i > 0; i--)
                    {
                        ModellingLine l = new ModellingLine(xyz[i - 1], xyz[i + 1] - xyz[i - 1]);
                        double param = l & (xyz[i]);
                        vector pointInLine = l.Eval(param);
                        // A point whose z is smaller than the chord's z at the matching position
                        // is dropped, so the path spans over dips like a taut tape.
                        if (xyz[i].z < pointInLine.z)
                        {
                            xyz.RemoveAt(i);
                            underC = true;
                        }
                    }
                }

                Log.Debug($"Path refinement took {iter} iterations, original point count {outerIter} reduced to {xyz.Count}");
            }

            return xyz;
        }

        /// <summary>
        /// Sums segment lengths along the path; a null path or one with fewer than two points gives
        /// NaN.
        /// </summary>
        private double Distance(vector[] xyzPath)
        {
            if (xyzPath == null || xyzPath.Length < 2)
            {
                return Double.NaN;
            }

            double distance = 0;
            for (int i = 1; i < xyzPath.Length; i++)
            {
                distance += (xyzPath[i] - xyzPath[i - 1]).Norm;
            }

            return distance;
        }

        #endregion
    }
    #endregion
}
