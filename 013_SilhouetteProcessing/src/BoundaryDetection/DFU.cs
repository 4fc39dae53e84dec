/*
 * Builds an outline of a region in a colour image from a user-drawn cropping polygon, then lets
 * the user refine it with drawn segments. Cropping vertices arrive in normalised UV coordinates.
 * GenerateClippingMask turns them into a pixel ROI and a rasterised mask. ProcessInitial uses that
 * mask to convert colour, check contrast, Otsu-threshold, clean, snap, smooth and simplify an
 * outline, keeping each stage in a field. ProcessIterative snaps every user segment to the same
 * threshold mask, merges it into a copy of the smoothed outline and scores the result; it needs
 * the state a successful ProcessInitial leaves behind. SetCroppingUV and ClearCropping discard all
 * results and edits through ResetProcessing, and GetOutline and GetIntermediateImage convert
 * between ROI-relative storage and full-image coordinates.
 */
using System;
using System.Linq;
using DotNetMatrix;
using Galtetec.ImageProcessing;
using Silhouette.Processing.ImageFilter;
using Silhouette.Processing.BoundaryDetection.Logging;
using Silhouette.Processing.ImageProcessing;
using System.Collections.Generic;
using Galtetec.Geometry;
using Silhouette.Processing.BoundaryDetection.CNN;
using System.Diagnostics;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing;
using Silhouette.Processing.Filter;

namespace Silhouette.Processing.BoundaryDetection
{
    /// <summary>
    ///  Diabetic Foot Ulcer (DFU) specific boundary detection
    /// </summary>
    public class DFU
    {
        private static readonly ILog Logger = LogProvider.For<DFU>();

        /// <summary>
        /// Never null: the constructor substitutes default settings when none are given.
        /// </summary>
        private readonly DFUSettings settings;
        private readonly PixelArray rawImage;   // Original image
        /// <summary>
        /// Full-image sized; created by ProcessInitial when marker pixels are to be ignored, and
        /// applied to the cropping mask only when its dimensions match the raw image.
        /// </summary>
        private GeneralMatrix exclusionMask;    // Pixels to exclude

        /// <summary>
        /// Sized to croppingROI, not the full image: element (j, i) is pixel (croppingROI.Top + j,
        /// croppingROI.Left + i). It stays null until at least three cropping vertices exist.
        /// </summary>
        private GeneralMatrix croppingMask;     // Binary mask for cropping
        /// <summary>
        /// Inclusive pixel bounds of the cropping vertices; its Left and Top are the offsets
        /// between ROI-relative outline points and full-image points.
        /// </summary>
        private RectI croppingROI;  // Defined in XY coordinate space

        private GeneralMatrix normGreen;  // ROI subimage of FP           
        /// <summary>
        /// Thresholded normGreen, ROI-sized; ProcessIterative snaps user segments to this uncleaned
        /// mask and scores confidence against it.
        /// </summary>
        private GeneralMatrix woundMaskImage; // Edge mask function image, for debugging
        private GeneralMatrix woundMaskCleanedImage;

        /// <summary>
        /// All outline lists here hold points relative to croppingROI; GetOutline adds the ROI
        /// offset when full-image coordinates are requested.
        /// </summary>
        private List<PointI> convexHullLocs;
        private List<PointI> snappedLocs;
        private List<PointI> smoothedLocs;
        private List<PointI> resampledLocs;
        /// <summary>
        /// Seeded from smoothedLocs on the first ProcessIterative call and replaced by each merge;
        /// ProcessInitial sets it back to null so the next edits start from the new outline.
        /// </summary>
        private List<PointI> userAssistedLocs;

        public DFUStatus.ProcessingStatus InitialStatus { get; private set; }
        /// <summary>
        /// One entry is appended per ProcessIterative call, giving a history that only
        /// ResetProcessing clears.
        /// </summary>
        public List<DFUStatus.ProcessingStatus> IterativeStatus { get; private set; }

        // Diagnostic properties of interest
        public Contrast.ROIStats ROIStats { get; private set; }
        /// <summary>
        /// Null until ProcessInitial gets past cleaning; InitialConfidence reads through it.
        /// </summary>
        public Cleaning.CleaningResult WoundMaskCleaned { get; private set; }

        #region Constructor

        // DFUSettings constructor
        public DFU(PixelArray textureImage, DFUSettings settings = null)
        {
            // The constructor ends with ResetProcessing so every collection property starts empty
            // rather than null.
            rawImage = textureImage ?? throw new ArgumentNullException("textureImage");
            this.settings = settings ?? new DFUSettings();
            ResetProcessing();
        }

        #endregion

