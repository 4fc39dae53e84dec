/*
 * Holds a three-laser scan record: the base texture frame plus one laser-on frame per laser. It
 * detects each laser's stripe as a list of image-space points, drops short glitchy runs, and maps
 * filtered points to object space through CalibrationRecord_Star. It estimates how far lasers 1
 * and 2 sit in z from laser 3, draws composite preview images, and reads and writes its frames and
 * point lists as named zip entries. Detection is lazy. Every public getter, the composite drawing
 * and ToStream first run ExtractProfiles if profilesExtracted is false, and loading from a stream
 * marks profiles as already extracted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;
using Galtetec.Compression.SdrZip;
using Galtetec.Geometry;
using Galtetec.ImageProcessing;
using Silhouette.Common.Util;
using Silhouette.Processing.Calibration;
using Texture = Silhouette.Processing.ScanDataRecord.Frame;

namespace Silhouette.Processing.ScanDataRecord
{
    /// <summary>
    /// The XML type name differs from the class name, so serialized data carries the name
    /// SDR_3Laser rather than SDR_Star.
    /// </summary>
    [XmlType(TypeName = "SDR_3Laser")]
    public class SDR_Star : SDR_ImageWithLaserDetections
    {
        /// <summary>
        /// Set at the start of ExtractProfiles and at the end of FromStream. Getters check it so
        /// detection runs only once per record.
        /// </summary>
        internal bool profilesExtracted = false;

        public Frame LeftLaserOn;                    // on frames from the Silhouette Star camera

        public Frame RightLaserOn;                    // on frames from the Silhouette Star camera

        /// <summary>
        /// Laser 1 and laser 2 stripes are detected along rows and the laser 3 stripe along
        /// columns. All three frames must be set before ExtractProfiles or GetCompositeImage runs.
        /// </summary>
        public Frame Laser_1_On;

        public Frame Laser_2_On;

        public Frame Laser_3_On;

        public static readonly double ContinuityThreshold = 5;           // in mm

        // filter out glitches of up to 7 consecutive points
        public static readonly int ProfileGlitchThreshold = 7;

        /// <summary>
        /// overload Dispose so the laser frames can be disposed
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Each frame is disposed and then set to null, so a second Dispose call skips it. Once
            // ProfilePoints is null, the profile getters cannot be used.
            if (disposing)
            {
                if (Laser_1_On != null)
                {
                    Laser_1_On.Dispose();
                    Laser_1_On = null;
                }

                if (Laser_2_On != null)
                {
                    Laser_2_On.Dispose();
                    Laser_2_On = null;
                }

                if (Laser_3_On != null)
                {
                    Laser_3_On.Dispose();
                    Laser_3_On = null;
                }
                if (LeftLaserOn != null)
                {
                    LeftLaserOn.Dispose();
                    LeftLaserOn = null;
                }
                if (RightLaserOn != null)
                {
                    RightLaserOn.Dispose();
                    RightLaserOn = null;
                }
                ProfilePoints = null;
            }

            // The base class is always called, even when disposing is false, so it can release its
            // own resources.
            base.Dispose(disposing);
        }

        /// <summary>
        /// The detected list is stored as a copy made with GetRange. ExtractProfiles clears and
        /// reuses its raw list after this call, so storing the caller's list itself would leave the
        /// detected profile empty.
        /// </summary>
        internal override void SetDetectedProfile(ProfilePlane laser, List<vector> raw_uv)
        {
            // store the raw profile point list
            ProfilePoints[(int)laser][(int) ProfileType.Detected] = raw_uv.GetRange(0, raw_uv.Count);

            // filter the detection for glitches
            List<vector> filtered_uv = RemoveGlitches(raw_uv);

            // store the filtered profile point list
            SetFilteredProfile(laser, filtered_uv);
        }


        /// <summary>
        /// Splits the points into runs where each step to the next point is shorter than four times
        /// the median step. Only runs longer than ProfileGlitchThreshold are kept. For example,
        /// take 20 points one unit apart where point 10 jumps 50 units away. The median step is 1
        /// and the threshold 4, so points 0–9 (10 points) and 11–19 (9 points) are kept and the
        /// lone point 10 is dropped.
        /// </summary>
        internal override List<vector> RemoveGlitches(List<vector> raw_uv)
        {
            List<vector> profile = new List<vector>(raw_uv.Count);
            // Fewer points than the threshold can never form a long enough run, so the result is
            // an empty list. The check for fewer than 2 points also guarantees at least one
            // distance for the median.
            if (raw_uv.Count < ProfileGlitchThreshold ||
                raw_uv.Count < 2)
            {
                return profile;
            }

            // estimate the continuity threshold based on the median
            List<double> distances = new List<double>(raw_uv.Count - 1);
            for (int i = 0; i < raw_uv.Count - 1; i++)
            {
                distances.Add((raw_uv[i] - raw_uv[i + 1]).Norm);
            }

            distances.Sort();
            // The index Count/2 takes the upper middle value when the count is even; for example,
            // index 2 of 4 sorted distances. If most steps are zero, the median is 0 and no step
            // passes the strict "< threshold" test. Every run then has one point and the result is
            // empty.
            double median = distances[distances.Count/2];           
            double threshold = median * 4f;

            int ix = 0;
            while (ix < raw_uv.Count)
            {
                // find the end of this sequence
                int ixNext = ix;
                // Extends the run while the next step stays under the threshold. ixNext ends at
                // the last point of the run, so the run length is ixNext - ix + 1.
                while (ixNext < (raw_uv.Count - 1) &&
                    (raw_uv[ixNext] - raw_uv[ixNext + 1]).Norm < threshold)
                {
                    ixNext++;
                }

                // if this is a long enough stretch of detections, make it part of the profile
                if ((ixNext - ix + 1) > ProfileGlitchThreshold)
                {
                    profile.AddRange(raw_uv.GetRange(ix, ixNext - ix + 1));
                }

                // Moving past the run's last point starts the next run at the first point after a
                // large jump.
                ix = ixNext + 1;
            }

            return profile;
        }

        /// <summary>
        /// Stores a copy of the list and marks the record modified, so later changes to the
        /// caller's list do not affect the stored profile.
        /// </summary>
        internal override void SetFilteredProfile(ProfilePlane laser, List<vector> filt_uv)
        {
            // store the filtered profile
            ProfilePoints[(int)laser][(int) ProfileType.Filtered] = filt_uv.GetRange(0, filt_uv.Count);

            IsModified = true;
        }


        /// <summary>
        /// Runs extraction first if needed. It throws for the Interpolated type, since only
        /// Detected and Filtered lists exist. In image space it returns the stored list itself, so
        /// a caller that mutates the result changes the record. In object space it returns the
        /// result of the laser's calibration mapping.
        /// </summary>
        internal override List<vector> GetProfile(ProfilePlane laser, ProfileType type, ProfileSpace space)
        {
            if (profilesExtracted == false)
            {
                ExtractProfiles();
            }

            if (type == ProfileType.Interpolated)
            {
                throw new ArgumentOutOfRangeException("Interpolated profile type not supported by 3 laser SDR");
            }

            // return an empty profile
            List<vector> profile = ProfilePoints[(int)laser][(int)type];
            if (profile.Count == 0)
            {
                return profile;
            }

            if (space == ProfileSpace.Image)
            {
                // default profile type is Image space
                return profile;
            }
            else
            {
                // The cast throws InvalidCastException if the record was built with any other
                // calibration type.
                CalibrationRecord_Star calibration = (CalibrationRecord_Star)CalibrationRecord;
                List<vector> transformedProfile = new List<vector>(profile.Count);
                // Any plane other than Laser1 or Laser2 uses the laser 3 mapping.
                if (laser == ProfilePlane.Laser1)
                {
                    transformedProfile = calibration.Laser1Mapping(profile);
                }
                else if (laser == ProfilePlane.Laser2)
                {
                    transformedProfile = calibration.Laser2Mapping(profile);
                }
                else
                {
                    transformedProfile = calibration.Laser3Mapping(profile);
                }

                return transformedProfile;
            }
        }

        /// <summary>
        /// Returns the filtered image-space profiles in the order laser 1, 2, 3.
        /// </summary>
        public override List<vector>[] GetProfiles()
        {
            if (profilesExtracted == false)
            {
                ExtractProfiles();
            }

            return GetProfiles(ProfileSpace.Image);
        }

        /// <summary>
        /// Returns image-space profiles of the requested type in the order laser 1, 2, 3.
        /// Interpolated throws through GetProfile.
        /// </summary>
        public override List<vector>[] GetProfiles(ProfileType type)
        {
            if (profilesExtracted == false)
            {
                ExtractProfiles();
            }

            return new List<vector>[]{
                GetProfile(ProfilePlane.Laser1, type, ProfileSpace.Image),
                GetProfile(ProfilePlane.Laser2, type, ProfileSpace.Image),
                GetProfile(ProfilePlane.Laser3, type, ProfileSpace.Image)
            };
        }

        /// <summary>
        /// Returns filtered profiles in the requested space in the order laser 1, 2, 3.
        /// </summary>
        public List<vector>[] GetProfiles(ProfileSpace space)
        {
            if (profilesExtracted == false)
            {
                ExtractProfiles();
            }

            return new List<vector>[]{
                GetProfile(ProfilePlane.Laser1, ProfileType.Filtered, space),
                GetProfile(ProfilePlane.Laser2, ProfileType.Filtered, space),
                GetProfile(ProfilePlane.Laser3, ProfileType.Filtered, space)
            };
        }

        /// <summary>
        /// Draws the texture into composite, then optionally overlays the laser images and the
        /// filtered detection points. The bitmap must be 4:3; for example, 2048×1536 passes because
        /// 2048·3 = 1536·4 = 6144.
        /// </summary>
        public override void GetCompositeImage(Bitmap composite, bool lasers, bool detections, bool interpolated)
        {
            if (profilesExtracted == false)
            {
                ExtractProfiles();
            }

            if ((composite.Width * 3) != (composite.Height * 4))
            {
                throw new ArgumentException("image aspect ratio must be 4 x 3");
            }
            
            Texture.Image.ToBitmap(composite);
            // The bitmap serves as the exchange buffer between pixel arrays. The texture is copied
            // into composite_array first because composite is then overwritten by the combined
            // laser image. The laser image is read back into lr_array and combined with the saved
            // texture, and the result is written back.
            if (lasers)
            {
                // keep a copy of the texture image
                PixelArray composite_array = new PixelArray(composite);
                
                // draw the brightest of the three laser images
                PixelArray l2_array = Laser_2_On.Image.Copy();
                // Operates on a copy of laser 2, so the stored Laser_2_On image is not changed.
                l2_array.Max(Laser_1_On.Image);
                l2_array.Max(Laser_3_On.Image);
                l2_array.ToBitmap(composite);
                l2_array.Dispose();

                // combine the laser image with the texture image
                PixelArray lr_array = new PixelArray(composite);
                composite_array.Max(lr_array);
                composite_array.ToBitmap(composite);

                composite_array.Dispose();
                lr_array.Dispose();
            }

            if (detections)
            {
                // The loop index is cast to ProfilePlane, so this relies on planes 0 to 2 matching
                // the ProfilePoints rows.
                for (int index = 0; index < ProfilePoints.Length; index ++)
                {
                    List<vector> profile = GetProfile((ProfilePlane)index, ProfileType.Filtered, ProfileSpace.Image);
                    if (profile != null && profile.Count > 0)
                    {
                        foreach (vector uv in profile)
                        {
                            // The uv values are fractions of the image size. For example, uv (0.5,
                            // 0.25) on 2048×1536 gives pixel (1024, 384). A value of 1 or more
                            // lands outside the bitmap, where SetPixel throws.
                            int v = (int)(uv[1] * composite.Height);
                            int u = (int)(uv[0] * composite.Width);
                            composite.SetPixel(u, v, Color.Cyan);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ExtractProfiles sets only the z component. It holds the z gap from this laser to laser 3
        /// in object space, or 0 when the nearest points are 2 or more units apart in x and y.
        /// </summary>
        internal vector laser2_offset = new vector(3);
        internal vector laser1_offset = new vector(3);
        
        // indexed by laser plane, then by profile type (raw, filtered)
        protected List<vector>[][] ProfilePoints = new List<vector>[][]{
            new List<vector>[]{
                new List<vector>(), // raw detections, global scale image space
                new List<vector>()  // filtered detections, global scale image space
            },

            new List<vector>[]{
                new List<vector>(), // raw detections, global scale image space
                new List<vector>()  // filtered detections, global scale image space
            },

            new List<vector>[]{
                new List<vector>(), // raw detections, global scale image space
                new List<vector>()  // filtered detections, global scale image space
            }
        };

        /// <summary>
        /// Leaves all laser frames null and profiles unextracted. The frames must be assigned, for
        /// example by FromStream, before extraction or drawing.
        /// </summary>
        protected SDR_Star(Guid guid, CalibrationRecord_Star calibrationRecord, ScannerInfo scannerInfo)
            : base(guid, calibrationRecord, scannerInfo, null)
        {
        }

        /// <summary>
        /// Uses a new sequential guid and extracts profiles immediately.
        /// </summary>
        public SDR_Star(CalibrationRecord_Star calibrationRecord, ScannerInfo scannerInfo,
            Texture texture, Texture laser1, Texture laser2, Texture laser3)
            : this(GuidSequential.NewGuid(), calibrationRecord, scannerInfo, texture, laser1, laser2, laser3, true)
        {
        }

        /// <summary>
        /// Creates a 3 laser SDR with a new sequential guid.
        /// </summary>
        /// <param name="calibrationRecord"></param>
        /// <param name="scannerInfo"></param>
        /// <param name="texture"></param>
        /// <param name="laser1"></param>
        /// <param name="laser2"></param>
        /// <param name="laser3"></param>
        /// <param name="extractProfiles">if false, profile extraction would be deffered until first use</param>
        public SDR_Star(CalibrationRecord_Star calibrationRecord, ScannerInfo scannerInfo,
            Texture texture, Texture laser1, Texture laser2, Texture laser3, bool extractProfiles)
            : this(GuidSequential.NewGuid(), calibrationRecord, scannerInfo, texture, laser1, laser2, laser3, extractProfiles)
        {
        }

        /// <summary>
        /// The frames are assigned before ExtractProfiles because detection reads them. With
        /// extractProfiles set to false, detection is deferred to the first getter, composite
        /// drawing or ToStream.
        /// </summary>
        public SDR_Star(Guid guid, CalibrationRecord_Star calibrationRecord, ScannerInfo scannerInfo,
            Texture texture, Texture laser1, Texture laser2, Texture laser3, bool extractProfiles)
            : base(guid, calibrationRecord, scannerInfo, texture)
        {
            Laser_1_On = laser1;
            Laser_2_On = laser2;
            Laser_3_On = laser3;
            if (extractProfiles)
            {
                ExtractProfiles();
            }
        }

        internal override void ExtractProfiles()
        {
            // The flag is set before the GetProfile calls below. Those calls would otherwise see
            // it as false and start extraction again, recursing.
            profilesExtracted = true;
            PixelArray maskArray = null;

            // Laser 1
            List<vector> raw_uvs = Profile.DetectOnRows(Laser_1_On.Image, maskArray, CalibrationRecord_Star.DefaultLaserWidth);
            SetDetectedProfile(ProfilePlane.Laser1, raw_uvs);
            // Clearing is possible because SetDetectedProfile stored a copy. The variable is then
            // reassigned to a new detection list.
            raw_uvs.Clear();

            // Laser 2
            raw_uvs = Profile.DetectOnRows(Laser_2_On.Image, maskArray, CalibrationRecord_Star.DefaultLaserWidth);
            SetDetectedProfile(ProfilePlane.Laser2, raw_uvs);
            raw_uvs.Clear();
            
            // Laser 3
            raw_uvs = Profile.DetectOnCols(Laser_3_On.Image, maskArray, CalibrationRecord_Star.DefaultLaserWidth);
            SetDetectedProfile(ProfilePlane.Laser3, raw_uvs);

            IsModified = true;

            // estimate the offsets of lasers 1 and 2 relative to laser 3 in object space
            List<vector> profile_laser1_uvs = GetProfile(ProfilePlane.Laser1, ProfileType.Filtered, ProfileSpace.Object);
            List<vector> profile_laser2_uvs = GetProfile(ProfilePlane.Laser2, ProfileType.Filtered, ProfileSpace.Object);
            List<vector> profile_laser3_uvs = GetProfile(ProfilePlane.Laser3, ProfileType.Filtered, ProfileSpace.Object);

            // Without laser 3 points there is nothing to measure against, so both offsets keep
            // their current values.
            if (profile_laser3_uvs.Count == 0)
            {
                return;
            }

            // u.y and d.y bound the laser 3 profile in y. Only laser 1 and 2 points inside that
            // band are compared below.
            vector u = vector.Max(profile_laser3_uvs);
            vector d = vector.Min(profile_laser3_uvs);

            vector diff = new vector(3);
            if (profile_laser2_uvs.Count > 0)
            {
                // The starting candidate is the gap between the two first points, so the search
                // always has a value to improve on.
                diff = profile_laser3_uvs[0] - profile_laser2_uvs[0];
                int ix2 = 0;
                // Treats the laser 2 list as running from high y to low y. It skips points until
                // the next one falls at or below the top of laser 3, then the loop below stops at
                // the first point at or below the bottom of laser 3.
                while ((ix2 < (profile_laser2_uvs.Count - 1)) &&
                    (profile_laser2_uvs[ix2 + 1].y > u.y))
                {
                    ix2 ++;
                }

                // find the shortest diff between laser 3 and 2
                while ((ix2 < profile_laser2_uvs.Count) &&
                    (profile_laser2_uvs[ix2].y > d.y))
                {
                    // Compares each laser 2 point in the band with every laser 3 point, which
                    // costs about n2·n3 operations, and keeps the smallest squared distance.
                    for (int ix3 = 0; ix3 < profile_laser3_uvs.Count; ix3 ++)
                    {
                        vector test_diff = profile_laser3_uvs[ix3] - profile_laser2_uvs[ix2];
                        if (test_diff.NormSqr < diff.NormSqr)
                        {
                            diff = test_diff;
                        }
                    }

                    ix2 ++;
                }
            }

            // The z gap is used only if the closest pair is under 2 units apart in x and y,
            // meaning under 4 squared. For example, diff (1, 1, 3) gives 2 < 4, so the z offset is
            // 3. Diff (2, 0, 5) gives 4, which is not below 4, so the offset is 0.
            if (diff.x * diff.x + diff.y * diff.y < 4)
            {
                laser2_offset.z = diff.z;
            }
            else
            {
                // the lasers are off axis
                laser2_offset.z = 0;
            }

            // The search for laser 1 repeats the laser 2 search above against the same laser 3
            // bounds.
            diff = new vector(3);
            if (profile_laser1_uvs.Count > 0)
            {
                diff = profile_laser3_uvs[0] - profile_laser1_uvs[0];
                int ix1 = 0;
                while ((ix1 < (profile_laser1_uvs.Count - 1)) &&
                    (profile_laser1_uvs[ix1 + 1].y > u.y))
                {
                    ix1 ++;
                }

                // find the shortest diff between laser 3 and 1
                while ((ix1 < profile_laser1_uvs.Count) &&
                    (profile_laser1_uvs[ix1].y > d.y))
                {
                    for (int ix3 = 0; ix3 < profile_laser3_uvs.Count; ix3 ++)
                    {
                        vector test_diff = profile_laser3_uvs[ix3] - profile_laser1_uvs[ix1];
                        if (test_diff.NormSqr < diff.NormSqr)
                        {
                            diff = test_diff;
                        }
                    }

                    ix1 ++;
                }
            }

            if (diff.x * diff.x + diff.y * diff.y < 4)
            {
                laser1_offset.z = diff.z;
            }
            else
            {
                // the lasers are off axis
                laser1_offset.z = 0;
            }
        }

        /// <summary>
        /// XML serialization requires a public parameterless constructor. The frames stay null
        /// until assigned.
        /// </summary>
        public SDR_Star() {}

        /// <summary>
        /// Extraction runs before saving so the six profile entries hold real detections rather
        /// than empty lists. The entry names written here must match the names FromStream reads.
        /// </summary>
        protected override void ToStream(ZipFile zip)
        {
            // make sure to extract the profiles before saving
            if (profilesExtracted == false)
            {
                ExtractProfiles();
            }

            base.ToStream(zip);

            Laser_2_On.ToStream(zip, "Laser_2_On");
            Laser_1_On.ToStream(zip, "Laser_1_On");
            Laser_3_On.ToStream(zip, "Laser_3_On");

            WriteProfilePointsToStream(zip);
        }

        /// <summary>
        /// Writes one entry for each laser and list type. The names follow the pattern
        /// Laser_&lt;n&gt;_Detected or Laser_&lt;n&gt;_Filtered and must stay in step with
        /// FromStream.
        /// </summary>
        protected void WriteProfilePointsToStream(ZipFile zip)
        {
            PointsToStream(ProfilePoints[(int)ProfilePlane.Laser1][(int)ProfileType.Detected], "Laser_1_Detected", zip);
            PointsToStream(ProfilePoints[(int)ProfilePlane.Laser1][(int)ProfileType.Filtered], "Laser_1_Filtered", zip);
            PointsToStream(ProfilePoints[(int)ProfilePlane.Laser2][(int)ProfileType.Detected], "Laser_2_Detected", zip);
            PointsToStream(ProfilePoints[(int)ProfilePlane.Laser2][(int)ProfileType.Filtered], "Laser_2_Filtered", zip);
            PointsToStream(ProfilePoints[(int)ProfilePlane.Laser3][(int)ProfileType.Detected], "Laser_3_Detected", zip);
            PointsToStream(ProfilePoints[(int)ProfilePlane.Laser3][(int)ProfileType.Filtered], "Laser_3_Filtered", zip);
        }

        /// <summary>
        /// The base is read first, and Version is then passed to each frame read. The profiles are
        /// loaded from their stored entries instead of being detected again.
        /// </summary>
        protected override void FromStream(ZipFile zip)
        {
            base.FromStream(zip);

            Laser_1_On = Frame.FromStream(zip, "Laser_1_On", Version);
            Laser_2_On = Frame.FromStream(zip, "Laser_2_On", Version);
            Laser_3_On = Frame.FromStream(zip, "Laser_3_On", Version);

            ProfilePoints[(int)ProfilePlane.Laser1][(int)ProfileType.Detected] =
                PointsFromStream("Laser_1_Detected", zip);
            ProfilePoints[(int)ProfilePlane.Laser1][(int)ProfileType.Filtered] =
                PointsFromStream("Laser_1_Filtered", zip);

            ProfilePoints[(int)ProfilePlane.Laser2][(int)ProfileType.Detected] =
                PointsFromStream("Laser_2_Detected", zip);
            ProfilePoints[(int)ProfilePlane.Laser2][(int)ProfileType.Filtered] =
                PointsFromStream("Laser_2_Filtered", zip);

            ProfilePoints[(int)ProfilePlane.Laser3][(int)ProfileType.Detected] =
                PointsFromStream("Laser_3_Detected", zip);
            ProfilePoints[(int)ProfilePlane.Laser3][(int)ProfileType.Filtered] =
                PointsFromStream("Laser_3_Filtered", zip);

            // Marking the profiles as extracted stops the getters from running detection again and
            // overwriting the loaded lists.
            profilesExtracted = true;
        }
    }
}
