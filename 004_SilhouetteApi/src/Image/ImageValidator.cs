/*
 * Checks whether an image measurement request can be run and returns every problem found as a list
 * of errors, rather than stopping at the first one. The request's outlines are first sorted into a
 * zero-measurement category, and that category decides both whether an image that disallows
 * tracing may still be measured and whether the outlines' point counts are checked. An empty list
 * means the request passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Api.Image.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Image
{
    public class ImageValidator : BaseValidator, IImageValidator
    {
        public IReadOnlyList<OperationError> CanCalculateMeasurement(ImageDto image, ImageCapture storedDetails)
        {
            if (image == null)
            {
                throw new ArgumentNullException();
            }

            var errors = new List<OperationError>();
            // The category is computed once and reused below, so an invalid zero measurement also
            // skips the outline point check.
            var zeroMeasurement = GetIsZeroMeasurement(image);
            if (zeroMeasurement == ZeroMeasurement.InvalidZeroMeasurement)
            {
                errors.Add(new OperationError("image", "When a zero measurement outline is provided it must be the only one."));
            }

            if (storedDetails == null)
            {
                errors.Add(new OperationError("image", "Image does not exist"));
            }
            else if (!storedDetails.AllowTracing)
            {
                // When tracing is disallowed, only a request with no real outlines (none at all,
                // or a single pointless outline) and no rulers is accepted.
                if (!NoMeasurements.Contains(zeroMeasurement) || image.Rulers?.Any() == true)
                {
                    errors.Add(new OperationError("image", "Cannot calculate measurements for image"));
                }
            }

            if (image.Rulers != null)
            {
                foreach (var ruler in image.Rulers)
                {
                    if (ruler?.Start == null || ruler.End == null)
                    {
                        errors.Add(new OperationError("image", "One of the provided rulers is invalid"));
                        // Stops at the first bad ruler, so at most one ruler error is reported.
                        break;
                    }
                }
            }

            if (zeroMeasurement == ZeroMeasurement.NotZeroMeasurement && image.Outlines != null)
            {
                foreach (var outline in image.Outlines)
                {
                    // A real outline needs at least three points. A null entry also fails here,
                    // because GetIsZeroMeasurement counts null entries as ordinary outlines.
                    if (outline?.Points == null || outline.Points.Length < 3)
                    {
                        errors.Add(new OperationError("image", "One of the provided outlines is invalid"));
                        break;
                    }
                }
            }

            return errors;
        }

        private enum ZeroMeasurement
        {
            NoMeasurements = 0,
            NotZeroMeasurement = 1,
            ValidZeroMeasurement = 2,
            InvalidZeroMeasurement = 3
        }

        /// <summary>
        /// The two categories in which nothing has to be traced on the image.
        /// </summary>
        private static readonly HashSet<ZeroMeasurement> NoMeasurements =
            new HashSet<ZeroMeasurement>
            {
                ZeroMeasurement.ValidZeroMeasurement,
                ZeroMeasurement.NoMeasurements
            };

        private static ZeroMeasurement GetIsZeroMeasurement(ImageDto image)
        {
            //If any outline request item has no points then it is a zero measurement request
            if (!(image.Outlines?.Where(o => o != null && (o.Points == null || o.Points.Length == 0)).Any() == true))
            {
                // No outline lacks points, so any outlines at all (null entries included) make a
                // normal measurement.
                return image.Outlines?.Any() == true ? ZeroMeasurement.NotZeroMeasurement : ZeroMeasurement.NoMeasurements;
            }

            // Exactly one outline that lacks points is a valid zero measurement. For example, one
            // empty outline plus one four-point outline gives Length 2, which is invalid.
            return image.Outlines.Length == 1 ? ZeroMeasurement.ValidZeroMeasurement : ZeroMeasurement.InvalidZeroMeasurement;
        }
    }
}