        /// <summary>
        ///     Get the intermediate processing results
        ///     Returns matrix of size of original image unless cropped to ROI
        /// </summary>
        public GeneralMatrix GetIntermediateImage(IntermediateImage imType, bool croppedToROI = false)
        {
            // Each case returns a copy, so callers can change the result without altering the
            // stored stage. A stage not yet computed gives null, which PadToFullSize passes
            // through unchanged.
            GeneralMatrix im = null;
            switch (imType) {
                case IntermediateImage.CroppingMask:
                    im = (croppingMask == null) ? null : croppingMask.Copy();
                    break;
                case IntermediateImage.ConvertedColour:
                    if (normGreen != null) {
                        im = (normGreen == null) ? null : normGreen.Copy();
                    }
                    break;
                case IntermediateImage.EdgeMask:
                    im = (woundMaskImage == null) ? null : woundMaskImage.Copy();
                    break;
                case IntermediateImage.EdgeMaskCleaned:
                    im = (woundMaskCleanedImage == null) ? null : woundMaskCleanedImage.Copy();
                    break;
                default:
                    im = null;
                    break;
            }
            // Enum values outside the four handled stages return null directly and skip the
            // padding step.
            if (imType != IntermediateImage.CroppingMask && imType != IntermediateImage.ConvertedColour &&
                imType != IntermediateImage.EdgeMask && imType != IntermediateImage.EdgeMaskCleaned) {
                return null;
            }
            // By default the ROI-sized matrix is embedded in a zero matrix the size of the raw
            // image, at the cropping box offset.
            return croppedToROI ? im : PadToFullSize(im);
        }

        #region User assisted editing

        // UV coordinate space
        public List<List<vector>> UserSegmentUV { get; private set; }

        /// <summary>
        /// Only the stored strokes are dropped; an outline already merged into userAssistedLocs is
        /// kept.
        /// </summary>
        public void ClearUserSegments()
        {
            UserSegmentUV.Clear();
        }

        /// <summary>
        /// Starts a new stroke. Later AddUserSegmentUV calls append to the last list, so each call
        /// here separates one drawn segment from the previous one.
        /// </summary>
        public void CreateNewUserSegment()
        {
            // Create a reserve empty segment, this function should be called before AddUserSegmentUV
            UserSegmentUV.Add(new List<vector>());
        }

        public void AddUserSegmentUV(vector uv)
        {
            // With no stroke open yet, one is created so the first point is not dropped.
            if (UserSegmentUV.Count == 0) {
                CreateNewUserSegment();
            }
            UserSegmentUV.Last().Add(uv);
        }

        #endregion User assisted editing

        // UV coordinate space
        public List<vector> CroppingUV { get; private set; }

        public void AddCroppingUV(vector uv)
        {
            // The mask is regenerated after every vertex, but GenerateClippingMask builds nothing
            // until the third vertex arrives.
            CroppingUV.Add(uv);
            GenerateClippingMask();
        }

        public void SetCroppingUV(List<vector> uvs)
        {
            // ClearCropping runs first, so all results and user edits are discarded. The mask is
            // not rebuilt here; the next ProcessInitial rebuilds it.
            ClearCropping();
            CroppingUV.AddRange(uvs);
        }

        // Clear and recalculate all functions that depend upon cropping
        public void ClearCropping()
        {
            // Clearing the old list first also empties any reference a caller kept to it, before
            // ResetProcessing swaps in a new list.
            CroppingUV.Clear();
            ResetProcessing();
            // With no vertices this only sets the UV box to the whole image (0 to 1), which
            // ProcessInitial then rejects as an invalid clipping outline.
            GenerateClippingMask();
        }

        // UV coordinate space
        public vector[] CroppingUVBoundingBox { get; private set; }

        // XY coordinate space
        /// <summary>Rectangular XY region that matches bounding box of CroppingUVBoundingBox</summary>
        public RectI CroppingXYBoundingBox
        {
            // Element 0 holds the UV minimum and element 1 the maximum. Both ends are converted
            // with UV2XY and the size is inclusive: u from 0.1 to 0.3 on a 100-pixel width gives
            // columns 10 to 30 and a width of 21.
            get {
                int xLeft = UV2XY(CroppingUVBoundingBox[0].x, rawImage.Width);
                int xRight = UV2XY(CroppingUVBoundingBox[1].x, rawImage.Width);
                int yTop = UV2XY(CroppingUVBoundingBox[0].y, rawImage.Height);
                int yBottom = UV2XY(CroppingUVBoundingBox[1].y, rawImage.Height);
                return new RectI(xLeft, yTop, xRight - xLeft + 1, yBottom - yTop + 1);
            }
        }

        /// <summary>
        /// Maps a normalised coordinate to the pixel whose centre is nearest, as uv * size - 0.5,
        /// using Math.Round's default round-half-to-even rule. For size 100, uv 0.25 gives 24.5,
        /// which rounds to 24.
        /// </summary>
        private int UV2XY(double uv, int xySize)
        {
            return (int)Math.Round(uv * xySize - 0.5);
        }

