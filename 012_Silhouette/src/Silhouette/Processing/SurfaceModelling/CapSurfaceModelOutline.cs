/*
 * Carries the measurements made for one outline, with their per-boundary errors, and adds helpers
 * that reduce a set of results to a single error flag or to one chosen error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galtetec.Geometry;
using Silhouette.Processing.DepthProcessing;
using Silhouette.Processing.ScanDataRecord;

namespace Silhouette.Processing.SurfaceModelling
{
    public class OutlineMeasurementResult
    {
        public bool HasError
        {
            get
            {
                // A null Errors array counts as no error, and None entries never count as errors.
                return this.Errors != null && this.Errors.Any(x => x != BoundaryError.None);
            }
        }

        public BoundaryError[] Errors { get; set; }
        public bool IsIsland { get; set; }
        public double? Area { get; set; }
        public double? MaxDepth { get; set; }
        public double? MeanDepth { get; set; }
        public double? Volume { get; set; }
        public double? Perimeter { get; set; }
        public double? LengthAxisLength { get; set; }
        public vector[] LengthAxisLocation { get; set; }
        public double? WidthAxisLength { get; set; }
        public vector[] WidthAxisLocation { get; set; }
        public Galtetec.Geometry.polygon.ExtentMethod? AxisExtentMethod { get; set; }
    }

    public static class OutlineMeasurementResultExtensions
    {
        /// <summary>
        /// A null sequence reports no error instead of throwing.
        /// </summary>
        public static bool HasError(this IEnumerable<OutlineMeasurementResult> results)
        {
            if (results == null)
            {
                return false;
            }

            return results.Any(x => x.HasError);
        }

        /// <summary>
        /// WoundAreaIncreased takes precedence over every other error; otherwise the error with the
        /// lowest enum value is returned.
        /// </summary>
        public static BoundaryError MostImportantError(this IEnumerable<OutlineMeasurementResult> results)
        {
            if (results == null)
            {
                return BoundaryError.None;
            }

            // The HasError filter also drops results whose Errors array is null, so SelectMany
            // never reaches a null array.
            List<BoundaryError> allErrors = results
                .Where(x => x.HasError)
                .SelectMany(result => result.Errors)
                .Where(error => error != BoundaryError.None)
                .ToList();
            if (allErrors.Count == 0)
            {
                return BoundaryError.None;
            }

            if (allErrors.Contains(BoundaryError.WoundAreaIncreased))
            {
                return BoundaryError.WoundAreaIncreased;
            }

            // Sort orders by underlying enum value, so for errors valued 3 and 1, 1 is returned.
            allErrors.Sort();
            return allErrors.First();
        }
    }
}
