/*
 * Locates a single, roughly circular bright marker in an RGB image. It reports the marker's
 * centre, size and major axis, and gives its hull outline in coordinates scaled to the image size.
 * LocateFiducial first turns the image into one weighted colour channel with
 * RGB2FiducialGreenSingleChannel and finds candidate blobs above a global threshold. It then
 * re-thresholds each candidate inside its own bounding box, raising the threshold further when the
 * candidate's pixel values are skewed. Finally it walks the survivors from smallest to largest
 * area and keeps the first whose pixels densely fill their convex hull. Every failure path returns
 * the private-constructor value, whose Area of -1 makes Valid false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Drawing;
using Galtetec.ImageProcessing;
using Galtetec.Geometry;
using Loyc.Collections;
using Loyc.Geometry;
using Newtonsoft.Json;
using log4net;
using PixelArray = Galtetec.ImageProcessing.PixelArray;
using polygon = Galtetec.Geometry.polygon;
using Blob = Galtetec.ImageProcessing.Blobs.Blob;
using Silhouette.Processing.ImageFilter;

namespace Silhouette.Processing.ImageProcessing
{
    public class Fiducial
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Fiducial));
        /// <summary>
        /// A plain pair of public, mutable fields. Where this file fills it from pixels, X holds
        /// the column (horizontal) value and Y holds the row value.
        /// </summary>
        public class Location<T>
        {
            public T X;
            public T Y;

            public Location(T x, T y)
            {
                X = x;
                Y = y;
            }
        }

        /// <summary>
        /// Taken from the chosen blob's u and v as they are, unlike Edge1, Edge2 and Outline, which
        /// are divided by the image size. It is NaN on a failed result.
        /// </summary>
        public Location<double> Center { get; private set; }

        [JsonProperty]
        public double MajorAxis { get; private set; }

        [JsonProperty]
        public double Width { get; private set; }

        [JsonProperty]
        public double Height { get; private set; }

        [JsonProperty]
        public double Area { get; private set; }

        /// <summary>
        /// One end of the hull's longest axis, stored as the pixel centre divided by the image
        /// width and height.
        /// </summary>
        public Location<double> Edge1 { get; private set; }

        [JsonIgnore]
        public vector Edge1UV { get { return new vector(Edge1.X, Edge1.Y); } }
        public Location<double> Edge2 { get; private set; }

        [JsonIgnore]
        public vector Edge2UV { get { return new vector(Edge2.X, Edge2.Y); } }

        /// <summary>
        /// Convex hull vertices in the same scaled form as the edges. The private constructor
        /// leaves this null, so it is only set on a detected fiducial.
        /// </summary>
        [JsonProperty]
        public Location<double>[] Outline { get; private set; }

        /// <summary>
        /// Area is -1 from the private constructor and is only replaced by a blob's area on
        /// success, so this is the one success flag to test.
        /// </summary>
        [JsonIgnore]
        public bool Valid => Area > 0;

        /// <summary>
        /// The failure value: every numeric field is NaN and Area is -1. Every early return in
        /// LocateFiducial hands back this state.
        /// </summary>
        private Fiducial()
        {
            Center = new Location<double>(double.NaN, double.NaN);
            MajorAxis = double.NaN;
            Width = double.NaN;
            Height = double.NaN;
            Area = -1;
            Edge1 = new Location<double>(double.NaN, double.NaN);
            Edge2 = new Location<double>(double.NaN, double.NaN);
        }


        /// <summary>
        /// Wraps the bitmap in a PixelArray and delegates; a null Settings means the
        /// FiducialSettings defaults.
        /// </summary>
        public static Fiducial LocateFiducial(Bitmap Im, FiducialSettings Settings = null)
        {
            return LocateFiducial(new PixelArray(Im), Settings);
        }

        public static Fiducial LocateFiducial(PixelArray Im, FiducialSettings Settings = null)
        {
            var TotalTimer = new Stopwatch();
            TotalTimer.Start();
            // Default settings are created here and then validated like supplied ones, so bad
            // custom values end the search before any pixel work.
            if (Settings == null) Settings = new FiducialSettings();

            if (!Settings.Valid)
            {
                Log.Warn("Fiducial detection called with invalid settings");
                return new Fiducial();
            }

            // simplist approach: take the green channel, adjusted by the red/blue difference
            DotNetMatrix.GeneralMatrix GreenMatrix = RGB2FiducialGreenSingleChannel(Im, true);

            // Find a max threshold and desired relative diameter (fraction of image size) to 
            // guide initial blob size selection
            var pixelDiamLimits = Settings.DiameterPixelLimits(Math.Max(Im.Width, Im.Height));
            // The diameter limits scale with the longer image side. With the defaults and a
            // 2000-pixel side they come to 25 and 471 pixels.
            var minI = pixelDiamLimits.Item1;
            var maxI = pixelDiamLimits.Item2;
            // The global threshold is a fixed fraction of the channel maximum: with the default
            // factor of 3 and a maximum of 0.9 it is 0.3. It is also the floor for every
            // per-candidate threshold below.
            var thresholdG = GreenMatrix.Max / Settings.InitialThresholdFactor;

            // find all the reasonable blobs above an initial low threshold
            var validBlobSizes = Blobs.FindAllBlobs(GreenMatrix, null, minI, maxI, Settings.MaxSkew, 5, thresholdG);

            // if none, fail elegantly here
            if (validBlobSizes == null || validBlobSizes.Count == 0)
            {
                Log.Warn("Fiducial initial detection found zero near circular blobs");
                return new Fiducial();
            }

            var qualifiedBlobs = new List<Blob>();
            Log.Debug($"Blob detection candidates found: {validBlobSizes.Count}");


            // for each blob found above the threshold, find the brightest ish
            // blob within the initial blobs bounding box
            for (int validBlobSizeIndex = 0; validBlobSizeIndex < validBlobSizes.Count; validBlobSizeIndex++)
            {
                Log.Debug($"Assessing blob candidate {validBlobSizeIndex}: {validBlobSizes[validBlobSizeIndex].width} x {validBlobSizes[validBlobSizeIndex].height}");
                var bbox = validBlobSizes[validBlobSizeIndex].BoundingBox;
                // Candidates whose bounding box reaches the first or last row or column are
                // dropped before any further thresholding.
                if (bbox.MinM == 0 || bbox.MaxM == Im.Height - 1 || bbox.MinN == 0 || bbox.MaxN == Im.Width - 1)
                {
                    Log.Debug($"Candidate {validBlobSizeIndex} touches edge of image, rejecting");
                    continue;
                }
                // Otsu's threshold is computed over this candidate's bounding box only and is
                // never allowed below the global threshold.
                var thresholdOtsu = Math.Max(thresholdG, Filter2D.OtsuThreshold(GreenMatrix, null, bbox));

                // A mask the size of the whole image that is true only inside the bounding box; it
                // marks the area FindAndAssessBiggestBlob may search.
                var bboxMask = new bool[GreenMatrix.RowDimension, GreenMatrix.ColumnDimension];
                for (int r = bbox.MinM; r <= bbox.MaxM; r++)
                {
                    for (int c = bbox.MinN; c <= bbox.MaxN; c++)
                    {
                        bboxMask[r, c] = true;
                    }
                }

                // Re-finds the largest blob at the local threshold and checks it against the
                // diameter, shape-skew and compactness limits. An empty result drops the
                // candidate.
                var detectedBlob = Blobs.FindAndAssessBiggestBlob(
                    GreenMatrix,
                    bboxMask,
                    thresholdOtsu,
                    pixelDiamLimits,
                    Settings.MaxSkew,
                    Settings.CompactnessLimits,
                    bbox
                    );
                Log.Debug($"Candidate {validBlobSizeIndex}, with initial threshold {thresholdOtsu}, valid shape/size/compactness: {detectedBlob.HasValue}");
                if (!detectedBlob.HasValue)
                    continue;

                // The intensities of the blob's own pixels (mask entries equal to its index)
                // inside the box, used for the skewness test.
                var pixelCloud = GreenMatrix.GetElements(detectedBlob.Value.BlobMask, detectedBlob.Value.BlobMaskIndex, bbox);
                var skew = Statistics.PearsonsSecondCoefficientSkewness(pixelCloud);

                // A blob whose intensity skew magnitude is under MaxPixelSkew (0.8 by default) is
                // accepted at the Otsu threshold. Otherwise the threshold is raised below.
                Log.Debug($"Candidate {validBlobSizeIndex}, pixel count {pixelCloud.Count()}, skew {skew}");
                // calculate whether the pixel pddf is sufficiently unskewed
                if (Math.Abs(skew) < Settings.MaxPixelSkew)
                {
                    //Blob shape abd size are already acceptable. Now also check pixel pdf is acceptable...
                    qualifiedBlobs.Add(detectedBlob.Value);
                    continue;
                }

                Log.Debug($"Candidate {validBlobSizeIndex} requires refinement, skew abs({skew}) > max {Settings.MaxPixelSkew}");
                // repeatedly change the threshold upward looking for a step wise increase in pixel counts indicative of the main cluster
                var orderedPixels = pixelCloud.Distinct().OrderBy(p => p).ToArray();
                var sequentialDifferences = new double[orderedPixels.Length - 1];
                for (int pixelIndex = 0; pixelIndex < sequentialDifferences.Length; pixelIndex++)
                {
                    sequentialDifferences[pixelIndex] = orderedPixels[pixelIndex + 1] - orderedPixels[pixelIndex];
                }

                // a set of thresholds that removes smaller clusters of pixels higher intensity 
                List<double> jumpThresholds = new List<double>();
                // A gap counts as a jump when it exceeds a fifth of the largest gap, and the value
                // just above it becomes a candidate threshold. For example, values 10, 11, 12, 30,
                // 31 give gaps 1, 1, 18, 1; the cut-off is 3.6, so only 30 is kept. A single
                // distinct value gives no gaps and no thresholds.
                if (sequentialDifferences.Any())
                {
                    double distanceThreshold = sequentialDifferences.Max() / 5.0;
                    for (int pixelIndex = 0; pixelIndex < sequentialDifferences.Length; pixelIndex++)
                    {
                        if (sequentialDifferences[pixelIndex] > distanceThreshold)
                            jumpThresholds.Add(orderedPixels[pixelIndex + 1]);
                    }
                }

                // limit the number of pixels being permitted to be removed to remove the groundplane
                var maxPixelRemovalLimit = Math.Max(validBlobSizes[validBlobSizeIndex].width, validBlobSizes[validBlobSizeIndex].height) * Math.PI / 2.0;
                // Starts from the Otsu threshold, which is kept when there are no jumps or when
                // the first jump already removes too many pixels. The limit is the larger blob
                // side times π/2, so a 20 by 16 candidate may lose at most about 31.4 pixels.
                var goodThreshold = thresholdOtsu;

                // Thresholds rise, so the removed count never shrinks; the loop stops at the first
                // threshold over the limit and keeps the last one under it. Pixels equal to a
                // threshold count as removed. The per-step skew is only logged and does not steer
                // the choice.
                for (int i=0; i< jumpThresholds.Count;i++)
                {
                    var retainedPixels = pixelCloud.Where(p => p > jumpThresholds[i]).ToArray();
                    var removedPixelCount = pixelCloud.Count() - retainedPixels.Length;
                    if (removedPixelCount > maxPixelRemovalLimit)
                    {
                        Log.Debug($"Candidate {validBlobSizeIndex}, pixel removal limit hit: removed {removedPixelCount} > limit {maxPixelRemovalLimit}");
                        break;
                    }
                    goodThreshold = jumpThresholds[i];
                    var candidateSKew = Statistics.PearsonsSecondCoefficientSkewness(retainedPixels);
                    Log.Debug($"Candidate {validBlobSizeIndex}, threshold refined to {goodThreshold}, pixels removed {removedPixelCount} remaining {retainedPixels.Length}, skew {candidateSKew}");
                }
                // Reassesses the candidate at the refined threshold with the same limits. If it no
                // longer qualifies it is dropped rather than falling back to the Otsu result.
                var updatedBlob = Blobs.FindAndAssessBiggestBlob(
                    GreenMatrix,
                    bboxMask,
                    goodThreshold,
                    pixelDiamLimits,
                    Settings.MaxSkew,
                    Settings.CompactnessLimits,
                    bbox
                    );

                if (updatedBlob.HasValue)
                {
                    Log.Debug($"Candidate {validBlobSizeIndex} retained, using revised threshold {goodThreshold:0.000}, size: {updatedBlob?.width} x {updatedBlob?.height}, {updatedBlob?.area} pixels");
                    qualifiedBlobs.Add(updatedBlob.Value);
                }
            }

            Log.Debug($"Blob detection retained {qualifiedBlobs.Count} blobs");
            if (qualifiedBlobs.Count == 0)
            {
                Log.Warn("Fiducial detection found zero blobs meeting the acceptance criteria");
                return new Fiducial();
            }

            // The blobs are checked in order of increasing area.
            qualifiedBlobs = qualifiedBlobs.OrderBy(b => b.area).ToList();

            // Starts as the failure value and stays that way if no blob passes the density test.
            var fiducial = new Fiducial();

            int bi = 0;

            // take the first qualified blob whose pixels fill enough of its convex hull
            while(bi < qualifiedBlobs.Count)
            {
                // Boundary pixels in (column, row) order as hull input, plus the blob's total
                // pixel count; both are rebuilt for each blob tried.
                var hullVerticesUV = new List<Loyc.Geometry.Point<int>>();
                int blobPixelCount = 0;

                // For efficiency, only search the bounding box of this blob for pixels in it
                var bb = qualifiedBlobs[bi].BoundingBox;

                for (int m = bb.MinM; m <= bb.MaxM; m++)
                {
                    for (int n = bb.MinN; n <= bb.MaxN; n++) // loop over all pixels, 
                    {
                        // A pixel belongs to the blob when its mask entry equals this blob's
                        // index, so pixels of other blobs in the same box are skipped.
                        if (qualifiedBlobs[bi].BlobMask.GetElement(m, n) != qualifiedBlobs[bi].BlobMaskIndex)
                            continue;

                        blobPixelCount += 1;
                        // Only the four diagonal neighbours are checked. A pixel whose diagonals
                        // all lie inside the blob is treated as interior even if a direct
                        // neighbour does not.
                        if (qualifiedBlobs[bi].BlobMask.GetElement(m - 1, n - 1) == qualifiedBlobs[bi].BlobMaskIndex &&
                            qualifiedBlobs[bi].BlobMask.GetElement(m - 1, n + 1) == qualifiedBlobs[bi].BlobMaskIndex &&
                            qualifiedBlobs[bi].BlobMask.GetElement(m + 1, n + 1) == qualifiedBlobs[bi].BlobMaskIndex &&
                            qualifiedBlobs[bi].BlobMask.GetElement(m + 1, n - 1) == qualifiedBlobs[bi].BlobMaskIndex)
                            continue;  // interior pixel, not needed for the hull

                        hullVerticesUV.Add(new Point<int>(n, m));
                    }
                }

                // The convex hull of the boundary pixels feeds both the polygon used for the
                // density test and the scaled Outline.
                var hull = Loyc.Geometry.PointMath.ComputeConvexHull(hullVerticesUV);
                Log.Debug($"Blob convex hull formed with {hull.Count} vertices");

                var outlinePoints = new List<Galtetec.Geometry.vector>();
                var outlinePercentage = new List<Fiducial.Location<double>>();
                foreach (Loyc.Geometry.Point<int> p in hull)
                {
                    outlinePoints.Add(new Galtetec.Geometry.vector(p.X, p.Y));
                    // Adds half a pixel to use the pixel centre before dividing by the image size,
                    // so column 99 of a 200-pixel-wide image becomes 0.4975.
                    double x = (Convert.ToDouble(p.X) + 0.5) / Im.Width;
                    double y = (Convert.ToDouble(p.Y) + 0.5) / Im.Height;
                    outlinePercentage.Add(new Location<double>(x, y));
                }

                var fiducialPoly = new polygon(outlinePoints);

                // Density is the pixel count over the hull area. With the default minimum of 0.9,
                // 290 pixels in a hull of area 300 give about 0.97 and pass. The int count is
                // divided by a double area, so this is not integer division.
                if (blobPixelCount / fiducialPoly.Area > Settings.MinPixelDensity) {
                    // Takes the first extent along the longest axis: its point and point plus ray
                    // are the axis ends, and their distance in pixels becomes MajorAxis.
                    var ExtentPts = fiducialPoly.Extent(polygon.ExtentMethod.LongestAxis);
                    vector p1 = ExtentPts[0].point;
                    vector p2 = ExtentPts[0].point + ExtentPts[0].ray;

                    fiducial = new Fiducial
                    {
                        Center = new Location<double>(qualifiedBlobs[bi].u, qualifiedBlobs[bi].v),
                        MajorAxis = (p2 - p1).Norm,
                        Width = qualifiedBlobs[bi].width,
                        Height = qualifiedBlobs[bi].height,
                        Area = qualifiedBlobs[bi].area,
                        Edge1 = new Location<double>((p1.x + 0.5) / Im.Width, (p1.y + 0.5) / Im.Height),
                        Edge2 = new Location<double>((p2.x + 0.5) / Im.Width, (p2.y + 0.5) / Im.Height),
                        Outline = outlinePercentage.ToArray()
                    };
                    // Blobs were sorted by ascending area, so the smallest passing blob wins and
                    // larger ones are never examined.
                    break;
                }
                bi += 1;
            }

            Log.Info($"Fiducial detection completed in {TotalTimer.ElapsedMilliseconds}ms, detected: {fiducial.Valid}");
            if (fiducial.Valid)
            {
                Log.Debug($"Fiducial area {fiducial.Area}, dimensions {fiducial.Width} x {fiducial.Height}, major axis length {fiducial.MajorAxis}");
            }
            return fiducial;
        }

        /// <summary>
        /// Thresholds the channel at the same fraction of its maximum as LocateFiducial's first
        /// step, but builds it without the useDrAndDb term, so the values and threshold differ.
        /// Returns null for a null or empty image or for invalid settings.
        /// </summary>
        public static DotNetMatrix.GeneralMatrix LocateFiducialCandidatePixels(PixelArray im, FiducialSettings settings = null)
        {
            if (im == null || im.Width <= 0 || im.Height <= 0)
            {
                Log.Warn("Fiducial candidate pixel detection called with invalid image");
                return null;
            }

            if (settings == null) settings = new FiducialSettings();

            if (!settings.Valid)
            {
                Log.Warn("Fiducial candidate pixel detection called with invalid settings");
                return null;
            }

            DotNetMatrix.GeneralMatrix greenMatrix = RGB2FiducialGreenSingleChannel(im);
            double threshold = greenMatrix.Max / settings.InitialThresholdFactor;
            // Uses the matrix type's comparison operator against a scalar to build the result
            // matrix.
            return greenMatrix > threshold;
        }

        /// <summary>
        /// Builds a Height by Width matrix whose row m and column n match the pixel row and column,
        /// using fixed per-channel weights. With useDrAndDb the second weighted sum is subtracted
        /// from the first and the result is halved; without it the first sum is stored alone.
        /// </summary>
        public static unsafe DotNetMatrix.GeneralMatrix RGB2FiducialGreenSingleChannel(PixelArray Im, bool useDrAndDb = false)
        {
            var GreenChannel = new DotNetMatrix.GeneralMatrix(Im.Height, Im.Width);

            for (var m = 0; m < Im.Height; m++)
            {
                var pixelrow = Im[m];
                for (var n = 0; n < Im.Width; n++)
                {
                    double green = -0.005227450980392157 * pixelrow[n].r + 0.004376470588235294 * pixelrow[n].g + 0.0008509803921568627 * pixelrow[n].b;
                    double difference = useDrAndDb
                        ? -0.0017647058823529412 * pixelrow[n].r + -0.0034627450980392158 * pixelrow[n].g + 0.005227450980392157 * pixelrow[n].b
                        : 0d;

                    GreenChannel.SetElement(m, n, useDrAndDb ? (green - difference) / 2 : green);
                }
            }
            return GreenChannel;

        }


        /// <summary>
        /// Find the bounding box of all pixels greater than the given threshold.
        /// </summary>
        /// <param name="image">A real matrix to search.</param>
        /// <param name="threshold">The threshold; search will look for elements >= this value</param>
        /// <returns></returns>
        private static DotNetMatrix.BoundingBox FindROIAboveThreshold(DotNetMatrix.GeneralMatrix image, double threshold)
        {
            // The sentinels start out of range so the first matching element sets all four bounds;
            // x tracks columns and y tracks rows.
            int xMin = int.MaxValue, xMax = int.MinValue;
            int yMin = int.MaxValue, yMax = int.MinValue;

            int iGreater = 0;

            for (int i = 0; i < image.RowDimension; i++)
            {
                for (int j = 0; j < image.ColumnDimension; j++)
                {
                    if (image.GetElement(i, j) >= threshold)
                    {
                        xMin = Math.Min(xMin, j);
                        xMax = Math.Max(xMax, j);
                        yMin = Math.Min(yMin, i);
                        yMax = Math.Max(yMax, i);
                        iGreater++;
                    }
                }
            }

            if (iGreater > 0)
            {
                // Row bounds are passed first, then column bounds, each spanning the matching
                // elements inclusively.
                return new DotNetMatrix.BoundingBox(yMin, yMax, xMin, xMax);
            }

            // When no element is at or above the threshold, the default bounding box is returned.
            return new DotNetMatrix.BoundingBox();
        }
    }
}