        /// <summary>
        /// Inverse mapping to the pixel centre: pixel 24 of 100 gives 0.245, and UV2XY maps that
        /// back to 24.
        /// </summary>
        private double XY2UV(double xy, int xySize)
        {
            return (xy + 0.5) / xySize;
        }

        private GeneralMatrix CropToROI(GeneralMatrix im)
        {
            // Returns null until a cropping mask exists, because the ROI box is not known before
            // that.
            if (im == null || croppingMask == null) {
                return null;
            } else {
                return im.GetMatrix(CroppingXYBoundingBox.Top, CroppingXYBoundingBox.Bottom,
                    CroppingXYBoundingBox.Left, CroppingXYBoundingBox.Right);
            }
        }

        private GeneralMatrix PadToFullSize(GeneralMatrix im)
        {
            if (im == null)  return null;
            // A new GeneralMatrix starts as zeros, so everything outside the cropping box reads 0
            // in the result.
            GeneralMatrix fullIm = new GeneralMatrix(rawImage.Height, rawImage.Width);
            fullIm.SetMatrix(CroppingXYBoundingBox.Top, CroppingXYBoundingBox.Bottom - 1, CroppingXYBoundingBox.Left, CroppingXYBoundingBox.Right - 1, im);
            return fullIm;
        }

        public List<PointI> GetOutline(Outline outline, bool wantRelativeToROI = false)
        {
            // Returns a new list of new points, so callers can edit it freely; the result is null
            // when the chosen outline has not been computed. Outline.Filled shares Smoothed's
            // value and therefore takes that case.
            List<PointI> locs = null;
            bool isRelative2Full = true;    // Some outlines are already relative to ROI

            switch (outline) {
                case Outline.Clipping:
                    // In XY coordinates relative to whole image
                    locs = new List<PointI>();
                    // Clipping vertices are recomputed from CroppingUV on every call, so an empty
                    // vertex list gives an empty list rather than null.
                    foreach (vector uv in CroppingUV) {
                        locs.Add(new PointI(UV2XY(uv.x, rawImage.Width), UV2XY(uv.y, rawImage.Height)));
                    }
                    isRelative2Full = false;
                    break;
                case Outline.ConvexHull:
                    locs = convexHullLocs;
                    break;
                case Outline.Snapped:
                    locs = snappedLocs;
                    break;
                case Outline.Smoothed:
                    locs = smoothedLocs;
                    break;
                case Outline.Resampled:
                    locs = resampledLocs;
                    break;
                case Outline.UserAssisted:
                    locs = userAssistedLocs;
                    break;
                default:
                    break;
            }
            List<PointI> xy = null;
            if (locs != null) {
                xy = new List<PointI>();
                foreach (PointI p in locs) {
                    // Points pass through unchanged when the stored and requested spaces agree.
                    // That covers ROI-relative outlines (flag true) requested relative to the ROI,
                    // and clipping vertices (flag false) requested in full-image space.
                    if (wantRelativeToROI && isRelative2Full || (!wantRelativeToROI && !isRelative2Full)) {
                        xy.Add(new PointI(p.X, p.Y));
                    }
                    else if (!wantRelativeToROI && isRelative2Full) {
                        // ROI-relative to full image: with croppingROI at Left 40 and Top 30, the
                        // stored point (5, 7) becomes (45, 37).
                        xy.Add(PointI.Offset(p, croppingROI.Left, croppingROI.Top));
                    }
                    else {
                        // Relative to full, desire relative to cropped
                        xy.Add(PointI.Offset(p, -croppingROI.Left, -croppingROI.Top));
                    }
                }
            }
            return xy;
        }

        // Encapsulate internal with hidden functions, we currently expose this for easy debugging
        public OutlineConfidence.OutlineConfidenceResults InitialConfidence => WoundMaskCleaned.Confidence;
        /// <summary>
        /// RefinedConfidence is set only by ProcessIterative calls that have user edits.
        /// InitialConfidence reads WoundMaskCleaned, which is null until ProcessInitial gets past
        /// cleaning, so it is usable only after that.
        /// </summary>
        public OutlineConfidence.OutlineConfidenceResults RefinedConfidence { get; private set; }

