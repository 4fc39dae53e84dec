/*
 * Finds a wound boundary in a photo with an ONNX segmentation model and turns the predicted mask
 * into a smoothed polygon in the photo's pixel coordinates. The constructor opens the inference
 * session. GenerateOutline then runs the whole pipeline, storing the inference, the thresholded
 * mask and three outlines in fields that GetOutline and the image getters read afterwards.
 * Portrait photos are turned to landscape before inference, and hasBeenRotated tells later steps
 * to turn results back.
 */
using DotNetMatrix;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using Silhouette.Processing.Filter;
using Silhouette.Processing.Utility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Silhouette.Processing.BoundaryDetection {
    public class MLOutline {
        private readonly MLOutlineSettings settings;
        private readonly Bitmap rawImage;
        private readonly InferenceSession session;

        /// <summary>
        /// These five fields stay null until GenerateOutline reaches the step that sets them.
        /// </summary>
        private List<PointI> snappedLocs;
        private List<PointI> resampledLocs;
        private List<PointI> smoothedLocs;
        private GeneralMatrix inference;
        private GeneralMatrix thresholded;
        private bool hasBeenRotated;

        /// <summary>
        /// Both the image and the model bytes are required; when settings is null the defaults from
        /// MLOutlineSettings are used.
        /// </summary>
        public MLOutline(Bitmap textureImage, byte[] model, MLOutlineSettings settings = null) {
            if (model == null) {
                throw new ArgumentNullException(nameof(model));
            }

            rawImage = textureImage ?? throw new ArgumentNullException(nameof(textureImage));

            session = new InferenceSession(model);

            this.settings = settings ?? new MLOutlineSettings();
        }

        public MLOutlineStatus.ProcessingStatus GenerateOutline() {
            Logger.Info("Machine Learning processing requested");

            if (session == null)
            {
                Logger.Warn("ML session invalid");

                return MLOutlineStatus.ProcessingStatus.Fail_ModelError;
            }

            // The model must have an input named modelInput, whose dimensions are read as batch,
            // channels, height and width, so index 3 is the width and index 2 the height.
            if (session.InputMetadata.TryGetValue("modelInput", out var meta_onnx_input) == false)
            {
                Logger.Warn("ML model invalid");

                return MLOutlineStatus.ProcessingStatus.Fail_ModelError;
            }

            Logger.Info($"ML Model loaded, expected image dimensions {meta_onnx_input.Dimensions[3]}x{meta_onnx_input.Dimensions[2]}x{meta_onnx_input.Dimensions[1]}");

            var localImage = new Bitmap(rawImage);
            // A copy is rotated so the raw bitmap is left as it was; a 600 by 800 portrait becomes
            // 800 by 600.
            if (rawImage.Height > rawImage.Width) {
                localImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                hasBeenRotated = true;
            }

            var imageSize = new Size(meta_onnx_input.Dimensions[3], meta_onnx_input.Dimensions[2]);

            var resizedImage = new Bitmap(localImage, imageSize);

            // These factors map model pixels back to the rotated copy: an 800-wide copy fed to a
            // 400-wide model gives scale_x 2, so x 100 becomes 200.
            var (scale_x, scale_y) = (localImage.Width / (double)resizedImage.Width, localImage.Height / (double)resizedImage.Height);

            GeneralMatrix mask = new GeneralMatrix(imageSize.Height, imageSize.Width, 0);

            // Pixels flagged as marker candidates keep the zero a new tensor starts with, so the
            // model sees them as black. With the option off, the all-zero mask lets every pixel
            // through.
            if (settings.IgnoreMarkerPixels) {
                var originalBitmap = new Galtetec.ImageProcessing.PixelArray(resizedImage);
                mask = Processing.ImageProcessing.Fiducial.LocateFiducialCandidatePixels(originalBitmap);
            }

            var input = new DenseTensor<float>(new[] { 1, 3, resizedImage.Height, resizedImage.Width });

            // fill input tensors with pixel R/G/B color values scaled into [0..1]
            for (var j = 0; j < resizedImage.Height; j++) {
                for (var i = 0; i < resizedImage.Width; i++) {
                    if (mask.GetElement(j, i) == 0) {
                        var pixel = resizedImage.GetPixel(i, j);
                        input[0, 0, j, i] = pixel.R / (float)byte.MaxValue;
                        input[0, 1, j, i] = pixel.G / (float)byte.MaxValue;
                        input[0, 2, j, i] = pixel.B / (float)byte.MaxValue;
                    }
                }
            }

            var onnxInputArgs = new List<NamedOnnxValue> {
                NamedOnnxValue.CreateFromTensor("modelInput", input)
            };

            var onnxOutput = session.Run(onnxInputArgs).ToArray();
            float[] result = onnxOutput[0].AsTensor<float>().ToArray();
            var probability = Filter1D.Sigmoid(result);

            // The flat output runs row by row, while this constructor fills column by column for
            // the given row count. Building it with width rows and then transposing gives a height
            // by width matrix whose rows match image rows.
            inference = new GeneralMatrix(probability, resizedImage.Width).Transpose();

            thresholded = inference > settings.PredictionThreshold;

            var croppingMask = new GeneralMatrix(resizedImage.Height, resizedImage.Width, 1);

            var cleaningResult = Cleaning.CleanMaskAndSnapOutline(thresholded, croppingMask, settings.EdgeCleaning, settings.BoundaryRefining, settings.OutlineConfidence);

            // Inference and thresholded stay set after this failure, so the image getters still
            // work.
            if (cleaningResult == null)
            {
                return MLOutlineStatus.ProcessingStatus.Fail_NoBoundaryDetected;
            }

            cleaningResult.SnappedOutline = OutlineEditing.RemoveSelfIntersections(cleaningResult.SnappedOutline);

            snappedLocs = new List<PointI>();

            foreach (var point in cleaningResult.SnappedOutline) {
                snappedLocs.Add(new PointI((int)Math.Round(point.X * scale_x), (int)Math.Round(point.Y * scale_y)));
            }

            // Resampling at EdgeSeedResampleDistance gives the smoothing filter evenly spaced
            // points. The outline is then smoothed, reduced with the RDP tolerance and cleared of
            // self-intersections a second time.
            resampledLocs = Fitting.ResamplePoints(snappedLocs, settings.EdgeCleaning.EdgeSeedResampleDistance);

            var smoothedVectors = Filter2D.Smooth(resampledLocs, settings.EdgeSimplification.FilterLength, settings.EdgeSimplification.FilterOrder);

            Logger.DebugFormat("Outline smoothed using filter length {0}, order {1}", settings.EdgeSimplification.FilterLength, settings.EdgeSimplification.FilterOrder);

            // Reduce overpleasing points using RDP
            var rdpVectors = Filter2D.PointReduction(smoothedVectors, settings.EdgeSimplification.Tolerance);

            rdpVectors = OutlineEditing.RemoveSelfIntersections(rdpVectors);

            Logger.DebugFormat("Outline simplified using tolerance {0}, point count original {1}, reduced {2}", settings.EdgeSimplification.Tolerance, smoothedVectors.Count, rdpVectors.Count);

            smoothedLocs = new List<PointI>();

            foreach (var point in rdpVectors) {

                var px = Convert.ToInt32(Math.Round(point.x));
                var py = Convert.ToInt32(Math.Round(point.y));

                if (hasBeenRotated) {
                    //rotate back 90
                    var tmp = py;
                    // This undoes the 90-degree turn using the raw height: with a raw height of
                    // 800, the rotated point (100, 50) becomes (50, 700).
                    py = rawImage.Height - px;
                    px = tmp;
                }

                smoothedLocs.Add(new PointI(px, py));
            }

            return MLOutlineStatus.ProcessingStatus.OK;
        }

        /// <summary>
        /// Returns the stored list itself, so changes made by the caller show in later calls; the
        /// result is null before GenerateOutline has set that outline, and for a value outside the
        /// three cases.
        /// </summary>
        public List<PointI> GetOutline(Outline outlineType) {
            List<PointI> results = null;
            switch (outlineType) {
                case Outline.Snapped:
                    results = snappedLocs;
                    break;
                case Outline.Smoothed:
                    results = smoothedLocs;
                    break;
                case Outline.Resampled:
                    results = resampledLocs;
                    break;
            }

            return results;
        }

        /// <summary>
        /// Both image getters read fields set at GenerateOutline's inference step, so they must be
        /// called after it has got that far.
        /// </summary>
        public Bitmap GetThresholdedImage(bool originalSize = false) {
            return ApplyRotationAndUpscale(thresholded.ToBitmap(thresholded.Max), originalSize);
        }

        public Bitmap GetInferenceImage(bool originalSize = false) {
            return ApplyRotationAndUpscale(inference.ToBitmap(inference.Max), originalSize);
        }


        /// <summary>
        /// The 270-degree turn reverses the 90-degree one made before inference. With originalSize
        /// the result is stretched to the raw image size; otherwise it keeps the model resolution,
        /// with width and height swapped back for portrait photos.
        /// </summary>
        private Bitmap ApplyRotationAndUpscale(Bitmap bitmap, bool originalSize = false)
        {
            if (hasBeenRotated) {
                bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
            }
            return new Bitmap(bitmap, originalSize ? rawImage.Size : bitmap.Size);
        }

        private static readonly Logging.ILog Logger = Logging.LogProvider.For<MLOutline>();

        /// <summary>
        /// Mask is the name the API gives the outline of the wound mask: the smoothed one, the only
        /// outline turned back to the source image's orientation.
        /// </summary>
        public enum Outline {
            Snapped,
            Smoothed,
            Resampled,
            Mask = Smoothed,
        }
    }
}
