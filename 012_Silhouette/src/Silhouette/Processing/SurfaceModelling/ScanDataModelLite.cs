using System;
using System.Collections.Generic;
using System.Linq;
using Galtetec.Geometry;
using Silhouette.Processing.ScanDataRecord;

namespace Silhouette.Processing.SurfaceModelling
{
    public class ScanDataModelLite : IScanDataModel
    {
        private readonly IScanDataRecordLite scanDataRecordLite;
        /// <summary>
        /// The scale is worked out once, on first use, from the record's camera and sensor data.
        /// </summary>
        private readonly Lazy<double> millimetersPerPixel;
        private double MillimetersPerPixel => this.millimetersPerPixel.Value;

        public ScanDataModelLite(IScanDataRecordLite sdr)
        {
            this.scanDataRecordLite = sdr ?? throw new ArgumentNullException(nameof(sdr));
            this.millimetersPerPixel = new Lazy<double>(this.CalculateMmPerPixel);
        }

        /// <summary>
        /// Measure properties of an outline drawn on the scan data record of the wound.
        /// </summary>
        /// <param name="outlines">The outlines drawn on the scan data record of the wound.</param>
        /// <param name="extentMethod">Which outline axis extent method to use when measuring.</param>
        /// <returns>The properties of the outline under the loaded scan data record.</returns>
        public OutlineMeasurementResult[] MeasureOutline(List<vector>[] outlines, polygon.ExtentMethod extentMethod)
        {
            if (outlines == null)
            {
                throw new ArgumentNullException(nameof(outlines));
            }

            if (outlines.Length == 0)
            {
                // An empty input gives an empty result without building a boundary model.
                return new OutlineMeasurementResult[0];
            }

            OutlineMeasurementResult[] measurements = new OutlineMeasurementResult[outlines.Length];

            // Use SurfaceModelling.ScanBoundaryModel to create & validate the outlines
            var scanBoundaryModel = new ScanBoundaryModel();

            foreach (List<vector> outline in outlines)
            {
                // All outlines are added before any is read back, so nesting and errors are worked
                // out across the whole set.
                scanBoundaryModel.AddBoundary(new ModelBoundary(outline));
            }

            // The ScanBoundaryModel validates the outlines
            for (int i = 0; i < scanBoundaryModel.ModelBoundaries.Count; i++)
            {
                ModelBoundary outline = scanBoundaryModel.ModelBoundaries[i];
                var result = new OutlineMeasurementResult()
                {
                    Errors = outline.Errors.ToArray(),
                    IsIsland = outline.IsIsland,
                };

                if (outline.IsMeasurable)
                {
                    if (this.scanDataRecordLite.CanBeMeasured)
                    {
                        // Outline vertices are in unit picture coordinates and are scaled by the
                        // image resolution to pixels before area and perimeter are taken.
                        polygon poly = new polygon(outline.Vectors.Select(a => a * (vector)this.scanDataRecordLite.Resolution));
                        AxesMeasurement axesMeasurement = this.MeasureAxes(outline.Vectors, extentMethod);

                        // Area scales by the square of the pixel size, for example 1000 square
                        // pixels at 0.1 mm per pixel gives 10 mm².
                        result.Area = poly.Area *
                                      (this.MillimetersPerPixel *
                                       this.MillimetersPerPixel);

                        result.Perimeter = poly.Perimeter *
                                           this.MillimetersPerPixel;

                        // This method gives no depth or volume, so those stay null.
                        result.MaxDepth = default(double?);
                        result.MeanDepth = default(double?);
                        result.Volume = default(double?);

                        result.LengthAxisLength = axesMeasurement.LengthAxisLength;
                        result.LengthAxisLocation = axesMeasurement.LengthAxisLocation;
                        result.WidthAxisLength = axesMeasurement.WidthAxisLength;
                        result.WidthAxisLocation = axesMeasurement.WidthAxisLocation;
                        result.AxisExtentMethod = extentMethod;
                    }
                    else
                    {
                        // A measurable outline on a record that cannot be measured gets an extra
                        // error instead of values.
                        result.Errors = result.Errors.Concat(new[] { BoundaryError.ModelMeasurementError }).ToArray();
                    }
                }

                measurements[i] = result;
            }

            return measurements;
        }