        private void GenerateClippingMask()
        {
            // Rebuilds croppingROI and croppingMask from CroppingUV. With fewer than three
            // vertices, the mask and ROI are left as they are and only the UV box is widened to
            // the whole image. The stopwatch only feeds the debug timings.
            Stopwatch sw = new Stopwatch();
            sw.Restart();

            // At least three vertices are needed to enclose an area.
            if (CroppingUV.Count > 2) {
                // Element 0 receives the UV minimum and element 1 the maximum, the layout that
                // CroppingXYBoundingBox and ProcessInitial read. The array elements are written in
                // place.
                CroppingUVBoundingBox[0].x = CroppingUV.Min(x => x.x);
                CroppingUVBoundingBox[0].y = CroppingUV.Min(x => x.y);
                CroppingUVBoundingBox[1].x = CroppingUV.Max(x => x.x);
                CroppingUVBoundingBox[1].y = CroppingUV.Max(x => x.y);

                int imgWidth = rawImage.Width;
                int imgHeight = rawImage.Height;

                int yTop = UV2XY(CroppingUVBoundingBox[0].y, imgHeight);
                int yBottom = UV2XY(CroppingUVBoundingBox[1].y, imgHeight);
                int xLeft = UV2XY(CroppingUVBoundingBox[0].x, imgWidth);
                int xRight = UV2XY(CroppingUVBoundingBox[1].x, imgWidth);
                // Width and height count both end pixels, so columns 10 to 30 give width 21. This
                // box is the origin for every ROI-relative matrix and outline.
                croppingROI = new RectI(xLeft, yTop, xRight - xLeft + 1, yBottom - yTop + 1);

                Logger.DebugFormat("  {0}ms Image size: cols: {1} rows: {2}", sw.ElapsedMilliseconds, imgWidth, imgHeight);
                Logger.DebugFormat("  {0}ms Cropping bounding box limits found: cols: {1}-{2} rows: {3}-{4}", sw.ElapsedMilliseconds, xLeft, xRight, yTop, yBottom);
                sw.Restart();

                // convert UV crop vertices to decimal XY crop vertices
                List<vector> xyVertices = new List<vector>();
                foreach (vector uvVertex in CroppingUV) {
                    // Each vertex is rounded to a whole full-image pixel index by UV2XY, while
                    // croppingROI gives the fill its extent.
                    xyVertices.Add(new vector(UV2XY(uvVertex.x, imgWidth), UV2XY(uvVertex.y, imgHeight)));
                }
                polygon cropPolygonXY = new polygon(xyVertices);
                Logger.DebugFormat("  {0}ms Cropping polygon formed", sw.ElapsedMilliseconds);
                sw.Restart();

                // Rasterise the cropPoly to a matrix
                croppingMask = PolygonHelpers.PolygonFill(cropPolygonXY, croppingROI);
                Logger.DebugFormat("  {0}ms Cropping mask using polygon raster fill completed", sw.ElapsedMilliseconds);

                // If the exclusion mask is available, we apply it to the cropping mask
                if (exclusionMask != null && exclusionMask.ColumnDimension == rawImage.Width &&
                    exclusionMask.RowDimension == rawImage.Height) {
                    for (int j = 0; j < croppingMask.RowDimension; ++j) {
                        for (int i = 0; i < croppingMask.ColumnDimension; ++i) {
                            // The cropping mask is ROI-local, so adding the ROI's top-left offset
                            // converts (j, i) to full-image coordinates. For example, with yTop 30
                            // and xLeft 40, mask element (0, 0) checks exclusion pixel (30, 40).
                            int row = j + yTop;
                            int col = i + xLeft;
                            if (row > 0 && row < exclusionMask.RowDimension && col > 0 && col < exclusionMask.ColumnDimension) {
                                // Any positive exclusion value removes that pixel from the
                                // cropping mask, so later stages that take croppingMask see it as
                                // outside the region.
                                if (exclusionMask.GetElement(row, col) > 0.0) {
                                    croppingMask.SetElement(j, i, 0.0);
                                }
                            }
                        }
                    }
                }
            } else {
                // Cropping vertices failed, use full image
                CroppingUVBoundingBox[0].x = 0.0;
                CroppingUVBoundingBox[0].y = 0.0;
                CroppingUVBoundingBox[1].x = 1.0;
                CroppingUVBoundingBox[1].y = 1.0;
            }
        }

