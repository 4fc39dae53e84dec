/*
 * Turns a raw edge mask into a cleaned mask and a closed outline fitted to it.
 * CleanMaskAndSnapOutline splits the mask into blobs and then tries the enabled blob-selection
 * strategies in a fixed order. Each strategy builds a mask from its chosen blobs, seeds an outline
 * with a convex hull, snaps that outline to the mask with EdgeSnap.SnapToEdge and scores it with
 * CalculateConfidence. The first strategy whose score passes its test is returned; if none passes,
 * the one with the lowest total confidence value is picked. Each attempt is packaged as a
 * CleaningResult.
 */
using Galtetec.ImageProcessing;
using DotNetMatrix;
using Silhouette.Processing.BoundaryDetection.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using static Galtetec.ImageProcessing.Blobs;
using static Silhouette.Processing.BoundaryDetection.OutlineConfidence;

namespace Silhouette.Processing.BoundaryDetection
{
    public static class Cleaning
    {
        /// <summary>
        /// Shared class logger; every diagnostic in this class is written at debug level, so these
        /// messages cost nothing unless debug logging is on.
        /// </summary>
        private static readonly ILog Log = LogProvider.GetCurrentClassLogger();

        #region Structs, enums
        /// <summary>
        /// Records which blob-selection strategy produced a CleaningResult; zero is Unknown, so a
        /// result whose Technique was never set reads as Unknown.
        /// </summary>
        public enum CleaningTechnique
        {
            Unknown = 0,
            LargestBlob = 1,
            AllBlobs = 2,
            NoiseBlobsRemoved = 3,
            MajorityBlobs = 4,
        }

        /// <summary>
        /// Gives the human-readable label used in the debug log; because default shares its branch
        /// with Unknown, any value outside the enum also yields "Unknown".
        /// </summary>
        public static string CleaningTechniqueString(CleaningTechnique technique)
        {
            string techniqueString = string.Empty;
            switch (technique)
            {
                case CleaningTechnique.LargestBlob:
                    techniqueString = "Largest Blob";
                    break;
                case CleaningTechnique.AllBlobs:
                    techniqueString = "All Blobs";
                    break;
                case CleaningTechnique.NoiseBlobsRemoved:
                    techniqueString = "5% Noise Removed";
                    break;
                case CleaningTechnique.MajorityBlobs:
                    techniqueString = "Majority of Blobs";
                    break;
                default:
                case CleaningTechnique.Unknown:
                    techniqueString = "Unknown";
                    break;
            }

            return techniqueString;
        }


        /// <summary>
        /// Tuning values for the strategies in CleanMaskAndSnapOutline; snapping itself is driven
        /// by the separate EdgeSnap.BoundaryRefiningSettings argument.
        /// </summary>
        public class CleaningSettings
        {
            public int SnapIterations { get; set; }
            public int SnapDistance { get; set; }
            
            /// <summary>
            /// Whole-number percent of the total blob area; blobs are added largest first until
            /// their running area reaches it.
            /// </summary>
            public int MajorityPercentage { get; set; }   // if using the MajorPercentageEdges strategy
            /// <summary>
            /// Compared with the largest blob's share of the total blob area, rounded to a whole
            /// percent, before that blob alone may be accepted.
            /// </summary>
            public int LargestEdgePercentage { get; set; }   // if using the LargestEdge strategy
            /// <summary>
            /// Percent of the largest blob's area, so the noise threshold scales with the size of
            /// the main blob.
            /// </summary>
            public int SmallEdgePercentage { get; set; }  // for small edge removal
            public int SmallEdgeCap { get; set; }  // for small edge removal, but never exceed
            public int RetainEdgePercentage { get; set; }

            /// <summary>
            /// Passed as the last argument to Fitting.ConvexHull when the seed outline is built, in
            /// every strategy.
            /// </summary>
            public double EdgeSeedResampleDistance { get; set; }    // if using the ConvexHull strategy
        }

