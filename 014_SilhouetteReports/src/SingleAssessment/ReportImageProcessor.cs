/*
 * Renders a scan data record with its measurements into a fixed 1024x768 bitmap for reports.
 * ConvertSdrToReportImage asks ImageAnnotations to draw at that size, then returns the drawing as
 * is if it already matches, or hands it to AddLetterBox and disposes the intermediate.
 * AddLetterBox scales any image to fit inside ImageSize, keeping its aspect ratio and centring it
 * on white.
 */
namespace Silhouette.Reports.SingleAssessment {
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using Common;
    using DataAccess.DataTypes;
    using Processing.ScanDataRecord;
    using Silhouette.Shared.Settings;
    using Utilities;
    
    /// <summary>
    ///     Contains the methods to export measurement images.
    /// </summary>
    public static class ReportImageProcessor {
        /// <summary>
        /// The image size.
        /// </summary>
        public static readonly Size ImageSize = new Size(1024, 768);
        /// <summary>
        ///    Converts the SDR to summary image.
        /// </summary>
        /// <param name="sdr">The scan data record.</param>
        /// <param name="measurements">The measurements.</param>
        /// <returns>The report image, <see cref="Bitmap" />.</returns>
        public static Bitmap ConvertSdrToReportImage(IScanDataRecord sdr, Measurements measurements) {
            if (sdr == null) {
                throw new ArgumentNullException(nameof(sdr));
            }

            var imgMeasure = ImageAnnotations.DrawImageWithMeasurements(
                ImageSize.Width,
                ImageSize.Height,
                measurements,
                sdr,
                false,
                false,
                true,
                RulerDrawMode.InRulerColour,
                OrganisationSettings.Instance.ShowAxes);

            // An exact-size drawing is returned directly, so the caller owns and must dispose it.
            if (imgMeasure.Height == ImageSize.Height && imgMeasure.Width == ImageSize.Width) {
                return imgMeasure;
            }
            // The drawn image is disposed once letterboxed, since AddLetterBox copies it into a
            // new bitmap.
            using (imgMeasure) {
                return AddLetterBox(imgMeasure);
            }
        }

        /// <summary>
        /// Adds the letter box.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>The letter boxed image, <see cref="Bitmap" />.</returns>
        public static Bitmap AddLetterBox(Image input) {
            if (input == null) {
                throw new ArgumentNullException(nameof(input));
            }

            var toHeight = ImageSize.Height;
            var toWidth = ImageSize.Width;
            var x = 0;
            var y = 0;
            var f = (double)input.Width / input.Height;
            var fDest = (double)ImageSize.Width / ImageSize.Height;
            // An input wider than 4:3 fills the width and gets bands top and bottom; otherwise it
            // fills the height with bands left and right. For 2000x1000, f is 2, toHeight is
            // (int)(1024/2)=512 and y is (768-512)/2=128.
            if (f > fDest) {
                toHeight = (int)(ImageSize.Width / f);
                y = (ImageSize.Height - toHeight) / 2;
            }
            else {
                toWidth = (int)(ImageSize.Height * f);
                x = (ImageSize.Width - toWidth) / 2;
            }

            var result = new Bitmap(ImageSize.Width, ImageSize.Height);
            using var graphics = Graphics.FromImage(result);
            // The white fill is what shows in the padding bands around the scaled image.
            graphics.Clear(Color.White);
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.SmoothingMode = SmoothingMode.HighQuality;
            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
            graphics.CompositingQuality = CompositingQuality.HighQuality;
            graphics.DrawImage(input, x, y, toWidth, toHeight);
            return result;
        }
    }
}
