/*
 * Corrects the colors of a bitmap in place, one channel at a time, using a lookup table built for
 * each camera model. The Settings delegate supplies per-model settings. The first request for a
 * model computes a ColorCorrectionCameraLookup and caches it, and later calls reuse it. If the
 * settings are null or disabled, the bitmap is left untouched. Settings must be assigned after
 * Reset and before the first correction for a model, because results already cached ignore later
 * changes to Settings.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using log4net;

namespace Silhouette.Processing.ScanDataRecord.ColorCorrection
{
    public static class ColorCorrectionFilter
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ColorCorrectionFilter));

        /// <summary>
        /// The cache stores Lazy wrappers, so when threads race in GetOrAdd only the stored
        /// wrapper's factory result is used. Reset is the only way to drop an entry.
        /// </summary>
        private static readonly ConcurrentDictionary<CameraModel, Lazy<ColorCorrectionCameraLookup>>
            CameraLookupTableCache = new ConcurrentDictionary<CameraModel, Lazy<ColorCorrectionCameraLookup>>();

        /// <summary>
        /// Runs Reset once so Settings is never null before the first lookup.
        /// </summary>
        static ColorCorrectionFilter()
        {
            Reset();
        }

        public static Func<CameraModel, ColorCorrectionSettings> Settings { get; set; }

        /// <summary>
        /// Clears the cache and also replaces Settings with the default. Any custom Settings must
        /// be assigned again after calling this.
        /// </summary>
        public static void Reset()
        {           
            CameraLookupTableCache.Clear();
            // by default no camera model has color correction settings
            Settings = cameraModel => null;
        }

        public static void ApplyInPlaceIfEnabled(Bitmap composite, CameraModel cameraModel)
        {
            // An unknown model is only logged. Processing continues, and Settings is asked about
            // that value like any other.
            if (!Enum.IsDefined(typeof(CameraModel), cameraModel))
            {
                Log.WarnFormat("Color correction cannot be applied as camera model was unknown: {0}", cameraModel);
            }

            ColorCorrectionCameraLookup lookupTable = GetCameraLookupTable(cameraModel);

            if (!lookupTable.Enabled)
            {
                Log.DebugFormat("Color correction was not applied for camera {0}", cameraModel);
                return;
            }
            
            UpdateBitmapPixels(composite, lookupTable.LookupTable);           
        }

        private static ColorCorrectionCameraLookup GetCameraLookupTable(CameraModel cameraModel)
        {
            // Any Lazy created by a losing racer is discarded without its factory being run, so
            // each model's table is computed at most once per stored entry.
            Lazy<ColorCorrectionCameraLookup> lookupTable = CameraLookupTableCache
                .GetOrAdd(cameraModel, new Lazy<ColorCorrectionCameraLookup>(
                    valueFactory: () => CalculateCameraLookupTable(cameraModel)));

            return lookupTable.Value;
        }

        private static ColorCorrectionCameraLookup CalculateCameraLookupTable(CameraModel cameraModel)
        {
            // A null result from Settings is treated as Disabled. The resulting lookup has a null
            // table and Enabled set to false.
            ColorCorrectionSettings settings = Settings(cameraModel) ?? ColorCorrectionSettings.Disabled;

            ColorCorrectionPixelLookupTable lookupTable = settings.Enabled
                ? ColorCorrectionPixelLookupTable.Create(settings)
                : null;

            ColorCorrectionCameraLookup cameraLookup
                = new ColorCorrectionCameraLookup(cameraModel, lookupTable);

            return cameraLookup;
        }

        /// <summary>
        /// Rewrites every pixel through the three channel tables. LockBits is asked for
        /// Format24bppRgb, so the loop can assume 3 bytes per pixel in blue, green, red memory
        /// order.
        /// </summary>
        private static unsafe void UpdateBitmapPixels(Bitmap bitmap, ColorCorrectionPixelLookupTable lookupTable)
        {
            Rectangle area = new Rectangle(0, 0, bitmap.Width, bitmap.Height);

            BitmapData data = null;
            try
            {
                // UnlockBits in the finally block writes the changes back and releases the lock
                // even if a table lookup throws.
                data = bitmap.LockBits(area, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

                int lineWidth = bitmap.Width * 3;
                // Rows are padded up to Stride. For example, a width of 2049 gives lineWidth 6147
                // and a 4-byte-aligned stride of 6148, so 1 padding byte is skipped after each
                // row; a width of 2048 gives 6144 and skips none.
                int spareStrideBytes = data.Stride - lineWidth;

                byte* ptr = (byte*)data.Scan0;
                for (int row = 0; row < bitmap.Height; row++)
                {
                    for (int col = 0; col < bitmap.Width; col++)
                    {
                        // ptr+0 is pixel blue, ptr+1 is pixel green, ptr+2 is pixel red                        
                        ptr[0] = lookupTable.Blue[ptr[0]];
                        ptr[1] = lookupTable.Green[ptr[1]];
                        ptr[2] = lookupTable.Red[ptr[2]];

                        // pointer goes to the next pixel (3 bytes, or one pixel per next position) 
                        ptr += 3;
                    }
                    // pointer should be moved spareStrideBytes to be positioned in the beginning of the next line
                    ptr += spareStrideBytes;
                }
            }
            finally
            {
                if (data != null)
                    bitmap.UnlockBits(data);
            }

        }
    }
}
