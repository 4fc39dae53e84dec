using System;
using System.Collections.Generic;
using DotNetMatrix;
using Galtetec.Geometry;
using Galtetec.ImageProcessing;
using Silhouette.Processing.ScanDataRecord;

namespace Silhouette.Processing.SurfaceModelling
{
    public abstract class ScanDataModel : IScanDataModel
    {
        // Scan Data Record
        public readonly SDR_ImageWithLaserDetections SDR;

        // Abstract measurement methods, defined by the IScanDataModel interface.
        public abstract OutlineMeasurementResult[] MeasureOutline(List<vector>[] outlines, polygon.ExtentMethod extentMethod);

        public abstract double? MeasureRuler(vector start, vector end);

        // These methods are specific to this class and are implemented by the subclasses
        public abstract vector Intersection(line line);

        public abstract vector uv2xyz(vector uv);

        public abstract vector xyz2uv(vector xyz);

        // Methods below this comment do not require implementation in subclasses as they rely on a combination of
        // data from this class and calls to the abstract methods above to produce the desired results.

        protected ScanDataModel(SDR_ImageWithLaserDetections sdr)
        {
            this.SDR = sdr;
        }


        /// <summary>
        /// Converts each picture point in order, so the result lines up index for index with the
        /// input.
        /// </summary>
        public List<vector> uv2xyz(List<vector> uv)
        {
            var ret = new List<vector>(uv.Count);
            foreach (vector v in uv)
            {
                ret.Add(uv2xyz(v));
            }

            return ret;
        }

        public List<vector> xyz2uv(List<vector> xyz)
        {
            var ret = new List<vector>(xyz.Count);
            foreach (vector v in xyz)
            {
                ret.Add(xyz2uv(v));
            }

            return ret;
        }

        public void GetCameraImage(PixelArray NewImage, GeneralMatrix ViewPoint)
        {
            // Clamps every pixel to at least zero, so pixels whose ray misses the surface or the
            // texture keep that floor value.
            NewImage.Min(0);
            double[] W = new double[NewImage.Width];
            for (int u = 0; u < NewImage.Width; u++)
            {
                // Sample positions are pixel centres in unit coordinates, for example pixel 0 of 4
                // maps to 0.125.
                W[u] = (u + 0.5) / NewImage.Width;
            }

            PixelArray OriginalImage = SDR.Texture.Image;

            for (int v = 0; v < NewImage.Height; v++)
            {
                double V = (v + 0.5) / NewImage.Height;
                for (int u = 0; u < NewImage.Width; u++)
                {
                    // new image ray cast into scene
                    vector uv = new vector(W[u], V);
                    vector cameraCenter = new vector(3);
                    vector lensRay = SDR.CalibrationRecord.LensInverse(uv);
                    line l = new line(cameraCenter, lensRay);
                    // The ray is cast from the origin through the lens and then moved into the
                    // scene by the view point transform before it is intersected with the surface.
                    l = ViewPoint * l;
                    vector xyz = Intersection(l);
                    // original texture uv value
                    uv = xyz2uv(xyz);
                    // A NaN picture point means the surface point does not project into the
                    // original image, so that pixel is skipped.
                    if (!uv.IsNaN)
                    {
                        int texture_x = (int)(uv[0] * OriginalImage.Width);
                        int texture_y = (int)(uv[1] * OriginalImage.Height);
                        // Rounding toward zero can still give an index outside the texture, so
                        // out-of-range samples are skipped.
                        if (texture_x >= 0 && texture_x < OriginalImage.Width && texture_y >= 0 && texture_y < OriginalImage.Height)
                        {
                            NewImage[v, u] = OriginalImage[texture_y, texture_x];
                        }
                    }
                }
            }
        }
    }
}