        /// <summary>
        /// Calculate the distance between the start and end vectors after pixel density adjustment.
        /// </summary>
        /// <param name="start">start of ruler drawn on the scan data record of the wound.</param>
        /// <param name="end">end of ruler drawn on the scan data record of the wound.</param>
        /// <returns>Millimeters between start and end points, or null if the record cannot be measured.</returns>
        public double? MeasureRuler(vector start, vector end)
        {
            if (this.scanDataRecordLite.CanBeMeasured)
            {
                // Ruler ends are scaled from unit coordinates to pixels before the distance is
                // taken and converted to millimetres.
                start *= (vector)this.scanDataRecordLite.Resolution;
                end *= (vector)this.scanDataRecordLite.Resolution;
                double diff = (start - end).Norm;

                return diff * this.MillimetersPerPixel;
            }

            return default(double?);
        }

        private AxesMeasurement MeasureAxes(List<vector> outline, polygon.ExtentMethod extentMethod)
        {
            if (this.scanDataRecordLite.CanBeMeasured)
            {
                var poly = new polygon(outline.Select(a => a * (vector)this.scanDataRecordLite.Resolution));
                var axes = poly.Extent(extentMethod);

                var length = new[]
                {
                    axes[0].point,
                    axes[0].point + axes[0].ray,
                };

                var width = new[]
                {
                    axes[1].point,
                    axes[1].point + axes[1].ray,
                };

                return new AxesMeasurement
                {
                    LengthAxisLength = (length[0]- length[1]).Norm * this.MillimetersPerPixel,
                    LengthAxisLocation = new[]{length[0]/(vector)this.scanDataRecordLite.Resolution,length[1]/(vector)this.scanDataRecordLite.Resolution},
                    WidthAxisLength = (width[0] - width[1]).Norm * this.MillimetersPerPixel,
                    WidthAxisLocation = new[] { width[0] / (vector)this.scanDataRecordLite.Resolution, width[1] / (vector)this.scanDataRecordLite.Resolution },
                };
            }

            return null;
        }

        /// <summary>
        /// Find the width of a pixel in millimeters on the wound, from the camera field of view
        /// and the depth measured at the centre of the image.
        /// </summary>
        private double CalculateMmPerPixel()
        {
            // Half the field of view in degrees is converted to radians, so its tangent gives the
            // half-width seen per unit of depth.
            double fov = (this.scanDataRecordLite.CameraInformation.FieldOfView / 2d) * Math.PI / 180.0;
            var traingulationAngle = Math.Tan(fov);

            // obtain the center depth and offset for the camera and the laser
            var depth = (this.scanDataRecordLite.SensorInformation.RangeMilliMeter +
                         (this.scanDataRecordLite.SensorInformation.RangeFractionalPart / 256d) +
                         this.scanDataRecordLite.CameraInformation.ZOffset);
            // Full width seen at that depth is twice depth times the tangent, for example 2 ×
            // 152.5 × tan(30°) ≈ 176 mm.
            var pixelLength = (traingulationAngle * depth) * 2;

            // The longer resolution side is paired with a sensor whose width is at least its
            // height, otherwise the shorter side; the image width is divided by that many pixels.
            int maxExtent = this.scanDataRecordLite.CameraInformation.PhysicalWidth >=
                            this.scanDataRecordLite.CameraInformation.PhysicalHeight
                                ? Math.Max(this.scanDataRecordLite.Resolution.Width, this.scanDataRecordLite.Resolution.Height)
                                : Math.Min(this.scanDataRecordLite.Resolution.Width, this.scanDataRecordLite.Resolution.Height);
            return pixelLength / maxExtent;
        }
    }
}