        public DFUStatus.ProcessingStatus ProcessInitial()
        {
            // Runs in stages, each guarded by status still being Unprocessed, so the first failing
            // check skips the remaining stages. The final status comes from the outline confidence
            // and is stored in InitialStatus.
            Logger.Info("DFU assisted outlining initial processing started");

            Stopwatch sw = new Stopwatch();
            DFUStatus.ProcessingStatus status = DFUStatus.ProcessingStatus.Unprocessed;

            if (status == DFUStatus.ProcessingStatus.Unprocessed) {
                // We need to call this whenever cropping is finalised (WRT is status a pure function)
                if (settings.IgnoreMarkerPixels) {
                    // Must come before GenerateClippingMask, because the exclusion mask is applied
                    // there.
                    exclusionMask = Fiducial.LocateFiducialCandidatePixels(rawImage, null);
                    Logger.DebugFormat("{0}ms Exclusion mask generated to ignore marker pixels", sw.ElapsedMilliseconds);
                }
                // Rebuilding here makes the mask reflect the final cropping vertices and the
                // exclusion mask just created.
                GenerateClippingMask();
                Logger.DebugFormat("{0}ms Clipping mask generated", sw.ElapsedMilliseconds);

                DebugSaveImage(settings.DebugOutput, "c://tmp//ARGON//croppingMask.png", croppingMask, 1.0);

                // Crop outside view should not be processed
                if (!(CroppingUVBoundingBox[0].x > 0.0) || !(CroppingUVBoundingBox[0].y > 0.0) ||
                  !(CroppingUVBoundingBox[1].x < 1.0) || !(CroppingUVBoundingBox[1].y < 1.0) ||
                  CroppingUVBoundingBox[0].x == CroppingUVBoundingBox[1].x ||
                  CroppingUVBoundingBox[0].y == CroppingUVBoundingBox[1].y) {
                    // Rejects boxes that reach the image edge or have zero width or height. Fewer
                    // than three vertices always lead here, since GenerateClippingMask then sets
                    // the box to 0 and 1.
                    Logger.Info("Invalid clipping outline");
                    status = DFUStatus.ProcessingStatus.Fail_InvalidClippingOutline;
                }
            }

            if (status == DFUStatus.ProcessingStatus.Unprocessed) {
                // Colour space conversion
                sw.Restart();
                // Only the ROI is converted, so normGreen and everything derived from it share
                // croppingMask's size and ROI-local indexing.
                normGreen = ColourSpaceConversion.RGB2NormalisedGreen(rawImage, croppingROI);
                Logger.DebugFormat("{0}ms NormG generated", sw.ElapsedMilliseconds);
                DebugSaveImage(settings.DebugOutput, "c://tmp//ARGON//normG.png", normGreen, 1.0);

                // Ensure sufficient wound boundaries in view
                sw.Restart();
                ROIStats = Contrast.NormStdDev(normGreen, croppingMask);
                // There are two separate failures: the contrast measure alone below its threshold,
                // or both the value range and the standard deviation below theirs. A low range
                // with enough spread still passes the second check.
                if (ROIStats.Contrast < settings.ColourSpace.Contrast) {
                    status = DFUStatus.ProcessingStatus.Fail_ContrastLow;
                }
                if (ROIStats.Max - ROIStats.Min < settings.ColourSpace.ContrastRange &&
                    ROIStats.StdDev < settings.ColourSpace.ContrastSD) {
                    status = DFUStatus.ProcessingStatus.Fail_ContrastLow;
                }
                Logger.DebugFormat("{0}ms Contrast calculated", sw.ElapsedMilliseconds);
                Logger.DebugFormat("{0}ms ROI Contrast: {1}, Min: {2}, Max: {3}, StdDev: {4}, Mean: {5}, Count: {6} of {7}", sw.ElapsedMilliseconds,
                    ROIStats.Contrast, ROIStats.Min, ROIStats.Max, ROIStats.StdDev, ROIStats.Mean, ROIStats.Count, CroppingXYBoundingBox.Width * CroppingXYBoundingBox.Height);
            }

            if (status == DFUStatus.ProcessingStatus.Unprocessed) {
                // Threshold
                double otsuThres = Silhouette.Processing.ImageFilter.Filter2D.OtsuThreshold(normGreen, croppingMask, null);
                Logger.DebugFormat("{0}ms Otsu threshold {1} ({2})", sw.ElapsedMilliseconds, otsuThres, Convert.ToInt32(otsuThres * 255.0));
                // Pixels with normalised green below the Otsu threshold form the candidate mask
                // that cleaning, snapping and later user edits all work from.
                woundMaskImage = normGreen < otsuThres;
                woundMaskImage = Silhouette.Processing.Filter.Filter2D.ApplyMask(woundMaskImage, croppingMask, 0.0);

                // Clean and snap convex boundary
                sw.Restart();
                WoundMaskCleaned = Cleaning.CleanMaskAndSnapOutline(woundMaskImage, croppingMask,
                    settings.EdgeCleaning, settings.BoundaryRefining, settings.OutlineConfidence);
                // A null result ends processing at once with Fail_NoEdgesFound. This early return
                // does not set InitialStatus, so it keeps its previous value.
                if (WoundMaskCleaned == null) {
                    return DFUStatus.ProcessingStatus.Fail_NoEdgesFound;
                }
                woundMaskCleanedImage = WoundMaskCleaned.CleanedMask;

                // Store some locations
                convexHullLocs = WoundMaskCleaned.SeedOutline;
                // The cleaned result's own SnappedOutline is replaced by the intersection-free
                // version, so readers of WoundMaskCleaned see the same points as snappedLocs.
                WoundMaskCleaned.SnappedOutline = OutlineEditing.RemoveSelfIntersections(WoundMaskCleaned.SnappedOutline);
                snappedLocs = new List<PointI>();
                foreach (PointI p in WoundMaskCleaned.SnappedOutline) {
                    PointI p2 = new PointI(p.X, p.Y);
                    snappedLocs.Add(p2);
                }

                // Smooth the locations
                List<vector> filteredLocs = Silhouette.Processing.Filter.Filter2D.Smooth(WoundMaskCleaned.SnappedOutline,
                    settings.EdgeSimplification.FilterLength, settings.EdgeSimplification.FilterOrder, true);
                // Smoothing receives true as its last argument for the whole outline, whereas
                // ProcessIterative passes false for user segments.
                Logger.DebugFormat("Outline smoothed using filter length {0}, order {1}", settings.EdgeSimplification.FilterLength, settings.EdgeSimplification.FilterOrder);
                // Simplify the locations
                List<vector> reducedLocs = Silhouette.Processing.Filter.Filter2D.PointReduction(filteredLocs, settings.EdgeSimplification.Tolerance);
                // Self-intersections are removed again on the simplified points, not only on the
                // snapped outline.
                reducedLocs = OutlineEditing.RemoveSelfIntersections(reducedLocs);
                Logger.DebugFormat("Outline simplified using tolerance {0}, point count original {1}, reduced {2}",
                    settings.EdgeSimplification.Tolerance, filteredLocs.Count, reducedLocs.Count);
                smoothedLocs = new List<PointI>();
                foreach (vector p in reducedLocs) {
                    // Rounded points are clamped into the ROI. With an ROI 120 pixels wide, x =
                    // 120.4 rounds to 120 and becomes 119, and x = -0.6 rounds to -1 and becomes
                    // 0.
                    PointI p2 = new PointI(Convert.ToInt32(Math.Round(p.x)), Convert.ToInt32(Math.Round(p.y)));
                    p2.X = Math.Min(p2.X, croppingROI.Width - 1);
                    p2.X = Math.Max(p2.X, 0);
                    p2.Y = Math.Min(p2.Y, croppingROI.Height - 1);
                    p2.Y = Math.Max(p2.Y, 0);
                    smoothedLocs.Add(p2);
                }

                resampledLocs = WoundMaskCleaned.ResampledOutline;
                // Clearing userAssistedLocs makes the next ProcessIterative seed its edits from
                // this new smoothed outline.
                userAssistedLocs = null;
                Logger.DebugFormat("{0}ms Cleaned and snapped", sw.ElapsedMilliseconds);
                sw.Restart();

                status = DFUStatus.ConfidenceToStatus(WoundMaskCleaned.Confidence);
            }
            Logger.InfoFormat("DFU initial processing complete: {0}", status.ToString());
            InitialStatus = status;
            return InitialStatus;
        }