        /// <summary>
        /// One strategy's attempt: the masks it worked on, its confidence, how it split the blobs
        /// and the outlines it produced. The caller receives one of these, or null.
        /// </summary>
        public class CleaningResult
        {
            /// <summary>
            /// Set to the same raw mask for every strategy, so results can be compared against one
            /// common input.
            /// </summary>
            public GeneralMatrix UncleanedMask { get; set; }
            /// <summary>
            /// The mask that was actually snapped to; what it contains depends on Technique.
            /// </summary>
            public GeneralMatrix CleanedMask { get; set; }

            public CleaningTechnique Technique { get; set; }
            
            /// <summary>
            /// Lower ConfidenceTotal counts as better when no strategy passes and the fallback
            /// chooses among them.
            /// </summary>
            public OutlineConfidenceResults Confidence { get; set; }

            /// <summary>
            /// Together with BlobsExcluded this splits the full blob list; each strategy puts every
            /// blob in exactly one of the two.
            /// </summary>
            public List<Blob> BlobsRetained { get; set; }
            public List<Blob> BlobsExcluded { get; set; }

            /// <summary>
            /// Convex-hull seed before snapping; SnappedOutline holds the points from the last snap
            /// pass and ResampledOutline the resampling of those points.
            /// </summary>
            public List<PointI> SeedOutline { get; set; }
            public List<PointI> SnappedOutline { get; set; }
            public List<PointI> ResampledOutline { get; set; }
        }

        #endregion
        #region Cleaning

