/*
 * Holds one scan record made of a texture frame, three single-laser frames and a combined laser
 * frame. Three stages use them: display, profile extraction and saving. GetCompositeImage paints
 * the texture with optional colour and brightness correction and overlays laser light or detected
 * points. ExtractProfiles detects each laser in its own frame and stores those points in kd-trees.
 * It then assigns every bright pixel of the combined frame to the nearest laser and re-detects
 * each laser inside its own mask. The M2 constructor instead detects profiles from M2Data at once,
 * and that data also changes how the record is saved and disposed.
 */
using Galtetec;
using Galtetec.Compression.SdrZip;
using Galtetec.Geometry;
using Galtetec.ImageProcessing;
using KDTreeDLL;
using log4net;
using OpenTK;
using Silhouette.Common.Util;
using Silhouette.Processing.Calibration;
using Silhouette.Processing.ScanDataRecord.BrightnessCorrection;
using Silhouette.Processing.ScanDataRecord.ColorCorrection;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using vector = Galtetec.Geometry.vector;

namespace Silhouette.Processing.ScanDataRecord
{
    public class SDR_AllStar : SDR_Star
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(SDR_AllStar));

		private static readonly Version MinimumBrightnessFilterVersion = new Version(3, 15, 0, 0);

		public static bool OverrideBrightnessCorrectionVersionLimit = false;

		/// <summary>
		/// Bit flags stored in laserMask bytes: bit 0 is laser 1, bit 1 laser 2 and bit 2 laser 3.
		/// Values 3 and 7 are unions of those bits, and 8 marks a pixel blocked by
		/// AddRowColumnBlockingToMask.
		/// </summary>
		protected const int LaserNone = 0;
		protected const int Laser1Only = 1;
		protected const int Laser2Only = 2;
		protected const int Laser3Only = 4;
		protected const int Laser1Or2Only = 3;
		protected const int LaserAny = 7;
		protected const int LaserBlocked = 8;

		/// <summary>
		/// Payload kept in kd_all, pairing the aspect-scaled key with the index (0, 1 or 2) of the
		/// laser that first detected that point.
		/// </summary>
		protected class PointData
		{
			public double[] uv2d;
			public object value;

			public double DistanceSqFrom(double[] p)
			{
				return Square(uv2d[0] - p[0]) + Square(uv2d[1] - p[1]);
			}

			/// <summary>
			/// Chebyshev distance: a key at (0.50, 0.50) against p at (0.52, 0.47) gives max(0.02,
			/// 0.03) = 0.03.
			/// </summary>
			public double RectDistance(double[] p)
			{
				return Math.Max(Math.Abs(uv2d[0] - p[0]), Math.Abs(uv2d[1] - p[1]));
			}

			private static double Square(double x)
			{
				return x * x;
			}
		}

		/// <summary>
		/// Set only by the M2 constructor; when it is non-null, ToStream writes the M2 JPEG streams
		/// and Dispose releases them.
		/// </summary>
		readonly M2Data m2Data;

		public override void GetCompositeImage (Bitmap composite, bool lasers, bool detections, bool interpolated)
		{
			// For example, 640x480 passes because 640*3 and 480*4 are both 1920.
			if (composite.Width * 3 != composite.Height * 4) {
				// composite must be 4:3 aspect, can be of any other width and height
				throw new ArgumentException ("image aspect ratio must be 4 x 3");
			}

			// get texture scaled to image
			Texture.Image.ToBitmap (composite);

            ColorCorrectionFilter.ApplyInPlaceIfEnabled(composite, this.ScannerInfo.CameraModel);

            // The filter runs only when the camera model's settings enable it and the record's
            // creating version passes IsBrightnessFilterAllowed.
            IBrightnessFilterSettings brightnessSettings = BrightnessSettings.Get(this.ScannerInfo.CameraModel);
            if (IsBrightnessFilterAllowed(brightnessSettings))
            {
                Log.DebugFormat("Preparing brightness filter for SDR '{0}'", Guid);
                BrightnessFilter.ApplyInPlace(composite, texture, brightnessSettings);
            }

            // Profiles are fetched only when some overlay needs them, so detects is always
            // non-null inside the detections loop below.
            List<vector>[] detects = null;
			if (lasers || detections) {
				detects = new [] { 
					GetProfile( ProfilePlane.Laser1, ProfileType.Filtered, ProfileSpace.Image ),
					GetProfile( ProfilePlane.Laser2, ProfileType.Filtered, ProfileSpace.Image ),
					GetProfile( ProfilePlane.Laser3, ProfileType.Filtered, ProfileSpace.Image ) 
				};
			}

			// overwrite laser frame over texture
			if (lasers) {
				using (var array = new PixelArray( composite )) {
					// m2 is a special case
					var m2 = CalibrationRecord.ModelNumber == (int)CameraModel.SilhouetteStarM2;
					// M2 cameras merge the three single-laser frames around their detections;
					// other models use the stored combined laser frame.
					using (var laser123 = m2
						? this.CreateM2LaserArrayForComposite(composite, detects)
						: this.CreateLaserArrayForComposite(composite)
						) {
						// The laser array is combined into the texture pixels, and the result is
						// written back over the composite.
						array.Add( laser123 );
						array.ToBitmap( composite );
					}
				}
			}

			if (detections) {
				foreach (List<vector> detect in detects) {
					foreach (vector p in detect) {
						// Detection coordinates are normalized, so 0.5 on a 640-wide image gives x
						// = 320. Each point is drawn as a 2x2 block, and x1 and y1 are clamped so
						// the block stays inside the right and bottom edges.
						var x = (int) (p[0] * composite.Width);
						var y = (int) (p[1] * composite.Height);
						var x1 = Math.Min( x + 1, composite.Width - 1 );
						var y1 = Math.Min( y + 1, composite.Height - 1 );
						composite.SetPixel( x, y, Color.Cyan );
						composite.SetPixel( x, y1, Color.Cyan );
						composite.SetPixel( x1, y, Color.Cyan );
						composite.SetPixel( x1, y1, Color.Cyan );
					}
				}
			}
		}

        /// <summary>
        /// Draws the combined laser frame into the composite bitmap, reads it back as a pixel array
        /// and applies PullDown(25) before returning it. The caller owns and disposes the array.
        /// </summary>
        private PixelArray CreateLaserArrayForComposite( Bitmap composite )
		{
			Laser_1_2_3.Image.ToBitmap( composite );

			var laser123 = new PixelArray( composite );
			laser123.PullDown( 25 );

			return laser123;
		}

		/// <summary>
		/// For each laser, copies pixels from a window spanning five pixels before and after every
		/// detection, rows and columns alike. Example: a detection at (0.5, 0.5) on 640x480 covers
		/// rows 235–244 and columns 315–324. The first laser to reach a pixel claims it, and a
		/// later laser replaces it only with a brighter intensity.
		/// </summary>
		private PixelArray CreateM2LaserArrayForComposite(Bitmap composite, List<vector>[] laserDetections)
		{
			int totalWidth = Laser_1_On.Image.Width;
			int totalHeight = Laser_1_On.Image.Height;

			using (var mergedImage = new PixelArray( totalWidth, totalHeight )) {
				var mergedMask = new BitArray( totalWidth * totalHeight );

				for (int laserIndex = 0; laserIndex < laserDetections.Length; laserIndex++) {

					// This per-laser mask skips pixels already handled for the same laser when
					// neighbouring detection windows overlap.
					var laser1Or2Or3Mask = new BitArray( totalWidth * totalHeight );
					var laserFrame =
						laserIndex == 0 ? Laser_1_On
							: laserIndex == 1 ? Laser_2_On
							: Laser_3_On;
					var profilePoints = laserDetections[laserIndex];
					foreach (vector pt in profilePoints) {
						var detectedLaserRow = (int) (pt[1] * totalHeight);
						var detectedLaserCol = (int) (pt[0] * totalWidth);
						// blend all laser images into total laser image.
						// on the row where the laser was detected for each, pull down 
						// pixels in the same row and adjacent rows that are brighter in the
						// source laser image than in the total laser image

						var thinRows = 5; // actual physical value, in pixels
						var thinCols = 5; // actual physical value, in pixels

						var minCol = Math.Max(detectedLaserCol - thinCols, 0);
						var maxCol = Math.Min(detectedLaserCol + thinCols, totalWidth);
						var minRow = Math.Max(detectedLaserRow - thinRows, 0);
						var maxRow = Math.Min(detectedLaserRow + thinRows, totalHeight);
						for (int row = minRow; row < maxRow; row++) {
							var maskOffsetRow = row * totalWidth;
							for (int col = minCol; col < maxCol; col++) {
								var maskIndex = maskOffsetRow + col;
								if (laser1Or2Or3Mask [maskIndex]) {
									continue;
								}

								pixel laserPixel = laserFrame.Image[row, col];
								if (mergedMask [maskIndex] == false ||  mergedImage[row, col].i < laserPixel.i) {
									// laser light above the threshold, no previous laser overlap
									mergedImage[row, col] = laserPixel;
								}

								laser1Or2Or3Mask [maskIndex] = mergedMask [maskIndex] = true;
							}
						}
					}
				}

				// The merged array is disposed when the using block ends, so the result is re-read
				// from the composite into a new array that the caller owns.
				mergedImage.PullDown( 25 );
				mergedImage.ToBitmap( composite );

				return new PixelArray( composite );
			}
		}

		/// <summary>
		/// Returns true only when the filter is enabled, CreatedBySoftwareVersion parses, and that
		/// version reaches the minimum or the override is set. An unparseable version returns false
		/// without logging.
		/// </summary>
		private bool IsBrightnessFilterAllowed(IBrightnessSettings brightnessSettings)
		{
			if (brightnessSettings.BrightnessCorrectionEnabled &&
			    System.Version.TryParse(CreatedBySoftwareVersion, out Version createdBy))
			{
				if (createdBy >= MinimumBrightnessFilterVersion ||
					OverrideBrightnessCorrectionVersionLimit)
				{
					return true;
				}
				else
				{
					Log.DebugFormat("Brightness filter not applied. Sdr prior to minimum. SDR '{0}'", Guid);
				}
			}

			return false;
		}

		/// <summary>
		/// Generates a fresh set of profiles for an existing SDR_AllStar recording.
		/// </summary>
		/// <param name="sdr">The recording to reprocess.</param>
		/// <returns>A new SDR_AllStar record populated using the original recording's frames.</returns>
		public static SDR_AllStar Reprocess( SDR_AllStar sdr )
		{
			// Every frame is copied, so the new record shares no images with the source, and
			// passing true re-runs ExtractProfiles on the copies.
			return new SDR_AllStar(
				sdr.Guid,
				(CalibrationRecord_Star) sdr.CalibrationRecord,
				sdr.ScannerInfo,
				new Frame( sdr.Texture.Image.Copy() ),
				new Frame( sdr.Laser_1_On.Image.Copy() ),
				new Frame( sdr.Laser_2_On.Image.Copy() ),
				new Frame( sdr.Laser_3_On.Image.Copy() ),
				new Frame( sdr.Laser_1_2_3.Image.Copy() ),
				true
			);
		}

		public static SDR_AllStar Reprocess( SDR_Star sdr )
		{
			// The combined laser frame is built on a copy of laser 1 maxed with lasers 2 and 3,
			// which leaves the source frames unchanged.
			var laser123 = sdr.Laser_1_On.Image.Copy();
			laser123.Max( sdr.Laser_2_On.Image );
			laser123.Max( sdr.Laser_3_On.Image );

			return new SDR_AllStar(
				sdr.Guid,
				(CalibrationRecord_Star) sdr.CalibrationRecord,
				sdr.ScannerInfo,
				new Frame( sdr.Texture.Image.Copy() ),
				new Frame( sdr.Laser_1_On.Image.Copy() ),
				new Frame( sdr.Laser_2_On.Image.Copy() ),
				new Frame( sdr.Laser_3_On.Image.Copy() ),
				new Frame( laser123 ),
				true
			);
		}

		/// <summary>
		/// The search radius persists across nearest calls, so each query starts from the radius
		/// the previous one settled on.
		/// </summary>
		protected double search_radius;
		int search_count;

		/// <summary>
		/// Widens the square range by 1.5x while it holds fewer than n points. It shrinks the range
		/// by 1.2x when the previous query held more than 10, which keeps queries small as
		/// neighbouring pixels are scanned. The loop ends only once at least n points are found.
		/// Example: starting at 0.1 with a previous count of 0, the first query uses 0.15.
		/// </summary>
		protected PointData[] nearest( KDTree tree, double[] p, int n) {
			object[] rm;
			do
			{
				if ( search_count < n ) { search_radius *= 1.5; }
				else if ( search_count > 0 && search_count > 10 ) { search_radius /= 1.2; }
				double[] lo = { p[0] - search_radius, p[1] - search_radius };
				double[] hi = { p[0] + search_radius, p[1] + search_radius };
				rm = tree.range(lo, hi);
				search_count = rm.GetLength(0);
			} while ( search_count < n );

			// Orders candidates by the larger absolute coordinate difference, not by Euclidean
			// distance; the square range query has already bounded both axes.
			Func<object, double> distanceMeasure = x => ((PointData) x).RectDistance( p );
			// Only the first n slots are sorted; the remaining candidates stay unordered.
			SelectionSortFirst( rm, search_count, n, (a, b) => distanceMeasure( a ) < distanceMeasure( b ) );

			PointData[] pts = new PointData[n];
			for (int i = 0; i < n; i++) {
				pts[i] = (PointData) rm[i];
			}
			return pts;
		}

		internal void insert (KDTree tree, double[] key, object value) {
			tree.insert(key, new PointData { uv2d = key, value = value });
		}

		/// <summary>
		/// Partial selection sort costing about k·n comparisons: each pass swaps the smallest
		/// remaining item among the first n into slot i.
		/// </summary>
		private void SelectionSortFirst (object[] items, int n, int k, Func<object , object, bool> smaller) {
			for (int i = 0; i < k; i++) {
				int min = i;

				for (int j = i+1; j < n; j++) {
					if (smaller( items[j], items[min] )) {
						min = j;
					}
				}

				object tmp = items[i];    items[i] = items[min];     items[min] = tmp;
			}
		}

		/// <summary>
		/// Scans each row for pixels that carry more than one laser bit and collects their laser 1
		/// and laser 2 bits. Every pixel in that row holding one of those bits is flagged blocked.
		/// Columns then do the same for laser 3, matching the row-wise detection of lasers 1 and 2
		/// and the column-wise detection of laser 3. Example: a pixel valued 5 (lasers 1 and 3)
		/// blocks laser-1 pixels across its row and laser-3 pixels down its column.
		/// </summary>
		protected unsafe void AddRowColumnBlockingToMask (ByteArray mask) {
			// make a mask for pixels where only one laser beam appears
			// second beam should not be visible but interpolated between lines
			// this banishes the interpolated line
			int width = mask.Width;
			int height = mask.Height;

			for (int y = 0; y < height; y++) {
				byte* p = mask[y];
				int scanrow_lasers = LaserNone;
				for (int x = 0; x < width; x++) {
					int m = p[x] & LaserAny;
					if (m != LaserNone && m != Laser1Only && m != Laser2Only && m != Laser3Only) {
						scanrow_lasers |= m;
					}
				}
				// Only the laser 1 and laser 2 bits matter row-wise, so an overlap involving only
				// laser 3 leaves the row unchanged.
				int n = scanrow_lasers & (Laser1Or2Only);
				if (n != LaserNone) {
					for (int x = 0; x < width; x++) {
						if ((p [x] & n) != 0) {
							p [x] = (byte) (p [x] | LaserBlocked);
						}
					}
				}
			}

			for (int x = 0; x < width; x++) {
				int scanrow_lasers = LaserNone;
				for (int y = 0; y < height; y++) {
					int m = mask [y][x] & LaserAny;
					if (m != LaserNone && m != Laser1Only && m != Laser2Only && m != Laser3Only) {
						scanrow_lasers |= m;
					}
				}
				int n = scanrow_lasers & Laser3Only;
				if (n != LaserNone) {
					for (int y = 0; y < height; y++) {
						if ((mask [y][x] & n) != 0) {
							*(mask[y] + x) = (byte) (*(mask[y] + x) | LaserBlocked);
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs detection on each single-laser frame, classifies the bright pixels of the combined
		/// frame by nearest detection, and stores the profiles re-detected from each classified
		/// plane.
		/// </summary>
		internal override unsafe void ExtractProfiles()
		{
			// extract profiles from each of the laser frames
			// hole filling is done on laser_1_or_2 and laser_3 profiles
			// where there is loss of laser from complete occlusion
			// or bad reflectance.  This doesn't fill holes for _3 lasers
			// that conincide with 1 or 2 lasers.

			profilesExtracted = true;
			var cr = (CalibrationRecord_Star) CalibrationRecord;
			int width = Laser_1_2_3.Image.Width;
			int height = Laser_1_2_3.Image.Height;
			// The x coordinate is multiplied by the aspect ratio so tree distances match pixel
			// distances in both axes. On 640x480 the ratio is 1.333, so a normalized x of 0.5
			// becomes 0.667.
			double aspectRatio = (double) width / (double) height;
			PixelArray mask = null;
			List<vector> detectedLaser = new List<vector>();

			int D = 2; // kd-tree dimensions
			KDTree[] kd = new KDTree[3];
			for (int i = 0; i < kd.Length; i++) {
				kd[i] = new KDTree(D);
			}
			KDTree kd_all = new KDTree(D); // all detected laser points
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Reset();
			stopwatch.Start();

			// find all laser points
			detectedLaser.Clear();
			// The mask is null at this point, so detection runs over the whole frame.
			detectedLaser = Profile.DetectOnRows(Laser_1_On.Image, mask, CalibrationRecord_Star.DefaultLaserWidth);
			for (int i = 0; i < detectedLaser.Count; i++) {
				vector lp = detectedLaser[i];
				double[] lpu = {lp[0]*aspectRatio, lp[1]};
				kd[0].insert (lpu, lpu);
				// kd_all keeps one entry per key, so a point found by several lasers keeps the
				// first laser in the order 1, 2, 3.
				if (kd_all.search (lpu) == null) {
					insert (kd_all, lpu, 0);
				}
			}
			detectedLaser.Clear();
			detectedLaser = Profile.DetectOnRows(Laser_2_On.Image, mask, CalibrationRecord_Star.DefaultLaserWidth);
			for (int i = 0; i < detectedLaser.Count; i++) {
				vector lp = detectedLaser[i];
				double[] lpu = {lp[0]*aspectRatio, lp[1]};
				kd[1].insert (lpu, lpu);
				if (kd_all.search (lpu) == null) {
					insert (kd_all, lpu, 1);
				}
			}
			detectedLaser.Clear();
			detectedLaser = Profile.DetectOnCols(Laser_3_On.Image, mask, CalibrationRecord_Star.DefaultLaserWidth);
			for (int i = 0; i < detectedLaser.Count; i++) {
				vector lp = detectedLaser[i];
				double[] lpu = {lp[0]*aspectRatio, lp[1]};
				kd[2].insert (lpu, lpu);
				if (kd_all.search (lpu) == null) {
					insert (kd_all, lpu, 2);
				}
			}
			long t0 = stopwatch.ElapsedMilliseconds;
			// With no detections the method returns with profilesExtracted already true, no
			// profiles set and IsModified unchanged.
			if (kd_all.Count == 0) {
				return;
			}

			// make mask for composite image
			// which shows where one or two laser frames have missing laser data
			var combinedLaserImage = new ByteArray( width, height );
			Laser_1_2_3.Image.RedEnhanced( ref combinedLaserImage );
			var laserMask = new ByteArray( width, height );
			long t1 = stopwatch.ElapsedMilliseconds - t0;

			search_radius = 0.1;
			double delta = 0.006;
			// At most about a tenth of the pixels are classified. The cap is checked only at the
			// start of a row, so the final row can run past it.
			int numSamples = width * height / 10;
			double m = combinedLaserImage.Mean;
			// The threshold is the image mean times the relative factor, but never below the
			// absolute minimum.
			int threshold = (int) (m * Profile.RelativeDetectionThreshold);
			threshold = Math.Max( threshold, Profile.AbsoluteDetectionThreshold );
			int thresholdCount = 0;

			for (int y = 0; y < height; y++) {
				if (thresholdCount > numSamples)
					break;
				byte* lpix = combinedLaserImage[y];
				byte* mpix = laserMask[y];
				for (int x = 0; x < width; x++) {
					if (lpix [x] >= threshold) {
						thresholdCount++;
						// Pixel centres are mapped into the same scaled space as the tree keys; x
						// = 0 on a 640-wide image becomes 0.5/640*1.333.
						double yy = ((double) y + .5) / height;
						double xx = ((double) x + .5) / width * aspectRatio;
						double[] p = { xx, yy };
						PointData[] knearest = nearest( kd_all, p, 1 );
						if (knearest != null && knearest.Length >= 1) {
							int s = (int) knearest[0].value;
							// The pixel takes the bit of its nearest laser. Any other laser with a
							// detection inside a ±0.006 square, about 2.9 pixels vertically on a
							// 480-high image, adds its own bit.
							mpix[x] = (byte) (1 << s);
							for (int i = 0; i < 3; i++) {
								if (i != s) {
									double[] lo = { xx - delta, yy - delta };
									double[] hi = { xx + delta, yy + delta };
									object[] rm = kd [i].range (lo, hi);
									if (rm != null && rm.Length >= 1) {
										mpix[x] = (byte) (mpix [x] | (1 << i));
									}
								}
							}
						}
					}
				}
			}
			// Blocking runs after every pixel is classified, because it needs the complete overlap
			// bits for each row and column.
			AddRowColumnBlockingToMask (laserMask);

			long t4 = stopwatch.ElapsedMilliseconds - t1;

			// filter out the extraneous lasers
			var laserPlaneMask = new ByteArray( width, height );
			// The combined image is copied afresh for each plane, then restricted by that plane's
			// mask bit and re-detected along rows, or along columns for laser 3.
			combinedLaserImage.Copy( ref laserPlaneMask );
			laserPlaneMask.Mask( laserMask, 1 );
			detectedLaser.Clear();
			detectedLaser = Profile.DetectOnRows( laserPlaneMask, CalibrationRecord_Star.DefaultLaserWidth);
			SetDetectedProfile(ProfilePlane.Laser1, detectedLaser);

			combinedLaserImage.Copy( ref laserPlaneMask );
			laserPlaneMask.Mask( laserMask, 2 );
			detectedLaser.Clear();
			detectedLaser = Profile.DetectOnRows( laserPlaneMask, CalibrationRecord_Star.DefaultLaserWidth);
			SetDetectedProfile( ProfilePlane.Laser2, detectedLaser );

			combinedLaserImage.Copy( ref laserPlaneMask );
			laserPlaneMask.Mask( laserMask, 4 );
			detectedLaser.Clear();
			detectedLaser = Profile.DetectOnCols( laserPlaneMask, CalibrationRecord_Star.DefaultLaserWidth);
			SetDetectedProfile( ProfilePlane.Laser3, detectedLaser );

			var t5 = stopwatch.ElapsedMilliseconds - t4;

			// These arrays are created here, so they are disposed here once all three planes are
			// stored.
			combinedLaserImage.Dispose();
			laserMask.Dispose();
			laserPlaneMask.Dispose();

			IsModified = true;
		}

		/// <summary>
		/// Releases the combined frame and any M2 data before the base class releases its own
		/// frames.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				if (Laser_1_2_3 != null) {
					Laser_1_2_3.Dispose();
					Laser_1_2_3 = null;
				}

				if (m2Data != null) {
					m2Data.Dispose();
				}
			}
			base.Dispose (disposing);
		}

		/// <summary>
		/// Hides the base member of the same name, so base-class code does not see this frame.
		/// </summary>
		public new Frame Laser_1_2_3;

        /// <summary>
        /// The M2 constructor marks the record V1 and detects all three profiles immediately from
        /// the enhanced red images of the M2 data. Lasers 1 and 2 are detected on rows and laser 3
        /// on columns.
        /// </summary>
        public SDR_AllStar(M2Data data, CalibrationRecord_Star calibrationRecord, ScannerInfo scannerInfo )
			:base(GuidSequential.NewGuid(), calibrationRecord, scannerInfo)
        {
	        Version = SDRVersion.V1;

	        m2Data = data ?? throw new ArgumentNullException(nameof(data));

	        // extract the laser detections now, instead of later especially for
	        // this particular SDR

	        List<vector> detectedLaser = Profile.DetectOnRows(m2Data.Laser1.EnhancedRed, CalibrationRecord_Star.DefaultLaserWidth);
            SetDetectedProfile(ProfilePlane.Laser1, detectedLaser);

            detectedLaser = Profile.DetectOnRows(m2Data.Laser2.EnhancedRed, CalibrationRecord_Star.DefaultLaserWidth);
            SetDetectedProfile(ProfilePlane.Laser2, detectedLaser);

            detectedLaser = Profile.DetectOnCols(m2Data.Laser3.EnhancedRed, CalibrationRecord_Star.DefaultLaserWidth);
            SetDetectedProfile(ProfilePlane.Laser3, detectedLaser);
        }

		public SDR_AllStar(CalibrationRecord_Star calibrationRecord, ScannerInfo scannerInfo,Frame texture, Frame laser1, Frame laser2, Frame laser3, Frame laser123)
			: this(GuidSequential.NewGuid(), calibrationRecord, scannerInfo,texture, laser1, laser2, laser3, laser123, true)
		{
		}
			
		public SDR_AllStar(CalibrationRecord_Star calibrationRecord, ScannerInfo scannerInfo, 
			Frame texture, Frame laser1, Frame laser2, Frame laser3, Frame laser123, bool extractProfiles)
			: this(GuidSequential.NewGuid(), calibrationRecord, scannerInfo, texture, laser1, laser2, laser3, laser123, extractProfiles)
		{
		}

		/// <summary>
		/// Passes false to the base constructor and runs ExtractProfiles only after Laser_1_2_3 is
		/// assigned, because extraction reads that frame.
		/// </summary>
		public SDR_AllStar(Guid guid, CalibrationRecord_Star calibrationRecord,  ScannerInfo scannerInfo,
			Frame texture, Frame laser1, Frame laser2, Frame laser3, Frame laser123, bool extractProfiles) 
			: base(guid, calibrationRecord, scannerInfo, texture, laser1, laser2, laser3, false)
		{
			Version = SDRVersion.V2;
			// Stamps V2 on the record and on all five frames.
			texture.Version = 
				laser1.Version = 
				laser2.Version = 
				laser3.Version = 
				laser123.Version = SDRVersion.V2;
			Laser_1_2_3 = laser123;

			if (extractProfiles)
			{
				this.ExtractProfiles();
			}
		}

		public SDR_AllStar(){
		}

		/// <summary>
		/// M2 records write each M2 JPEG stream, rewound to its start so the whole stream is
		/// copied, together with its XML and the profile points. Other records write the base
		/// frames followed by the combined laser frame.
		/// </summary>
		protected override void ToStream (ZipFile zip)
		{
			if (m2Data != null) {
				m2Data.Texture.Jpeg.Seek(0 , SeekOrigin.Begin);
				zip.AddFileStream("texture.jpg", "images", m2Data.Texture.Jpeg);
				zip.AddFileStream("texture.xml", "images", m2Data.Texture);

				m2Data.Laser1.Jpeg.Seek(0 , SeekOrigin.Begin);
				zip.AddFileStream("Laser_1_On.jpg", "images", m2Data.Laser1.Jpeg);
				zip.AddFileStream("Laser_1_On.xml", "images", m2Data.Laser1);

				m2Data.Laser2.Jpeg.Seek(0 , SeekOrigin.Begin);
				zip.AddFileStream("Laser_2_On.jpg", "images", m2Data.Laser2.Jpeg);
				zip.AddFileStream("Laser_2_On.xml", "images", m2Data.Laser2);	

				m2Data.Laser3.Jpeg.Seek(0 , SeekOrigin.Begin);
				zip.AddFileStream("Laser_3_On.jpg", "images", m2Data.Laser3.Jpeg);
				zip.AddFileStream("Laser_3_On.xml", "images", m2Data.Laser3);

                m2Data.Laser123.Jpeg.Seek(0, SeekOrigin.Begin);
	            zip.AddFileStream("Laser_1_2_3.jpg", "images", m2Data.Laser123.Jpeg);
	            zip.AddFileStream("Laser_1_2_3.xml", "images", m2Data.Laser123);

				WriteProfilePointsToStream(zip);
			}
			else {
				base.ToStream (zip);
				Laser_1_2_3.ToStream ( zip, "Laser_1_2_3" );
			}
		}

		protected override void FromStream (ZipFile zip)
		{
			base.FromStream (zip);
			// The combined laser frame is read after the base frames, using this record's Version.
			Laser_1_2_3 = Frame.FromStream( zip, "Laser_1_2_3", Version );
		}
	}
}