        public DFUStatus.ProcessingStatus ProcessIterative()
        {
            // Needs smoothedLocs, woundMaskImage and croppingROI from ProcessInitial, so call it
            // only after ProcessInitial has produced an outline.
            Logger.InfoFormat("DFU Iterative processing started, user edit count {0}", UserSegmentUV.Count);
            DFUStatus.ProcessingStatus status = DFUStatus.ProcessingStatus.Unprocessed;

            // With no strokes there is nothing to merge; the status is recorded in IterativeStatus
            // without recomputing confidence.
            if (UserSegmentUV.Count == 0) {
                status = DFUStatus.ProcessingStatus.OK_NoUserEdits;
            }
            if (status == DFUStatus.ProcessingStatus.Unprocessed) {
                // Merge the edit regions with edit regions
                if (userAssistedLocs == null) {
                    userAssistedLocs = new List<PointI>();
                    foreach (PointI p in smoothedLocs) {
                        userAssistedLocs.Add(new PointI(p.X, p.Y));
                    }
                    Logger.DebugFormat("userAssistedLocs created, {0} points", userAssistedLocs.Count);
                }

                for (int userSegNo = 0; userSegNo < UserSegmentUV.Count; ++userSegNo) {
                    List<vector> seg = UserSegmentUV[userSegNo];
                    Logger.DebugFormat("applying user segment {0} of {1}, contains {2} points", userSegNo, UserSegmentUV.Count, seg.Count);

                    // Convert the user points to XY space, relative to ROI
                    List<PointI> locs = new List<PointI>(seg.Count);
                    foreach (vector uv in seg) {
                        // User points are converted to full-image pixels and then shifted by the
                        // ROI origin. For example, u 0.5 on a 200-pixel width gives 99.5, which
                        // rounds to 100, and minus Left 40 gives 60.
                        PointI p = new PointI(UV2XY(uv.x, rawImage.Width) - croppingROI.Left,
                            UV2XY(uv.y, rawImage.Height) - croppingROI.Top);
                        locs.Add(p);
                    }

                    // Resample the points
                    List<PointI> unsnappedLocs = Fitting.ResamplePoints(locs,
                        settings.EdgeCleaning.EdgeSeedResampleDistance, false);
                    // Stroke points are spaced by EdgeCleaning.EdgeSeedResampleDistance before
                    // snapping; the same setting resamples the merged outline further down.
                    Logger.DebugFormat("user segment resampled to {0} points", unsnappedLocs.Count);

                    // Apply same snapping process as is used on convex hull
                    EdgeSnap.SnapToEdge(woundMaskImage, unsnappedLocs, settings.BoundaryRefining,
                        out List<PointI> snappedLocs, out List<PointI> resampledSegment, false);
                    // The out variable snappedLocs is a new local that hides the field, so the
                    // stored Snapped outline keeps its ProcessInitial points.
                    Logger.DebugFormat("snapping user segment, resulting {0} points", snappedLocs.Count);

                    // Smooth the locations
                    List<vector> filteredLocs = Silhouette.Processing.Filter.Filter2D.Smooth(snappedLocs,
                        settings.EdgeSimplification.FilterLength, settings.EdgeSimplification.FilterOrder, false);
                    Logger.DebugFormat("Segment smoothed using filter length {0}, order {1}", settings.EdgeSimplification.FilterLength, settings.EdgeSimplification.FilterOrder);

                    // Simplify the locations
                    List<vector> reducedLocs = Silhouette.Processing.Filter.Filter2D.PointReduction(filteredLocs, settings.EdgeSimplification.Tolerance);
                    Logger.DebugFormat("Segment simplified using tolerance {0}, point count original {1}, reduced {2}",
                        settings.EdgeSimplification.Tolerance, filteredLocs.Count, reducedLocs.Count);
                    List<PointI> finalLocs = new List<PointI>();
                    foreach (vector p in reducedLocs) {
                        PointI p2 = new PointI(Convert.ToInt32(Math.Round(p.x)), Convert.ToInt32(Math.Round(p.y)));
                        // Uses the same rounding and ROI clamping as the initial outline, so
                        // merged points stay inside the ROI.
                        p2.X = Math.Min(p2.X, croppingROI.Width - 1);
                        p2.X = Math.Max(p2.X, 0);
                        p2.Y = Math.Min(p2.Y, croppingROI.Height - 1);
                        p2.Y = Math.Max(p2.Y, 0);
                        finalLocs.Add(p2);
                    }

                    // Merge the points into the existing locations
                    userAssistedLocs = OutlineEditing.MergeSegment(userAssistedLocs, finalLocs);
                    Logger.DebugFormat("merging user segment, new outline {0} points", userAssistedLocs.Count);
                }

                // This local resampledLocs hides the field, so GetOutline(Outline.Resampled) keeps
                // returning the initial resampling.
                List<PointI> resampledLocs = Fitting.ResamplePoints(userAssistedLocs,
                    settings.EdgeCleaning.EdgeSeedResampleDistance, false);
                // Confidence is scored against woundMaskImage, the mask the segments were snapped
                // to. The log below prints NaN for each part when no result is returned.
                RefinedConfidence = OutlineConfidence.CalculateConfidence(userAssistedLocs, resampledLocs,
                    woundMaskImage, settings.OutlineConfidence);
                Logger.DebugFormat("resampling new outline, result {0} points", resampledLocs.Count);
                Logger.DebugFormat("  snap: {0}, distance: {1}, total: {2}",
                    RefinedConfidence == null ? double.NaN : RefinedConfidence.ConfidenceSnap,
                    RefinedConfidence == null ? double.NaN : RefinedConfidence.ConfidenceDistance,
                    RefinedConfidence == null ? double.NaN : RefinedConfidence.ConfidenceTotal);

                // Status is derived from confidence in the same way as in ProcessInitial.
                status = DFUStatus.ConfidenceToStatus(RefinedConfidence);
            }
            Logger.InfoFormat("DFU iterative processing complete: {0}", status.ToString());
            // Every call, including one without edits, adds an entry to the history.
            IterativeStatus.Add(status);
            return status;
        }

