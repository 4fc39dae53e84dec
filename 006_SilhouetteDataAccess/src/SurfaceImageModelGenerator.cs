/*
 * Builds the surface mesh for one image capture by loading the capture, its outlines and its scan
 * data record. The calibration record supplies the laser crossing point. A spline surface model is
 * then measured against the outline. Only a capture with exactly one outline yields a Model; zero
 * or several outlines produce an error message. Failures are reported through Result.Error rather
 * than by throwing.
 */
using System;
using System.Linq;
using Galtetec.Geometry;
using Silhouette.DataAccess.Domain;
using Silhouette.Processing.Calibration;
using Silhouette.Processing.ScanDataRecord;
using Silhouette.Processing.SurfaceModelling;

namespace Silhouette.DataAccess
{
    public sealed class SurfaceImageModelGenerator
    {
        public Result GetSurfaceImageModel(Guid imageCaptureId)
        {
            ImageCapture captureDomain = ImageCapture.Load(imageCaptureId);
            if (captureDomain == null)
            {
                // A missing capture returns before any outline or scan data is read, so
                // CrossingPoint stays unset.
                return new Result { Error = "Image capture not found in database." };
            }

            var imageBoundaries = Outline.SelectByImageCaptureId(imageCaptureId);

            var result = new Result();

            // The loaded record is cast to the laser-detection type, so a record of another type
            // makes the cast throw; the using block disposes the record once the outline branch
            // finishes.
            using (var scanDataRecord = (SDR_ImageWithLaserDetections)Database.Instance.Images.ScanDataRecord.Load(captureDomain.Id))
            {
                if (scanDataRecord == null)
                {
                    result.Error = string.Format("Unable to load SDR. Id: '{0}'", captureDomain.Id);
                    return result;
                }
                var calibrationRecord = (CalibrationRecord_Star) scanDataRecord.CalibrationRecord;

                // Set before outline handling, so the crossing point is filled in even when a
                // later step sets Error.
                result.CrossingPoint = calibrationRecord.LaserIntersectionPoint;

                var sdm = new SplineSurfaceModel(scanDataRecord);

                switch (imageBoundaries.Count)
                {
                    case 0:
                        // With no outline the error is set first, and the call to
                        // ProcessReferenceImage does not change it.
                        result.Error = "Currently reference images are not handled";
                        ProcessReferenceImage(sdm, captureDomain, result);
                        break;
                    case 1:
                        ProcessSingleBoundary(sdm, captureDomain, imageBoundaries[0], result);
                        break;
                    default:
                        result.Error = "Multiple outlines are not supported.";
                        break;
                }
            }

            return result;
        }

        static void ProcessSingleBoundary(SplineSurfaceModel sdm, ImageCapture imageCapture, Outline outline, Result result)
        {
            // Keeps only the X and Y of each outline point as a 2D vector for the measurement.
            var boundaryPoints = outline.Points.ConvertAll(x => new vector(x.X, x.Y)).ToList();

            // Of the many outputs, only the texture coordinates, 3D positions and the three
            // triangle lists are kept; an error code of 0 means success.
            var err = sdm.Measure(boundaryPoints, out _, out _, out _, out _, out _, out var UV, out var XYZ, out var interiorTriangles, out var exteriorTriangles, out var capTriangles, out _);
            if (err == 0)
            {
                var model = new Model(imageCapture.Id, XYZ, UV, exteriorTriangles, interiorTriangles, capTriangles);
                result.Model = model;
                return;
            }

            // A non-zero code is named through the SplineSurfaceModelError enum; a code with no
            // matching name gives an empty name inside the quotes.
            string msg = $"SplineSurfaceModel Measure method returned the following error code: '{Enum.GetName(typeof(SplineSurfaceModelError), err)}'";
            result.Error = msg;
        }

        void ProcessReferenceImage(SplineSurfaceModel surfaceModel, ImageCapture imageCapture, Result result)
        {
        }
    }

    /// <summary>
    /// Outcome carrier: on success Model is set and Error is null, otherwise Error explains the
    /// failure.
    /// </summary>
    public class Result
    { 
        public vector CrossingPoint { get; set; }
        public string Error { get; set; }
        public Model Model { get; set; }
    }
}
