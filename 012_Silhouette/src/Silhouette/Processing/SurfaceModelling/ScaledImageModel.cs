using Galtetec.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Silhouette.Processing.SurfaceModelling
{
    /// <summary>
    /// Measures outlines on a flat image with a single mm-per-pixel scale, so depth and volume are
    /// always null.
    /// </summary>
    public class ScaledImageModel : IScanDataModel
    {
        /// <summary>
        /// The original dimensions of the image used to generate the boundaries.
        /// </summary>
        private Size ImageDimensions { get; }

        private double MillimetersPerPixel { get; }

        /// <param name="imageDimensions">The width and height of the image, in pixels.</param>
        /// <param name="mmPerPixel">The number of millimetres per pixel in the original image.</param>
        public ScaledImageModel(Size imageDimensions, double mmPerPixel)
        {
            ImageDimensions = imageDimensions;
            MillimetersPerPixel = mmPerPixel;
        }

        /// <summary>
        /// Measurement needs a finite scale greater than zero. Otherwise measurable boundaries
        /// receive ModelMeasurementError and the ruler returns null.
        /// </summary>
        public bool CanBeMeasured => !double.IsNaN(MillimetersPerPixel)
                                     && !double.IsInfinity(MillimetersPerPixel)
                                     && MillimetersPerPixel > 0;

        /// <summary>
        /// Measures the supplied boundaries and returns the results of the boundary measurement.
        /// 
        /// Note: This is not the same as the supplied UV coordinate space. The vector coordinate's
        /// X-value is along the columns of the image, and the Y-value maps to the rows of the image.
        /// This means that the UV point (0, 0) will map to (-0.5, -0.5), since the top-left corner
        /// of the image is treated as the origin, and each pixel is assumed to be 1x1.
        /// </summary>
        /// <param name="outlines">The boundaries whose shape is to be measured.</param>
        /// <param name="extentMethod">The method used to determine the maximum travel axes of the
        ///                            boundary.</param>
        /// <returns>The measurement results for each boundary in the supplied collection.</returns>
        public OutlineMeasurementResult[] MeasureOutline(
            List<vector>[] outlines,
            polygon.ExtentMethod extentMethod
        )
        {
            if (outlines == null)
            {
                throw new ArgumentNullException(nameof(outlines));
            }

            if (outlines.Length == 0)
            {
                return new OutlineMeasurementResult[0];
            }

            // results[i] is matched to ModelBoundaries[i], so this assumes AddBoundary keeps one
            // boundary per outline in the same order.
            var results = new OutlineMeasurementResult[outlines.Length];

            // Model the boundaries.
            ScanBoundaryModel modelledBoundary = new ScanBoundaryModel();
            foreach (var outline in outlines)
            {
                modelledBoundary.AddBoundary(new ModelBoundary(outline, BoundaryType.Wound));
            }

            // Calculate the measurements for each boundary.
            for (int i = 0; i < modelledBoundary.ModelBoundaries.Count; ++i)
            {
                var boundary = modelledBoundary.ModelBoundaries[i];

                var result = new OutlineMeasurementResult
                {
                    Errors = boundary.Errors.ToArray(),
                    IsIsland = boundary.IsIsland
                };

                if (boundary.IsMeasurable)
                {
                    if (CanBeMeasured)
                    {
                        var xyPoly = new polygon(
                            boundary.Vectors.Select(a => { return UV2LocXY(a); })
                        );

                        // This is passed the UV outline because MeasureAxes does its own
                        // conversion to pixels.
                        var axesMeasurement = MeasureAxes(boundary.Vectors, extentMethod);

                        // Area scales with the square of mm per pixel. For example, 100 px² at 0.5
                        // mm/px gives 25 mm².
                        result.Area = xyPoly.Area * (MillimetersPerPixel * MillimetersPerPixel);
                        result.Perimeter = xyPoly.Perimeter * MillimetersPerPixel;

                        // Depth and volume are not applicable for a scaled image.
                        result.MaxDepth = null;
                        result.MeanDepth = null;
                        result.Volume = null;

                        result.LengthAxisLength = axesMeasurement.LengthAxisLength;
                        result.LengthAxisLocation = axesMeasurement.LengthAxisLocation;

                        result.WidthAxisLength = axesMeasurement.WidthAxisLength;
                        result.WidthAxisLocation = axesMeasurement.WidthAxisLocation;

                        result.AxisExtentMethod = extentMethod;
                    }
                    else
                    {
                        result.Errors = result.Errors.Concat(new BoundaryError[]
                        {
                            BoundaryError.ModelMeasurementError
                        }).ToArray();
                    }
                }

                results[i] = result;
            }

            return results;
        }

        public double? MeasureRuler(vector start, vector end)
        {
            if (CanBeMeasured)
            {
                var xyStart = UV2LocXY(start);
                var xyEnd = UV2LocXY(end);

                var unitDistance = (xyStart - xyEnd).Norm;
                return unitDistance * MillimetersPerPixel;
            }

            return null;
        }

        /// <summary>
        /// Takes texture space coordinates (coordinates relative to the original image used to
        /// create the boundary outlines), and uses the point tracing results to determine the
        /// the outline's mm extents along the length and width axes.
        /// </summary>
        /// <param name="outline">Texture space boundary</param>
        /// <returns>Minimum and maximum extents of the area, in mm.</returns>
        private AxesMeasurement MeasureAxes(List<vector> outline, polygon.ExtentMethod extentMethod)
        {
            if (CanBeMeasured)
            {
                var xyPoly = new polygon(
                    outline.Select(a => { return UV2LocXY(a); })
                );

                var extent = xyPoly.Extent(extentMethod);

                var lengthAxisVector = new vector[]
                {
                    extent[0].point,
                    extent[0].point + extent[0].ray
                };

                var widthAxisVector = new vector[]
                {
                    extent[1].point,
                    extent[1].point + extent[1].ray
                };

                // The axis end points are returned in UV coordinates, but their lengths are given
                // in millimetres.
                var axesMeasurements = new AxesMeasurement()
                {
                    LengthAxisLength = (lengthAxisVector[0] - lengthAxisVector[1]).Norm * MillimetersPerPixel,
                    LengthAxisLocation = new[] { LocXY2UV(lengthAxisVector[0]), LocXY2UV(lengthAxisVector[1]) },

                    WidthAxisLength = (widthAxisVector[0] - widthAxisVector[1]).Norm * MillimetersPerPixel,
                    WidthAxisLocation = new[] { LocXY2UV(widthAxisVector[0]), LocXY2UV(widthAxisVector[1]) },
                };

                return axesMeasurements;
            }

            return null;
        }

        /// <summary>
        /// This is the inverse of UV2LocXY. For example, x = 99.5 in a 200-pixel-wide image gives u
        /// = 0.5.
        /// </summary>
        private vector LocXY2UV(vector xy)
        {
            // Divide the image into 1x1 unit pieces, using corner of valid image data as the
            // origin.
            vector imageXY = new vector(
                (xy.x + 0.5) / ImageDimensions.Width,
                (xy.y + 0.5) / ImageDimensions.Height
            );

            return imageXY;
        }

        /// <summary>
        /// The 0.5 offset places pixel centres on integer coordinates. For example, u = 0.5 with a
        /// width of 200 gives x = 99.5.
        /// </summary>
        private vector UV2LocXY(vector uv)
        {
            // Return the same UV shape, but with each dimension scaled to match the image
            // size being used.
            vector imageXY = new vector(
                uv.x * ImageDimensions.Width - 0.5,
                uv.y * ImageDimensions.Height - 0.5
            );

            return imageXY;
        }
    }
}
