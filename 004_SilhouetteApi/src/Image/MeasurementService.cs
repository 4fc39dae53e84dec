/*
 * Measures outline areas and depths and ruler lengths on one image and wraps them in an operation
 * result. Requests with nothing to measure, or with only a single pointless outline, are answered
 * with zeros without loading a model. Otherwise the factory supplies a model, outlines are
 * measured first using the organisation's extent method, and then each ruler is measured in order.
 * The first failure of any kind turns the whole response into a BadRequest, and partial results
 * are discarded.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Galtetec.Geometry;
using log4net;
using Silhouette.Api.Image.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.Processing;
using Silhouette.Processing.SurfaceModelling;
using Silhouette.Shared.Settings;

namespace Silhouette.Api.Image
{
    /// <summary>
    /// Handles measuring images
    /// </summary>
    public class MeasurementService : IMeasurementService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(MeasurementService));

        private readonly IMeasurementModelFactory measurementModelFactory;

        /// <summary>
        /// Initialises a new instance of the MeasurementService class
        /// </summary>
        /// <param name="measurementModelFactory">The factory used to create measurement models</param>
        public MeasurementService(IMeasurementModelFactory measurementModelFactory)
        {
            this.measurementModelFactory = measurementModelFactory ?? throw new ArgumentNullException(nameof(measurementModelFactory));
        }

        /// <inheritdoc />
        public IOperationResult<ImageMeasurementResult> MeasureImage(Guid imageId, OutlineDto[] outlines, RulerDto[] rulers)
        {
            // Null arrays become empty ones, so the Length checks and the loops below need no null
            // handling.
            outlines = outlines ?? Array.Empty<OutlineDto>();
            rulers = rulers ?? Array.Empty<RulerDto>();

            if (outlines.Length == 0 && rulers.Length == 0)
            {
                Log.DebugFormat("Image '{0}' has nothing to measure", imageId);
                // Returned before the factory is called, so an image that does not exist still
                // gives an empty success here.
                return OperationResult<ImageMeasurementResult>.Ok(new ImageMeasurementResult());
            }

            // A single outline whose points array is null or empty counts as a zero measurement,
            // matching how outlines without points are handled later.
            var isZeroMeasurement = outlines.Length == 1 && (outlines[0].Points?.Length ?? 0) == 0;
            // A lone zero measurement without rulers needs no model at all.
            if (isZeroMeasurement && rulers.Length == 0)
            {
                return OperationResult<ImageMeasurementResult>.Ok(
                    new ImageMeasurementResult(new[] { CreateZeroMeasurementOutlineResult() }, Array.Empty<double>()));
            }

            // Null covers a missing image, an unmeasurable format, or missing supporting data, and
            // each of these gives the same message.
            var model = measurementModelFactory.GetMeasurementModel(imageId);
            if (model is null)
            {
                return OperationResult<ImageMeasurementResult>.Error(OperationStatus.BadRequest, "Unable to measure image");
            }

            OutlineMeasurementResult[] outlineResults;
            if (isZeroMeasurement)
            {
                // Zero measurement with rulers: the model is loaded only for the rulers, and the
                // outline result is all zeros.
                outlineResults = new[] { CreateZeroMeasurementOutlineResult() };
            }
            else
            {
                var boundaries = CreateVectorListsFromOutlines(outlines);
                // Boundaries keep the input order, so each result lines up with the outline at the
                // same index.
                outlineResults = model.MeasureOutline(boundaries, (polygon.ExtentMethod)OrganisationSettings.Instance.ExtentMethod);
                if (outlineResults.HasError())
                {
                    // Only the single most important boundary error is turned into the user
                    // message.
                    var mostImportantError = outlineResults.MostImportantError();
                    Log.WarnFormat("Error measuring outline: {0}", mostImportantError);
                    return OperationResult<ImageMeasurementResult>.Error(
                        OperationStatus.BadRequest, MessageFromError(mostImportantError));
                }
            }

            var rulerResults = new List<double>();
            foreach (var ruler in rulers)
            {
                // Checked again here because the service can be called without the validator.
                if (ruler.Start is null || ruler.End is null)
                {
                    return OperationResult<ImageMeasurementResult>.Error(
                        OperationStatus.BadRequest, "Missing ruler points");
                }
                var start = ruler.Start.ToPointF();
                var end = ruler.End.ToPointF();
                var ruleResult = model.MeasureRuler(new vector(start.X, start.Y), new vector(end.X, end.Y));
                // Any ruler result that is not a double, such as null, fails the whole request.
                if (ruleResult is double ruleValue)
                {
                    rulerResults.Add(ruleValue);
                }
                else
                {
                    return OperationResult<ImageMeasurementResult>.Error(OperationStatus.BadRequest, "Image measurement error");
                }
            }

            return OperationResult<ImageMeasurementResult>.Ok(
                new ImageMeasurementResult(outlineResults, rulerResults.ToArray()));
        }

        private static List<vector>[] CreateVectorListsFromOutlines(IReadOnlyList<OutlineDto> outlines)
        {
            // The array has one slot per outline, so indices match the request.
            var vectorsLists = new List<vector>[outlines.Count];

            for (var i = 0; i < outlines.Count; i++)
            {
                var outline = outlines[i];
                if (outline.Points != null)
                {
                    vectorsLists[i] = outline.Points.ToPointF().ToList().ToVectorList();
                }
                else
                {
                    // An outline without points becomes an empty list so that the array indices
                    // still match the request.
                    vectorsLists[i] = new List<vector>();
                }
            }
            return vectorsLists;
        }

        private static string MessageFromError(BoundaryError error)
        {
            switch (error)
            {
                case BoundaryError.None:
                    // None maps to an empty message. The other named errors get specific text, and
                    // every unlisted error gets the generic message.
                    return string.Empty;

                case BoundaryError.SelfIntersection:
                    return "Outlines must not cross over themselves.";

                case BoundaryError.NeighbourIntersection:
                    return "Outlines must not cross over each other.";

                case BoundaryError.NestingLevelExceeded:
                    return "Islands must not lie within islands.";

                default:
                    return "Error: Unable to perform measurements with the current outline.";
            }
        }

        private static OutlineMeasurementResult CreateZeroMeasurementOutlineResult()
        {
            // A non-island result with no errors, zero for every measurement and empty axis
            // locations.
            return new OutlineMeasurementResult
            {
                Errors = Array.Empty<BoundaryError>(),
                IsIsland = false,
                Area = 0.0,
                MaxDepth = 0.0,
                MeanDepth = 0.0,
                Volume = 0.0,
                Perimeter = 0.0,
                LengthAxisLength = 0.0,
                LengthAxisLocation = Array.Empty<vector>(),
                WidthAxisLength = 0.0,
                WidthAxisLocation = Array.Empty<vector>()
            };
        }
    }
}