        // Clear all processing results, cropping and user edits
        private void ResetProcessing()
        {
            // Cropping vertices, the UV box, user strokes and every derived result return to their
            // initial state. Collections are replaced with new instances rather than cleared.
            normGreen = null;
            woundMaskImage = null;
            woundMaskCleanedImage = null;
            InitialStatus = DFUStatus.ProcessingStatus.Unprocessed;
            IterativeStatus = new List<DFUStatus.ProcessingStatus>();
            RefinedConfidence = null;
            exclusionMask = null;
            CroppingUV = new List<vector>();
            // A new two-element array of default values, which GenerateClippingMask fills in
            // place.
            CroppingUVBoundingBox = new vector[2];
            croppingMask = null;
            croppingROI = new RectI();
            ROIStats = null;
            UserSegmentUV = new List<List<vector>>();
            WoundMaskCleaned = null;
            convexHullLocs = null;
            snappedLocs = null;
            smoothedLocs = null;
            resampledLocs = null;
            userAssistedLocs = null;
        }

        private void DebugSaveCSV(bool enabled, string filename, GeneralMatrix im)
        {
            // Writes one matrix row per line with comma-separated values, replacing any existing
            // file; nothing is written when disabled.
            if (enabled) {
                using (StreamWriter sw = new StreamWriter(filename)) {
                    for (int j = 0; j < im.RowDimension; ++j) {
                        for (int i = 0; i < im.ColumnDimension; ++i) {
                            sw.Write(im.GetElement(j, i));
                            if (i < im.ColumnDimension - 1) {
                                sw.Write(',');
                            }
                        }
                        sw.WriteLine();
                    }
                    Logger.DebugFormat("Saved debug matrix: {0}", filename);
                }
            }
        }