        /// <summary>
        /// Returns null when the raw mask has no blobs; otherwise it returns the passing or
        /// best-scoring strategy's result. The croppingMask is read only for the logged metrics.
        /// </summary>
        public static CleaningResult CleanMaskAndSnapOutline(GeneralMatrix woundMaskRaw, GeneralMatrix croppingMask, CleaningSettings cleaningSettings, EdgeSnap.BoundaryRefiningSettings snapSettings, OutlineConfidenceSettings confidenceSettings)
        {
            // Stays null on the empty-mask path; every other path assigns it before returning.
            CleaningResult cleaningResult = null;

            // Set by the first strategy that passes; every later strategy checks it and is skipped
            // once it is true.
            bool foundGoodSolution = false;

            // sorted in descending order
            List<Blob> allBlobs = Blobs.FindAllBlobs(woundMaskRaw);
            // Callers must handle a null result when the mask yields no blobs; the code after this
            // point indexes element 0 and divides by the total area.
            if (allBlobs.Count == 0)
            {
                return cleaningResult;
            }

            // Index 0 of this list is treated as the largest blob throughout, so the code depends
            // on FindAllBlobs returning blobs in descending size.
            List<Blob> sortedBlobArea = allBlobs;

            // This mask is the UncleanedMask of every result and the reference for scoring in
            // every strategy except largest-blob.
            GeneralMatrix raw = (GeneralMatrix)(sortedBlobArea[0].BlobMask.Clone());
            int largestBlobArea = sortedBlobArea[0].area;
            // The denominator for the largest-blob share and for the majority threshold.
            int totalBlobArea = sortedBlobArea.Sum(b => b.area);   // total of all blobs

            // Number of nonzero cropping pixels, used only in the edge density log line.
            int totalCroppingSize = Convert.ToInt32(croppingMask.Sum());

            // write out debugging information
            Log.DebugFormat("CLEANING METRICS");
            Log.DebugFormat("  1. Total Number of Mask pixels: {0}", croppingMask.Sum());
            // 100 * totalBlobArea is integer math, but dividing by a double makes the percentage a
            // real number before rounding.
            Log.DebugFormat("  2. Total Number of Edge (pixels): {0}, Edge Density Percentage {1}", totalBlobArea, Math.Round(100 * totalBlobArea / Convert.ToDouble(totalCroppingSize)));
            Log.DebugFormat("  3. Area of Largest Edge Piece: {0}, Percentage of total edge pixels {1}", largestBlobArea, Math.Round(100.0 * largestBlobArea / totalBlobArea));
            Log.DebugFormat("  4. Area of Smallest Edge Piece: {0}", sortedBlobArea.Min(b => b.area));
            Log.DebugFormat("  5. Total Number of Edge Pieces: {0}", sortedBlobArea.Count);
            Log.DebugFormat("  6. Mean Edge Size: {0}", sortedBlobArea.Average(b => b.area));
            // Uses the element at index Count/2 of the descending list; with 4 blobs of 50, 30, 20
            // and 10 it logs index 2, which is 20.
            Log.DebugFormat("  7. Median Edge Size: {0}", sortedBlobArea[sortedBlobArea.Count / 2].area);

            // Each stays null unless its strategy runs; the fallback block reads only those whose
            // flag is set.
            CleaningResult resultLargestBlob = null;
            CleaningResult resultAllBlobs = null;
            CleaningResult resultSmallBlobRemoved = null;
            CleaningResult resultMajorBlobs = null;

            // experimenting with speeding up by choosing just one method...
            bool useLargestBlob = false;
            bool useAllBlobs = false;
            bool useSmallBlobRemoved = false;
            // These flags decide which strategies run; as set, only the majority strategy does.
            bool useMajorBlobs = true;

            /// Strategy LargestEdge
            if (useLargestBlob && !foundGoodSolution)
            {
                Log.DebugFormat("Cleaning: Trying largest blob");
                Blob biggestBlob = sortedBlobArea[0];

                // Masks the blob matrix down to this blob's index alone.
                GeneralMatrix largestEdgeOnly = biggestBlob.BlobMask.Mask(biggestBlob.BlobMaskIndex);
                List<PointI> seedOutline = Fitting.ConvexHull(largestEdgeOnly, 1, cleaningSettings.EdgeSeedResampleDistance);

                List<PointI> snappedOutline;
                List<PointI> resampledOutline;
                // Repeatedly moves each outline point to the nearest nonzero mask pixel within the
                // snap distance, drops duplicates and resamples, for the configured number of
                // iterations.
                int iters = EdgeSnap.SnapToEdge(largestEdgeOnly, seedOutline, snapSettings, out snappedOutline, out resampledOutline);

                // see how close we came
                OutlineConfidenceResults checkOutlineLargestEdgeOnly = CalculateConfidence(snappedOutline, resampledOutline, largestEdgeOnly, confidenceSettings);
                // Only this strategy scores against its own single-blob mask; the other strategies
                // score against raw.
                Log.DebugFormat("  snap: {0} ({1}), distance: {2} ({3}), total {4} ({5})", checkOutlineLargestEdgeOnly.ConfidenceSnap, OutlineConfidenceResults.ScoreToString(checkOutlineLargestEdgeOnly.ScoreSnap), checkOutlineLargestEdgeOnly.ConfidenceDistance, OutlineConfidenceResults.ScoreToString(checkOutlineLargestEdgeOnly.ScoreDistance), checkOutlineLargestEdgeOnly.ConfidenceTotal, OutlineConfidenceResults.ScoreToString(checkOutlineLargestEdgeOnly.ScoreTotal));
                
                // is the largest edge piece dominant?
                double percentageLargest = Math.Round(100.0 * largestBlobArea / totalBlobArea);
                Log.DebugFormat("  largest blob portion: {0}%", percentageLargest );

                List<Blob> blobsRetained = new List<Blob>();
                blobsRetained.Add(biggestBlob);
                List<Blob> blobsRejected = new List<Blob>();
                // The rejected list is all blobs minus index 0, the one retained.
                blobsRejected.AddRange(sortedBlobArea);
                blobsRejected.RemoveAt(0);

                resultLargestBlob = new CleaningResult() { UncleanedMask = raw, CleanedMask = largestEdgeOnly, Technique = CleaningTechnique.LargestBlob, Confidence = checkOutlineLargestEdgeOnly, BlobsRetained = blobsRetained, BlobsExcluded = blobsRejected, SeedOutline = seedOutline, SnappedOutline = snappedOutline, ResampledOutline = resampledOutline };
                
                // Two conditions must both hold: the blob must be dominant enough, and its snap
                // confidence value must be at or below the high/medium threshold (lower is
                // better). The other strategies instead require a ScoreSnap of High.
                if (percentageLargest >= cleaningSettings.LargestEdgePercentage)
                {
                    // clean based on largest edge only
                    if (checkOutlineLargestEdgeOnly.ConfidenceSnap <= confidenceSettings.SnapThresholdHighMedium)
                    {
                        Log.DebugFormat("  -> outline good, keeping");
                        foundGoodSolution = true;
                        cleaningResult = resultLargestBlob;
                    }
                    else
                    {
                        Log.DebugFormat("  -> largest blob confidence not high enough");
                    }
                }
                else
                {
                    Log.DebugFormat("  -> largest blob not dominant enough");
                }
            }



            /// Strategy AllEdges
            if (useAllBlobs && !foundGoodSolution)
            {
                // Remove Nothing
                Log.DebugFormat("Cleaning: Trying all edges");
                // Thresholds the whole blob matrix of the first blob to nonzero, without selecting
                // by BlobMaskIndex, so every labelled pixel is kept.
                GeneralMatrix all = (GeneralMatrix)(sortedBlobArea[0].BlobMask.Clone()) > 0;

                List<PointI> seedOutline = Fitting.ConvexHull(all, 1, cleaningSettings.EdgeSeedResampleDistance);

                List<PointI> snappedOutline;
                List<PointI> resampledOutline;
                int iters = EdgeSnap.SnapToEdge(all, seedOutline, snapSettings, out snappedOutline, out resampledOutline);

                // see how close we came
                OutlineConfidenceResults checkOutlineAllEdges = CalculateConfidence(snappedOutline, resampledOutline, raw, confidenceSettings);
                Log.DebugFormat("  snap: {0} ({1}), distance: {2} ({3}), total {4} ({5})", checkOutlineAllEdges.ConfidenceSnap, OutlineConfidenceResults.ScoreToString(checkOutlineAllEdges.ScoreSnap), checkOutlineAllEdges.ConfidenceDistance, OutlineConfidenceResults.ScoreToString(checkOutlineAllEdges.ScoreDistance), checkOutlineAllEdges.ConfidenceTotal, OutlineConfidenceResults.ScoreToString(checkOutlineAllEdges.ScoreTotal));

                // Every blob is retained and none is excluded.
                resultAllBlobs = new CleaningResult() { UncleanedMask = raw, CleanedMask = all, Technique = CleaningTechnique.AllBlobs, Confidence = checkOutlineAllEdges, BlobsRetained = new List<Blob>(sortedBlobArea), BlobsExcluded = new List<Blob>(), SeedOutline = seedOutline, SnappedOutline = snappedOutline, ResampledOutline = resampledOutline };

                if (checkOutlineAllEdges.ScoreSnap == OutlineConfidenceResults.ScoreConfidence.High)
                {
                    Log.DebugFormat("  -> outline good, keeping");
                    foundGoodSolution = true;
                    cleaningResult = resultAllBlobs;
                }
                else
                {
                    Log.DebugFormat("  -> all blobs confidence not high enough");
                }
            }



            /// Strategy Edge noise removal/
            if (useSmallBlobRemoved && !foundGoodSolution)
            {
                Log.DebugFormat("Cleaning: Trying noise removal of 5%");
                // The threshold is the smaller of a percentage of the largest blob and the cap.
                // For example, a largest blob of 2000 at 5% gives 100, and a cap of 80 lowers it
                // to 80. Convert.ToInt32 then rounds to the nearest integer.
                int minblobSize = Convert.ToInt32( Math.Min(sortedBlobArea[0].area * cleaningSettings.SmallEdgePercentage / 100.0, cleaningSettings.SmallEdgeCap));
                // Starts as an all-zero matrix of the mask's size; kept blobs are added into it.
                GeneralMatrix noiseRemoved = new GeneralMatrix(sortedBlobArea[0].BlobMask.RowDimension, sortedBlobArea[0].BlobMask.ColumnDimension);

                List<Blob> blobsRetained = new List<Blob>();
                List<Blob> blobsRejected = new List<Blob>();

                foreach (Blob b in sortedBlobArea)
                {
                    // Blobs exactly at the threshold are kept.
                    if (b.area >= minblobSize)
                    {
                        blobsRetained.Add(b);
                        noiseRemoved += b.BlobMask.Mask(b.BlobMaskIndex);
                    }
                    else
                    {
                        blobsRejected.Add(b);
                    }
                }

                List<PointI> seedOutline = Fitting.ConvexHull(noiseRemoved, 1, cleaningSettings.EdgeSeedResampleDistance);

                List<PointI> snappedOutline;
                List<PointI> resampledOutline;
                int iters = EdgeSnap.SnapToEdge(noiseRemoved, seedOutline, snapSettings, out snappedOutline, out resampledOutline);

                // see how close we came
                OutlineConfidenceResults checkOutlineNoiseRemoved = CalculateConfidence(snappedOutline, resampledOutline, raw, confidenceSettings);
                Log.DebugFormat("  snap: {0} ({1}), distance: {2} ({3}), total {4} ({5})", checkOutlineNoiseRemoved.ConfidenceSnap, OutlineConfidenceResults.ScoreToString(checkOutlineNoiseRemoved.ScoreSnap), checkOutlineNoiseRemoved.ConfidenceDistance, OutlineConfidenceResults.ScoreToString(checkOutlineNoiseRemoved.ScoreDistance), checkOutlineNoiseRemoved.ConfidenceTotal, OutlineConfidenceResults.ScoreToString(checkOutlineNoiseRemoved.ScoreTotal));

                resultSmallBlobRemoved = new CleaningResult() { UncleanedMask = raw, CleanedMask = noiseRemoved, Technique = CleaningTechnique.NoiseBlobsRemoved, Confidence = checkOutlineNoiseRemoved, BlobsRetained = blobsRetained, BlobsExcluded = blobsRejected, SeedOutline = seedOutline, SnappedOutline = snappedOutline, ResampledOutline = resampledOutline };

                if (checkOutlineNoiseRemoved.ScoreSnap == OutlineConfidenceResults.ScoreConfidence.High)
                {
                    Log.DebugFormat("  -> outline good, keeping");
                    foundGoodSolution = true;
                    cleaningResult = resultSmallBlobRemoved;
                }
                else
                {
                    Log.DebugFormat("  -> noise removed blobs confidence not high enough");
                }
            }

            /// Strategy MajorEdgesOnly
            if (useMajorBlobs && !foundGoodSolution)
            {
                // Like the noise strategy, this starts from an empty matrix and adds selected
                // blobs.
                Log.DebugFormat("Cleaning: Trying majority of blobs, ({0} %)", cleaningSettings.MajorityPercentage);
                GeneralMatrix bigEdges = new GeneralMatrix(sortedBlobArea[0].BlobMask.RowDimension, sortedBlobArea[0].BlobMask.ColumnDimension);
                // Integer division. For example, a total of 1000 at 80% gives 800; a
                // MajorityPercentage of 0 gives 0, so no blob is added and bigEdges stays empty.
                int minEdgeBlobSize = totalBlobArea * cleaningSettings.MajorityPercentage / 100;
                List<Blob> blobsUsed = new List<Blob>();
                List<Blob> blobsRejected = new List<Blob>();
                int totalSize = 0;
                for (int i = 0; i < sortedBlobArea.Count; i++)
                {
                    // The blob that first carries the running total past the threshold is still
                    // included. For blobs 500, 250, 100, 50, the totals run 500, 750, 850, and the
                    // 50 is rejected. Because sizes descend, every blob after that point is
                    // rejected too.
                    if (totalSize < minEdgeBlobSize)
                    {
                        blobsUsed.Add(sortedBlobArea[i]);
                        totalSize += sortedBlobArea[i].area;
                        bigEdges += sortedBlobArea[i].BlobMask.Mask(sortedBlobArea[i].BlobMaskIndex);
                    }
                    else
                    {
                        blobsRejected.Add(sortedBlobArea[i]);
                    }
                }

                List<PointI> seedOutline = Fitting.ConvexHull(bigEdges, 1, cleaningSettings.EdgeSeedResampleDistance);

                List<PointI> snappedOutline;
                List<PointI> resampledOutline;
                int iters = EdgeSnap.SnapToEdge(bigEdges, seedOutline, snapSettings, out snappedOutline, out resampledOutline);

                // Logs how much of the total blob area the chosen blobs cover, as a percentage.
                Log.DebugFormat("  blobs used: {0} of {1}, area: {2} of {3} ({4}%)", blobsUsed.Count, sortedBlobArea.Count, totalSize, totalBlobArea, Convert.ToDouble(totalSize) / totalBlobArea * 100.0);

                // see how close we came
                OutlineConfidenceResults checkOutlineBigEdgesOnly = CalculateConfidence(snappedOutline, resampledOutline, raw, confidenceSettings);
                Log.DebugFormat("  snap: {0} ({1}), distance: {2} ({3}), total {4} ({5})", checkOutlineBigEdgesOnly.ConfidenceSnap, OutlineConfidenceResults.ScoreToString(checkOutlineBigEdgesOnly.ScoreSnap), checkOutlineBigEdgesOnly.ConfidenceDistance, OutlineConfidenceResults.ScoreToString(checkOutlineBigEdgesOnly.ScoreDistance), checkOutlineBigEdgesOnly.ConfidenceTotal, OutlineConfidenceResults.ScoreToString(checkOutlineBigEdgesOnly.ScoreTotal));

                resultMajorBlobs = new CleaningResult() { UncleanedMask = raw, CleanedMask = bigEdges, Technique = CleaningTechnique.MajorityBlobs, Confidence = checkOutlineBigEdgesOnly, BlobsRetained = blobsUsed, BlobsExcluded = blobsRejected, SeedOutline = seedOutline, SnappedOutline = snappedOutline, ResampledOutline = resampledOutline };

                // Only a High snap score is accepted; Medium or Low falls through to the fallback
                // choice.
                if (checkOutlineBigEdgesOnly.ScoreSnap == OutlineConfidenceResults.ScoreConfidence.High)
                {
                    Log.DebugFormat("  -> outline good, keeping");
                    foundGoodSolution = true;
                    cleaningResult = resultMajorBlobs;
                }
                else
                {
                    Log.DebugFormat("  -> big blobs confidence not high enough");
                }
            }

            /// Extremes... Choose by minimum total score
            if (!foundGoodSolution)
            {
                // Reaching this block means no strategy passed, so every enabled strategy ran and
                // its result is set.
                Log.DebugFormat("Cleaning: No great option, so choose the best option");

                if (useLargestBlob)
                {
                    Log.DebugFormat("  Largest blob confidence:     snap: {0}, distance: {1}, total: {2}",
                        resultLargestBlob.Confidence == null ? double.NaN : resultLargestBlob.Confidence.ConfidenceSnap,
                        resultLargestBlob.Confidence == null ? double.NaN : resultLargestBlob.Confidence.ConfidenceDistance,
                        resultLargestBlob.Confidence == null ? double.NaN : resultLargestBlob.Confidence.ConfidenceTotal);
                }
                if (useAllBlobs)
                {
                    Log.DebugFormat("  All blobs confidence:        snap: {0}, distance: {1}, total: {2}",
                        resultAllBlobs.Confidence == null ? double.NaN : resultAllBlobs.Confidence.ConfidenceSnap,
                        resultAllBlobs.Confidence == null ? double.NaN : resultAllBlobs.Confidence.ConfidenceDistance,
                        resultAllBlobs.Confidence == null ? double.NaN : resultAllBlobs.Confidence.ConfidenceTotal);
                }
                if (useSmallBlobRemoved)
                {
                    Log.DebugFormat("  5% noise removal confidence: snap: {0}, distance: {1}, total: {2}",
                        resultSmallBlobRemoved.Confidence == null ? double.NaN : resultSmallBlobRemoved.Confidence.ConfidenceSnap,
                        resultSmallBlobRemoved.Confidence == null ? double.NaN : resultSmallBlobRemoved.Confidence.ConfidenceDistance,
                        resultSmallBlobRemoved.Confidence == null ? double.NaN : resultSmallBlobRemoved.Confidence.ConfidenceTotal);
                }
                if (useMajorBlobs)
                {
                    Log.DebugFormat("  Majority confidence:         snap: {0}, distance: {1}, total: {2}",
                        resultMajorBlobs.Confidence == null ? double.NaN : resultMajorBlobs.Confidence.ConfidenceSnap,
                        resultMajorBlobs.Confidence == null ? double.NaN : resultMajorBlobs.Confidence.ConfidenceDistance,
                        resultMajorBlobs.Confidence == null ? double.NaN : resultMajorBlobs.Confidence.ConfidenceTotal);

                }

                // The slots follow the order largest, all, noise-removed, majority. Disabled
                // strategies, or results without a Confidence, get double.MaxValue so they can win
                // only if every slot holds it.
                double[] lowScore = new double[] {
                    useLargestBlob && resultLargestBlob.Confidence != null ? resultLargestBlob.Confidence.ConfidenceTotal : double.MaxValue ,
                    useAllBlobs && resultAllBlobs.Confidence != null ? resultAllBlobs.Confidence.ConfidenceTotal : double.MaxValue,
                    useSmallBlobRemoved && resultSmallBlobRemoved.Confidence != null ? resultSmallBlobRemoved.Confidence.ConfidenceTotal : double.MaxValue,
                    useMajorBlobs && resultMajorBlobs.Confidence != null ? resultMajorBlobs.Confidence.ConfidenceTotal : double.MaxValue,
                };

                // Lower ConfidenceTotal is better here.
                double minimum = lowScore.Min();

                Log.DebugFormat("  -> Minimum case: ");
                // Ties go to the earliest strategy in the slot order.
                if (lowScore[0] == minimum)
                {
                    cleaningResult = resultLargestBlob;
                }
                else if (lowScore[1] == minimum)
                {
                    cleaningResult = resultAllBlobs;
                }
                else if (lowScore[2] == minimum)
                {
                    cleaningResult = resultSmallBlobRemoved;
                }
                else if (lowScore[3] == minimum)
                {
                    cleaningResult = resultMajorBlobs;
                }
                else
                {
                    Log.DebugFormat("Something has gone wrong, minimum confidence case not found");
                }

                Log.DebugFormat(Cleaning.CleaningTechniqueString(cleaningResult.Technique));
            }

            // Logs the chosen technique and its three confidence values, with NaN when no
            // Confidence is attached.
            Log.DebugFormat("Cleaning: Final result using {0}", CleaningTechniqueString(cleaningResult.Technique));
            Log.DebugFormat("  snap: {0}, distance: {1}, total: {2}", cleaningResult.Confidence == null ? double.NaN : cleaningResult.Confidence.ConfidenceSnap, cleaningResult.Confidence == null ? double.NaN : cleaningResult.Confidence.ConfidenceDistance, cleaningResult.Confidence == null ? double.NaN : cleaningResult.Confidence.ConfidenceTotal);

            return cleaningResult;
        }

        public static CleaningResult SnapOutline(CleaningResult previousResult, OutlineConfidenceSettings confidenceSettings)
        {
            return null;
        }
        #endregion
    }
}