        private void DebugSaveCSV(bool enabled, string filename, int[] array)
        {
            if (enabled) {
                using (StreamWriter sw = new StreamWriter(filename)) {
                    // The whole array goes on a single comma-separated line.
                    for (int i = 0; i < array.Length; ++i) {
                        sw.Write(array[i]);
                        if (i < array.Length - 1) {
                            sw.Write(',');
                        }
                    }
                    sw.WriteLine();
                    Logger.DebugFormat("Saved debug vector: {0}", filename);
                }
            }
        }

        private void DebugSaveLocs(bool enabled, string filename, List<PointI> locs)
        {
            if (enabled) {
                using (StreamWriter sw = new StreamWriter(filename)) {
                    foreach (PointI p in locs) {
                        sw.WriteLine("{0},{1}", p.X, p.Y);
                    }
                    Logger.DebugFormat("Saved debug locations: {0}", filename);
                }
            }
        }

        private void DebugSaveLocs(bool enabled, string filename, List<vector> locs)
        {
            if (enabled) {
                using (StreamWriter sw = new StreamWriter(filename)) {
                    foreach (vector p in locs) {
                        // Points with a dimension other than 1, 2 or 3 produce no line.
                        if (p.dim == 1) {
                            sw.WriteLine("{0}", p.x);
                        } else if (p.dim == 2) {
                            sw.WriteLine("{0},{1}", p.x, p.y);
                        } else if (p.dim ==3 ) {
                            sw.WriteLine("{0},{1},{2}", p.x, p.y, p.z);
                        }
                    }
                    Logger.DebugFormat("Saved debug locations: {0}", filename);
                }
            }
        }

        private void DebugSaveLocsD(bool enabled, string filename, double[] locsX, double[] locsY)
        {
            if (enabled) {
                using (StreamWriter sw = new StreamWriter(filename)) {
                    // locsX sets the row count, so locsY must be at least as long.
                    for (int i = 0; i < locsX.Length; ++i) {
                        sw.WriteLine("{0},{1}", locsX[i], locsY[i]);
                    }
                    Logger.DebugFormat("Saved debug locations: {0}", filename);
                }
            }
        }

        private void DebugSaveImage(bool enabled, string filename, GeneralMatrix im, double normMax = Double.NaN)
        {
            if (enabled) {
                Logger.DebugFormat("Saving of debug images not implemented: {0}", filename);
            }
        }

        /// <summary>
        /// ConvertedColour returns normGreen, EdgeMask the thresholded mask and EdgeMaskCleaned the
        /// cleaned mask.
        /// </summary>
        public enum IntermediateImage { CroppingMask, ConvertedColour, EdgeMask, EdgeMaskCleaned }

        /// <summary>
        /// Filled is the name the API gives the finished outline: the smoothed one.
        /// </summary>
        public enum Outline { Clipping, ConvexHull, Snapped, Smoothed, Resampled, UserAssisted, Filled = Smoothed }

        // Boundary detection diagnostic container, internal debugging only
        private class DebugHistogram
        {
            /// <summary>
            /// One counter per bin. Counts accumulate over repeated Populate calls because the
            /// array is created only in the constructor.
            /// </summary>
            public int[] Values { get; private set; }
            private double min, max;

            public DebugHistogram(double min, double max, int bins)
            {
                this.min = min;
                this.max = max;
                Values = new int[bins];
            }

            public void Populate(GeneralMatrix image, GeneralMatrix mask)
            {
                // Bins have equal width, (max - min) / bins. Convert.ToInt32 rounds to the nearest
                // bin index rather than truncating: with min 0, max 1 and 10 bins, pixel 0.26
                // gives 2.6 and is counted in bin 3.
                double binSize = (this.max - this.min) / Values.Length;
                for (int j = 0; j < image.RowDimension; ++j) {
                    for (int i = 0; i < image.ColumnDimension; ++i) {
                        // Only pixels where the mask is positive are counted, and the mask is
                        // indexed with the image's dimensions.
                        if (mask.GetElement(j, i) > 0.0) {
                            double pixel = image.GetElement(j, i);
                            int bin = Convert.ToInt32((pixel - this.min) / binSize);
                            // Values below min or above max are clamped into the first or last
                            // bin.
                            bin = Math.Min(bin, Values.Length - 1);
                            bin = Math.Max(bin, 0);
                            Values[bin]++;
                        }
                    }
                }
            }
        }
    }
}
