/*
 * Models the Star camera and three laser planes, and fits that model from calibration images.
 * Image points are normalised u,v coordinates. LensMapping projects a camera-frame point through
 * LensMatrix and then applies RadialDistortionModel. LensInverse removes the distortion and
 * multiplies by LensInverseMatrix to get a viewing ray, which each LaserNMapping intersects with
 * its plane. CalibrateFromImages runs the fitting. It detects fiducial blobs and orders them
 * against design-value projections. It fits the lens twice with CalibrateCameraLens, removing
 * distortion in between, and then fits each laser plane with CalibrateLaserPlane, dropping
 * outliers on each pass.
 */
using Galtetec.Geometry;
using Galtetec.ImageProcessing;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Silhouette.Processing.Calibration
{
    /// <summary>
    /// Holds one camera's lens matrices, three laser planes and lens distortion data. It also
    /// carries the static routines that estimate these values from fiducial and laser images.
    /// </summary>
    public class CalibrationRecord_Star : CalibrationRecord
    {
        /// <summary>
        /// Shared by every record, including the static calibration routines.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(CalibrationRecord_Star));

        public string InternalCameraModelNumber { get; set; }
        public string InternalCameraRevisionNumber { get; set; }
        public string InternalCameraSerialNumber { get; set; }

        /// <summary>
        /// Each plane is used with the convention normal·p + offset = 0 in camera coordinates. The
        /// mapping methods solve that equation for the distance along a viewing ray.
        /// </summary>
        public plane Laser3 { get; set; }
        public plane Laser2 { get; set; }
        public plane Laser1 { get; set; }

        /// <summary>
        /// LensMatrix maps a camera-frame point to homogeneous image coordinates. LensInverseMatrix
        /// maps the homogeneous image point back to a ray. The constructors set one from the other,
        /// and LensCentre reads the third column of LensMatrix.
        /// </summary>
        public double[][] LensMatrix;
        public double[][] LensInverseMatrix;

        /// <summary>
        /// Stored per record. The laser detection in CalibrateFromImages uses half of
        /// DefaultLaserWidth instead.
        /// </summary>
        public double LaserWidth { get; set; }
        public ColorTemperature ColorTemperature { get; set; }
        public RadialDistortionModelCoefficients DistortionModelCoefficients { get; set; }

        /// <summary>
        /// Cached distortion model, built on the first Rdm read. CalibrateFromImages also writes it
        /// directly.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        private RadialDistortionModel rdm;
        /// <summary>
        /// Built lazily from LensCentre, ModelNumber and DistortionModelCoefficients. Set
        /// LensMatrix and those values before the first read, because later changes do not rebuild
        /// the cached model.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public RadialDistortionModel Rdm { 
            get 
            {
                if (rdm == null)
                {
                    // An M2 model cannot be built without coefficients, so this warning is logged
                    // just before the constructor below throws ArgumentNullException.
                    if (DistortionModelCoefficients == null && ModelNumber == (int)ScanDataRecord.CameraModel.SilhouetteStarM2)
                    {
                        Log.Warn("M2 Calibration record does not contain the distortion model coefficients");
                    }
                    rdm = new RadialDistortionModel(this.LensCentre, (ScanDataRecord.CameraModel)ModelNumber, DistortionModelCoefficients);
                }
                return rdm; 
            } 
        }
       

		public static readonly double DefaultLaserWidth = 0.0146484375;//15.0/1024;

        /// <summary>
        /// Precomputes two 10000-entry lookup tables indexed by squared scaled radius from the lens
        /// centre. RadialDistortion multiplies a centred point by one table's factor.
        /// RadialCorrection divides a point by the other table's factor.
        /// </summary>
        public class RadialDistortionModel
        {
            /// <summary>
            /// Table length. Any squared radius index at or beyond it is clamped to the last entry.
            /// </summary>
            private const int radial_lut_len = 10000;
            private double focal_length;
            private double pixel_size;
            private vector sensor_size;
            /// <summary>
            /// Per-axis factor from normalised image offset to table units, so that u²+v² of the
            /// scaled offset is directly the table index.
            /// </summary>
            private vector radial_lut_scale;
            /// <summary>
            /// Centre about which radii are measured. Points are shifted by it before the lookup
            /// and shifted back after it.
            /// </summary>
            private vector lens_centre;

            /// <summary>
            /// Suitable only for the 3MP and 5MP models, because M2 requires coefficients and would
            /// throw here.
            /// </summary>
            public RadialDistortionModel(vector lens_centre, ScanDataRecord.CameraModel cameraModel)
                : this(lens_centre, cameraModel, null)
            {
            }

            /// <summary>
            /// Filled once by the Init method chosen in the constructor and never changed
            /// afterwards.
            /// </summary>
            private double[] RadialDistortionLut = new double[radial_lut_len];
            private double[] RadialCorrectionLut = new double[radial_lut_len];

            /// <summary>
            /// Chooses the table builder by camera model. M2 needs non-null, valid coefficients.
            /// Any model other than the three listed throws ArgumentOutOfRangeException.
            /// </summary>
            public RadialDistortionModel(vector lens_centre, ScanDataRecord.CameraModel cameraModel, RadialDistortionModelCoefficients coefficients)
            {
                this.lens_centre = lens_centre;
                switch (cameraModel)
                {
                    case ScanDataRecord.CameraModel.SilhouetteStar3MP:
                        Init3MpCameraModel();
                        break;
                    case ScanDataRecord.CameraModel.SilhouetteStar5MP:
                        Init5MpCameraModel();
                        break;
                    case ScanDataRecord.CameraModel.SilhouetteStarM2:
                        if (coefficients == null)
                        {
                            throw new ArgumentNullException("coefficients");
                        }
                        InitM2CameraModel(coefficients);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("cameraModel", "Unsupported camera model");
                }
            }

            /// <summary>
            /// Builds the 3MP tables by piecewise-linear interpolation of four fixed points. Each
            /// point pairs a tangent normalised to the maximum field angle with the factor by which
            /// the radius shrinks at that tangent.
            /// </summary>
            private void Init3MpCameraModel()
            {
                // 3MP lens calibration parameters
                focal_length = 8.382924;
                pixel_size = 3.2e-3;//mm
                sensor_size = new vector(ScanDataRecord.CameraSensorSize.SilhouetteStar3MP.Width, ScanDataRecord.CameraSensorSize.SilhouetteStar3MP.Height);

                // The below assumes that the lens' linearity sags by 1.2% @ 27.5deg. Increase/Decrease if that's not the case
                double max_tan_angle = Math.Tan(27.5 * Math.PI / 180.0);
                double[] distortionFitX = { 0.0, 0.20, 0.40, 1.00 }; // This is the calculated tangent of the angle
                double[] distortionFitY = { 1.0000, 0.9988, 0.9960, 0.98 }; // The normalised radial distortion (where near 1, far < 1)

                double[] distortionFitY2 = new double[4]; // The distorted tangent: tangent multiplied by the normalised radial distortion
                for (int i = 0; i < distortionFitX.Length; ++i)
                {
                    distortionFitY2[i] = distortionFitX[i] * distortionFitY[i];
                }

                int max_radial_lut_distance_squared = 9500; //the max radial position(squared) up to which this table will be interpolated for
                
                // Offset × sensor size × pixel size / focal length gives a tangent. Dividing by
                // max_tan_angle normalises it, and multiplying by √9500 makes the maximum field
                // angle land on index 9500.
                radial_lut_scale = ((sensor_size * pixel_size) / focal_length / max_tan_angle) * Math.Sqrt(max_radial_lut_distance_squared);
                for (int i = 0; i < radial_lut_len; i++)
                {
                    // Inverts the index scaling: entry i holds normalised tangent x = √(i/9500).
                    // For example, i = 855 gives x = 0.3.
                    double x = Math.Sqrt((double)i / max_radial_lut_distance_squared);
                    int k = 1;
                    // Finds the first breakpoint k that is not below x, capped at the last
                    // breakpoint, so values beyond 1.0 extrapolate along the final segment.
                    for (; k < distortionFitX.Length - 1 && x > distortionFitX[k]; k++) { }
                    int j = k - 1;
                    double fx = 0.0;
                    // Linear interpolation between breakpoints j and k. For x = 0.3, k = 2 and j =
                    // 1, so fx = 0.9988 + (0.9960 − 0.9988) × 0.1/0.2 = 0.9974.
                    fx = distortionFitY[j] + (distortionFitY[k] - distortionFitY[j]) * (x - distortionFitX[j]) / (distortionFitX[k] - distortionFitX[j]);
                    RadialDistortionLut[i] = fx;//here RadialDistortionLut is simply the normalized radial distortion for a given squared radial position
                    
                    k = 1;
                    // Searches the same way, but against the distorted tangents {0, 0.1998,
                    // 0.3984, 0.98}, so the index is read as an already distorted radius.
                    for (; k < distortionFitY2.Length - 1 && x > distortionFitY2[k]; k++) { }
                    j = k - 1;
                    fx = 0.0;
                    // Interpolates the same factors between the distorted breakpoints.
                    // RadialCorrection can then divide a distorted point by the factor that
                    // produced it.
                    fx = distortionFitY[j] + (distortionFitY[k] - distortionFitY[j]) * (x - distortionFitY2[j]) / (distortionFitY2[k] - distortionFitY2[j]);
                    RadialCorrectionLut[i] = fx; //here RadialCorrectionLut holds the same information as RadialDistortionLut, indexed by the distorted position instead
                }

           }

            /// <summary>
            /// Builds the 5MP tables from two fixed fifth-degree polynomials in the squared
            /// tangent. The X coefficients fill the distortion table and the Y coefficients fill
            /// the correction table.
            /// </summary>
            private void Init5MpCameraModel()
            {
                // 5MP lens calibration parameters
                focal_length = 7.741935; // mm
                pixel_size = 2.2e-3; // mm
                sensor_size = new vector(ScanDataRecord.CameraSensorSize.SilhouetteStar5MP.Width, ScanDataRecord.CameraSensorSize.SilhouetteStar5MP.Height);

                double max_tan_angle = 0.234574766969;
                double[] distortionCoeffsX = new double[] { 0.015920793236, 0.046373230585, -0.043018191047, 0.101240179153, -0.10747396091, 0.999999978477 };
                double[] distortionCoeffsY = new double[] { 0.052971641572, 0.006195694165, 0.013537160527, 0.078143120219, -0.107474072291, 0.999999978862 };

                int radial_lut_len = 10000;
                int n = distortionCoeffsX.Length;
                // The value named max_tan_angle is used here as the largest squared tangent
                // covered by the table, so entry 9999 corresponds to r² = max_tan_angle.
                double max_radial_lut_distance_squared = max_tan_angle;
                double radial_lut_dist = max_radial_lut_distance_squared / (double)(radial_lut_len - 1);

                // Dividing by √radial_lut_dist makes u²+v² of the scaled offset equal
                // r²/radial_lut_dist, which is the index i of the matching entry.
                radial_lut_scale = (sensor_size * pixel_size / focal_length / Math.Sqrt(radial_lut_dist));
                for (int i = 0; i < radial_lut_len; i++)
                {
                    // Squared tangent for entry i, evenly spaced from 0 to the maximum.
                    double r2 = (double)i * radial_lut_dist; ;
                    double xVal = 0.0;
                    double yVal = 0.0;
                    for (int j = 0; j < n; ++j)
                    {
                        // Coefficients are ordered highest power first. With n = 6, j = 0
                        // multiplies r²⁵ and j = 5 is the constant term.
                        double val = Math.Pow(r2, n - j - 1);
                        xVal += distortionCoeffsX[j] * val;
                        yVal += distortionCoeffsY[j] * val;
                    }

                    RadialDistortionLut[i] = xVal;
                    RadialCorrectionLut[i] = yVal;
                }

            }

            /// <summary>
            /// Same table construction as the 5MP case, using fixed DSL958 lens values and
            /// first-degree polynomials. Each factor is therefore c0·r² + c1, for example 0.99996
            /// at the centre of the distortion table.
            /// </summary>
            private void Init_M2_DSL958_CameraModel()
            {
                // M2 DSL958 lens calibration parameters
                focal_length = 4.6899; // mm
                pixel_size = 1.4e-3; // mm
                sensor_size = new vector(ScanDataRecord.CameraSensorSize.SilhouetteStarM2.Width, ScanDataRecord.CameraSensorSize.SilhouetteStarM2.Height);

                double max_tan_angle = 36.541039e-2;
                double[] distortionCoeffsX = new double[] { -32.97242677780000e-2, 99.99636281970000e-2 };
                double[] distortionCoeffsY = new double[] { -36.18768910920000e-2, 1.000044885602 };

                int radial_lut_len = 10000;
                int n = distortionCoeffsX.Length;
                double max_radial_lut_distance_squared = max_tan_angle;
                double radial_lut_dist = max_radial_lut_distance_squared / (double)(radial_lut_len - 1);

                radial_lut_scale = (sensor_size * pixel_size / focal_length / Math.Sqrt(radial_lut_dist));
                for (int i = 0; i < radial_lut_len; i++)
                {
                    double r2 = (double)i * radial_lut_dist; ;
                    double xVal = 0.0;
                    double yVal = 0.0;
                    for (int j = 0; j < n; ++j)
                    {
                        double val = Math.Pow(r2, n - j - 1);
                        xVal += distortionCoeffsX[j] * val;
                        yVal += distortionCoeffsY[j] * val;
                    }

                    RadialDistortionLut[i] = xVal;
                    RadialCorrectionLut[i] = yVal;
                }

            }

            /// <summary>
            /// Builds the M2 tables like the 5MP case. Focal length, pixel size, the maximum
            /// squared tangent and both polynomial coefficient arrays come from the supplied
            /// coefficients. The polynomial degree follows the array length.
            /// </summary>
            private void InitM2CameraModel(RadialDistortionModelCoefficients coefficients)
            {
                // Rejects invalid coefficients before any table is filled, leaving the model
                // unusable by throwing InvalidOperationException.
                var validationResult = coefficients.Validate();
                if (!validationResult.Valid)
                {
                    throw new InvalidOperationException("Coefficients are not valid");
                }
                // M2 lens calibration parameters
                focal_length = coefficients.FocalLength; // mm
                pixel_size = coefficients.PixelSize; // mm
                sensor_size = new vector((double)ScanDataRecord.CameraSensorSize.SilhouetteStarM2.Width, (double)ScanDataRecord.CameraSensorSize.SilhouetteStarM2.Height);

                double max_tan_angle = coefficients.MaxTanUndistortedAngle;
                double[] distortionCoeffsX = coefficients.TanUndistortedCoefficients;
                double[] distortionCoeffsY = coefficients.TanDistortedCoefficients;

                int radial_lut_len = 10000;
                // The degree comes from the undistorted array, so the distorted array is read at
                // the same n indices.
                int n = distortionCoeffsX.Length;
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(coefficients);
                }
                double max_radial_lut_distance_squared = max_tan_angle;
                double radial_lut_dist = max_radial_lut_distance_squared / (double)(radial_lut_len - 1);

                radial_lut_scale = (sensor_size * pixel_size / focal_length / Math.Sqrt(radial_lut_dist));
                for (int i = 0; i < radial_lut_len; i++)
                {
                    double r2 = (double)i * radial_lut_dist;

                    double xVal = 0.0;
                    double yVal = 0.0;
                    for (int j = 0; j < n; ++j)
                    {
                        double val = Math.Pow(r2, n - j - 1);
                        xVal += distortionCoeffsX[j] * val;
                        yVal += distortionCoeffsY[j] * val;
                    }

                    RadialDistortionLut[i] = xVal;
                    RadialCorrectionLut[i] = yVal;
                }

            }

            /// <summary>
            /// Maps an undistorted point to its distorted position. The radius is looked up from
            /// the point being moved, and both axes are scaled by the same factor about
            /// lens_centre. The ref argument is replaced by a new vector.
            /// </summary>
            public void RadialDistortion(ref vector uv)
            {
                // Image coordinates are in the [0,1] x [0,1] box; they are
                // taken relative to the lens centre before the lookup.
                uv = uv - lens_centre;

                double u = uv[0] * radial_lut_scale[0];
                double v = uv[1] * radial_lut_scale[1];

                // Rounds the squared scaled radius to the nearest entry. For example, scaled
                // offsets u = 60 and v = 70 give (int)(0.5 + 8500) = 8500.
                int radianIndex = (int)(0.5 + u * u + v * v);
                // Points outside the table's range all use the last entry instead of indexing past
                // the array.
                radianIndex = (radianIndex < radial_lut_len) ? radianIndex : (radial_lut_len - 1);

                double scale = RadialDistortionLut[radianIndex];
                uv[0] = uv[0] * scale + lens_centre[0];
                uv[1] = uv[1] * scale + lens_centre[1];
            }

            /// <summary>
            /// Maps a distorted point back to its undistorted position. The lookup uses the
            /// distorted radius, and the point is divided by the factor, which reverses
            /// RadialDistortion as far as the tables agree.
            /// </summary>
            public void RadialCorrection(ref vector uv)
            {
                uv = uv - lens_centre;

                double u = uv[0] * radial_lut_scale[0];
                double v = uv[1] * radial_lut_scale[1];

                int radianIndex = (int)(0.5 + u * u + v * v);
                radianIndex = (radianIndex < radial_lut_len) ? radianIndex : (radial_lut_len - 1);

                double scale = RadialCorrectionLut[radianIndex];
                uv[0] = uv[0] / scale + lens_centre[0];
                uv[1] = uv[1] / scale + lens_centre[1];
            }
        }

        /// <summary>
        /// Result of CalibrateCameraLens. Rotation and Translation take camera-frame points to
        /// fiducial coordinates. The error fields come from reprojection in normalised image units.
        /// </summary>
        public struct CameraRecord
        {
            public DotNetMatrix.GeneralMatrix LensInverse;
            public DotNetMatrix.GeneralMatrix Rotation;
            public vector Translation;
            public double ErrRms;
            public double ErrMax;
        }

        /// <summary>
        /// Result of CalibrateLaserPlane. The plane is in camera coordinates, and the errors are z
        /// differences in fiducial coordinates.
        /// </summary>
        public struct LaserRecord
        {
            public plane Plane;
            public double ErrRms;
            public double ErrMax;
        }

        /// <summary>
        /// Projects a camera-frame point. Dividing by the third homogeneous component gives ideal
        /// u,v, and the lens distortion is then applied. A point with zero third component gives
        /// infinities or NaN.
        /// </summary>
        public override vector LensMapping(vector xyz)
        {
            vector proj = LensMatrix * xyz;
            vector uv = new vector(proj[0] / proj[2], proj[1] / proj[2]);
            Rdm.RadialDistortion(ref uv);
            return uv;
        }

        /// <summary>
        /// Inverse of LensMapping. Distortion is removed first, then the homogeneous point is
        /// multiplied by LensInverseMatrix, giving a viewing ray defined only up to scale.
        /// </summary>
        public override vector LensInverse(vector uv)
        {
            Rdm.RadialCorrection(ref uv);
            return LensInverseMatrix * (uv | 1.0);
        }
        /// <summary>
        /// For all three design matrices this works out to (0.5, 0.5). For 2000, 0.39088988 /
        /// 0.78177975 = 0.5 and 0.29316741 / 0.58633481 = 0.5.
        /// </summary>
        public override vector LensCentre
        {
            get
            {
                return new vector(LensMatrix[0][2], LensMatrix[1][2]);
            }
        }

        /// <summary>
        /// Combines the three planes with the plane &amp; operator. Any exception thrown by that
        /// combination is caught, and a NaN vector is returned instead.
        /// </summary>
        public vector LaserIntersectionPoint
        {
            get
            {
                vector LaserIntersectionPoint = vector.NaN();

                try
                {
                    LaserIntersectionPoint = Laser3 & (Laser2 & Laser1);
                }
                catch
                {
                    LaserIntersectionPoint = vector.NaN();
                }

                return LaserIntersectionPoint;
            }
        }

        /// <summary>
        /// Scales the viewing ray so that normal·(d·ray) = −offset, giving the camera-frame point
        /// where the ray meets laser plane 3. A ray parallel to the plane makes t zero.
        /// </summary>
        public vector Laser3Mapping(vector uv)
        {
            vector ray = LensInverse(uv);
            double t = vector.Dot(Laser3.normal, ray);
            double d = -Laser3.offset / t;
            return d * ray;
        }

        /// <summary>
        /// Maps each point in order, so the output index matches the input index.
        /// </summary>
        public List<vector> Laser3Mapping(List<vector> uv)
        {
            List<vector> xyz = new List<vector>(uv.Count);
            foreach (vector u in uv)
            {
                xyz.Add(Laser3Mapping(u));
            }
            return xyz;
        }

        public vector Laser2Mapping(vector uv)
        {
            vector ray = LensInverse(uv);
            double t = vector.Dot(Laser2.normal, ray);
            double d = -Laser2.offset / t;
            return d * ray;
        }

        public List<vector> Laser2Mapping(List<vector> uv)
        {
            List<vector> xyz = new List<vector>(uv.Count);
            foreach (vector u in uv)
            {
                xyz.Add(Laser2Mapping(u));
            }
            return xyz;
        }

        public vector Laser1Mapping(vector uv)
        {
            vector ray = LensInverse(uv);
            double t = vector.Dot(Laser1.normal, ray);
            double d = -Laser1.offset / t;
            return d * ray;
        }

        public List<vector> Laser1Mapping(List<vector> uv)
        {
            List<vector> xyz = new List<vector>(uv.Count);
            foreach (vector u in uv)
            {
                xyz.Add(Laser1Mapping(u));
            }
            return xyz;
        }

        /// <summary>
        /// Stores the three strings as given. No validation is done.
        /// </summary>
        public void setInternalCameraInfo(string InternalCameraModelNumber, string InternalCameraRevisionNumber, string InternalCameraSerialNumber)
        {
            this.InternalCameraModelNumber = InternalCameraModelNumber;
            this.InternalCameraRevisionNumber = InternalCameraRevisionNumber;
            this.InternalCameraSerialNumber = InternalCameraSerialNumber;
        }

        #region constructors

        public CalibrationRecord_Star()
        {
        }

        /// <summary>
        /// Keeps the given inverse lens matrix and computes LensMatrix as its inverse, so
        /// LensInverse must be invertible.
        /// </summary>
        public CalibrationRecord_Star(DotNetMatrix.GeneralMatrix LensInverse, plane Laser3, plane Laser2, plane Laser1, double LaserWidth)
            : this()
        {
            LensInverseMatrix = LensInverse.Array;
            LensMatrix = LensInverse.Inverse().Array;

            this.Laser3 = Laser3;
            this.Laser2 = Laser2;
            this.Laser1 = Laser1;
            this.LaserWidth = LaserWidth;
        }

        /// <summary>
        /// Uses DefaultLaserWidth for the laser width.
        /// </summary>
        public CalibrationRecord_Star(DotNetMatrix.GeneralMatrix LensInverse, plane Laser3, plane Laser2, plane Laser1)
            : this(LensInverse, Laser3, Laser2, Laser1, DefaultLaserWidth)
        {
        }

        /// <summary>
        /// Takes only the lens part and the planes from the fit results. Rotation, translation and
        /// the error values are not stored.
        /// </summary>
        public CalibrationRecord_Star(CameraRecord Camera, LaserRecord Laser3, LaserRecord Laser2, LaserRecord Laser1, double LaserWidth)
            : this(Camera.LensInverse, Laser3.Plane, Laser2.Plane, Laser1.Plane, LaserWidth)
        {
        }

        public CalibrationRecord_Star(CameraRecord Camera, LaserRecord Laser3, LaserRecord Laser2, LaserRecord Laser1)
            : this(Camera, Laser3, Laser2, Laser1, DefaultLaserWidth)
        {
        }
        #endregion

        #region Factory methods

        /// <summary>
        /// Each call builds a new record from the design-value property for the model. An unknown
        /// model throws ArgumentOutOfRangeException.
        /// </summary>
        public static CalibrationRecord_Star GetDesignValues(ScanDataRecord.CameraModel cameraModel)
        {
            switch (cameraModel)
            {
                case ScanDataRecord.CameraModel.SilhouetteStar3MP:
                    return DesignValues_2000;
                case ScanDataRecord.CameraModel.SilhouetteStar5MP:
                    return DesignValues_2005;
                case ScanDataRecord.CameraModel.SilhouetteStarM2:
                    return DesignValues_2015;
                default:
                    throw new ArgumentOutOfRangeException("Unknown camera model" + cameraModel);
            }
        }

        /// <summary>
        /// Fixed nominal values for the 3MP camera. The three laser normals share z = 0.17796413
        /// and offset 41.821571, and their x,y parts are spaced 120° apart.
        /// </summary>
        private static CalibrationRecord_Star DesignValues_2000
        {
            get
            {
                DotNetMatrix.GeneralMatrix LensInverse = new DotNetMatrix.GeneralMatrix(new double[][] {
                    new double[] { -0.78177975,  0.0      , 0.39088988},
                    new double[] {  0.0       ,  0.58633481,-0.29316741},
                    new double[] {  0.0       ,  0.0      , 1 }
                });
                plane Laser3 = new plane(new vector(-0.85220102, -0.49201849, 0.17796413), 41.821571);
                plane Laser2 = new plane(new vector(0.85220102, -0.49201849, 0.17796413), 41.821571);
                plane Laser1 = new plane(new vector(0.00000000, 0.98403697, 0.17796413), 41.821571);
                // A new record each time, so its cached distortion model is always unset when
                // returned.
                CalibrationRecord_Star record = new CalibrationRecord_Star(LensInverse, Laser1, Laser2, Laser3, DefaultLaserWidth);

                return record;
            }
        }

        /// <summary>
        /// Nominal 5MP values. Only the lens matrix differs from the 3MP set.
        /// </summary>
        private static CalibrationRecord_Star DesignValues_2005
        {
            get
            {
                DotNetMatrix.GeneralMatrix LensInverse = new DotNetMatrix.GeneralMatrix(new double[][] {
                    new double[] { -0.72746667,  0.0      , 0.36373333},
                    new double[] {  0.0       ,  0.5456 , -0.2728    },
                    new double[] {  0.0       ,  0.0      , 1         }
                });
                // Unchanged on purpose because of the mechanical construction!
                plane Laser3 = new plane(new vector(-0.85220102, -0.49201849, 0.17796413), 41.821571);
                plane Laser2 = new plane(new vector(0.85220102, -0.49201849, 0.17796413), 41.821571);
                plane Laser1 = new plane(new vector(0.00000000, 0.98403697, 0.17796413), 41.821571);
                CalibrationRecord_Star record = new CalibrationRecord_Star(LensInverse, Laser1, Laser2, Laser3, DefaultLaserWidth);

                return record;
            }
        }

        /// <summary>
        /// Nominal M2 values. Only the lens matrix differs from the other sets.
        /// </summary>
        private static CalibrationRecord_Star DesignValues_2015
        {
            get
            {
                DotNetMatrix.GeneralMatrix LensInverse = new DotNetMatrix.GeneralMatrix(new double[][] {
                    new double[] { -0.74088   ,  0.0     , 0.37044},
                    new double[] {  0.0       ,  0.55566, -0.27783  },
                    new double[] {  0.0       ,  0.0      , 1         }
                });
                // Unchanged on purpose because of the mechanical construction!
                plane Laser3 = new plane(new vector(-0.85220102, -0.49201849, 0.17796413), 41.821571);
                plane Laser2 = new plane(new vector(0.85220102, -0.49201849, 0.17796413), 41.821571);
                plane Laser1 = new plane(new vector(0.00000000, 0.98403697, 0.17796413), 41.821571);
                CalibrationRecord_Star record = new CalibrationRecord_Star(LensInverse, Laser1, Laser2, Laser3, DefaultLaserWidth);

                return record;
            }
        }
        #endregion

        /// <summary>
        /// Estimates a 3×4 projection from fiducial world points to image points by solving the
        /// homogeneous linear system. It then splits the inverse projection into camera position,
        /// rotation and normalised inverse lens matrix. fid_uv[i] must correspond to fid_xyz[i].
        /// </summary>
        public static CameraRecord CalibrateCameraLens(List<vector> fid_uv, List<vector> fid_xyz)
        {
            CameraRecord Camera = new CameraRecord();
            // Two equations per fiducial, for 12 unknowns known only up to scale. At least six
            // fiducials give the 12 rows this solve needs.
            double[][] ConstraintMatrix = new double[2 * fid_uv.Count][];
            int index = 0;
            // Fill out the matrix.
            for (int i = 0; i < fid_uv.Count; ++i)
            {
                vector xyz = fid_xyz[i];
                vector uv = fid_uv[i];

                // Row for u: the projection's first row · X − u × (third row · X) = 0, with X =
                // (x, y, z, 1). The next row does the same for v.
                ConstraintMatrix[index++] = new double[] { xyz[0], xyz[1], xyz[2], 1, 0, 0, 0, 0, -uv[0] * xyz[0], -uv[0] * xyz[1], -uv[0] * xyz[2], -uv[0] };
                ConstraintMatrix[index++] = new double[] { 0, 0, 0, 0, xyz[0], xyz[1], xyz[2], 1, -uv[1] * xyz[0], -uv[1] * xyz[1], -uv[1] * xyz[2], -uv[1] };
            }
            DotNetMatrix.GeneralMatrix ConstraintMatrixGeneralMatrix = new DotNetMatrix.GeneralMatrix(ConstraintMatrix);

            // Only V is computed, because the solution is a right singular vector.
            DotNetMatrix.SingularValueDecomposition ConstraintSVD = ConstraintMatrixGeneralMatrix.SVD(false, true);

            // Column 11 of V belongs to the smallest singular value, so it gives the 12 entries
            // that best satisfy all the rows.
            double[] SVDSolution = ConstraintSVD.GetV().GetMatrix(0, 11, 11, 11).ColumnPackedCopy;

            // The 12 entries are reshaped row by row into the projection. An extra 0 0 0 1 row
            // makes the matrix square so it can be inverted.
            double[][] ScanMatrix = new double[][] { new double[] { SVDSolution[0], SVDSolution[1], SVDSolution[2], SVDSolution[3] },
                                                            new double[] { SVDSolution[4], SVDSolution[5], SVDSolution[6], SVDSolution[7] },
                                                            new double[] { SVDSolution[8], SVDSolution[9], SVDSolution[10], SVDSolution[11] },
                                                            new double[] { 0,              0,              0,              1 }         };

            DotNetMatrix.GeneralMatrix ScanMatrixM = new DotNetMatrix.GeneralMatrix(ScanMatrix);

            DotNetMatrix.GeneralMatrix ScanMatrixInv = ScanMatrixM.Inverse();

            // The fourth column of the inverse is where the camera origin lands in fiducial
            // coordinates.
            Camera.Translation = new vector(ScanMatrixInv.GetMatrix(0, 2, 3, 3).ColumnPackedCopy);

            // The 3×3 part of the inverse is a rotation times an upper-triangular matrix, which QR
            // separates into Q and R.
            DotNetMatrix.QRDecomposition QR = ScanMatrixInv.QRD();

            // QR leaves each column's sign undetermined. Flipping Q when its first element is
            // negative keeps that element positive.
            double mean_out = QR.Q.GetElement(0, 0) < 0 ? -1 : 1;

            Camera.Rotation = QR.Q.GetMatrix(0, 2, 0, 2).Multiply(mean_out);

            // Scaling R so that element (2,2) is 1 gives the same normalisation as the design
            // LensInverse matrices.
            Camera.LensInverse = QR.R.GetMatrix(0, 2, 0, 2).Multiply(1 / QR.R.GetElement(2, 2));

            Camera.ErrMax = Camera.ErrRms = 0;

            // Reprojects every fiducial with the fitted projection to measure the fit.
            List<vector> camera_xyz = vector.Multiply(ScanMatrixM, fid_xyz);
            for (int i = 0; i < fid_uv.Count; ++i)
            {
                vector projected_uv = new vector(camera_xyz[i][0] / camera_xyz[i][2], camera_xyz[i][1] / camera_xyz[i][2]);
                vector Err_uv = projected_uv - fid_uv[i];
                // The u error is weighted by 4/3 relative to v before both the maximum and the RMS
                // are computed.
                Err_uv[0] *= (4.0 / 3.0);

                // Keeps the signed component with the larger magnitude. ErrMax then keeps the
                // signed value with the largest magnitude over all points.
                double pointErr = Math.Abs(Err_uv[0]) > Math.Abs(Err_uv[1]) ? Err_uv[0] : Err_uv[1];
                Camera.ErrMax = Math.Abs(pointErr) > Math.Abs(Camera.ErrMax) ? pointErr : Camera.ErrMax;
                Camera.ErrRms += Err_uv.NormSqr;
            }
            // RMS per coordinate, since there are 2N error components.
            Camera.ErrRms = Math.Sqrt(Camera.ErrRms / (2 * fid_uv.Count));

            return Camera;
        }

        /// <summary>
        /// Fits one laser plane in camera coordinates. Each laser point is back-projected to the
        /// depth whose fiducial z equals laser_z[i], and a plane is fitted through those 3D points
        /// by SVD. err[i] is the z residual for laser_uv[i], in the same order.
        /// </summary>
        public static LaserRecord CalibrateLaserPlane(List<vector> laser_uv, List<double> laser_z, CameraRecord Camera, out List<double> err)
        {
            LaserRecord Laser = new LaserRecord();

            double[][] Laser_xyz_R = new double[laser_uv.Count][];

            vector mean = new vector(3);
            for (int i = 0; i < laser_uv.Count; ++i)
            {
                // Viewing ray in camera coordinates, then rotated into fiducial-frame directions.
                vector ray = Camera.LensInverse * (laser_uv[i] | 1.0);
                ray = Camera.Rotation * ray;
                // Scales the ray so that its fiducial-frame z reaches laser_z[i] from the camera
                // position. A ray with zero z direction gives infinities.
                double dd = laser_z[i] - Camera.Translation[2];
                double mm = dd / ray[2];
                ray *= mm;
                // Back to camera coordinates, so the point is relative to the camera origin.
                ray = Camera.Rotation.Transpose() * ray;
                Laser_xyz_R[i] = ray.ToArray();
                mean += ray;
            }
            // Centring on the mean lets the SVD find orientation only. An empty input divides by
            // zero here.
            mean /= laser_uv.Count;

            for (int i = 0; i < laser_uv.Count; ++i)
            {
                for (int k = 0; k < 3; ++k)
                {
                    Laser_xyz_R[i][k] -= mean[k];
                }
            }

            DotNetMatrix.GeneralMatrix Laser_xyz_RM = new DotNetMatrix.GeneralMatrix(Laser_xyz_R);
            // The SVD of the 3×N centred points puts the direction of least spread in the third
            // column of U.
            DotNetMatrix.SingularValueDecomposition RSVD = Laser_xyz_RM.Transpose().SVD(true, false);

            vector laser_normal = new vector(RSVD.GetU().GetMatrix(0, 2, 2, 2).ColumnPackedCopy);
            // Makes mean lie on the plane under normal·p + offset = 0.
            double laser_distance = -vector.Dot(laser_normal, mean);

            // Flipping both signs leaves the plane unchanged but keeps the offset non-negative.
            if (laser_distance < 0.0)
            {
                laser_distance *= -1.0;
                laser_normal *= -1.0;
            }

            Laser.Plane = new plane(laser_normal, laser_distance);

            Laser.ErrMax = Laser.ErrRms = 0;
            err = new List<double>(laser_uv.Count);

            // Intersects each ray with the fitted plane, moves the point to fiducial coordinates
            // and compares its z with the assigned z.
            for (int n = 0; n < laser_uv.Count; ++n)
            {
                vector ray = Camera.LensInverse * (laser_uv[n] | 1.0);
                double bb = vector.Dot(ray, Laser.Plane.normal);
                double dd = -Laser.Plane.offset / bb;
                ray *= dd;
                ray = Camera.Rotation * ray + Camera.Translation;
                double ee = ray[2] - laser_z[n];
                err.Add(ee);
                Laser.ErrRms += ee * ee;
                Laser.ErrMax = Math.Abs(ee) > Math.Abs(Laser.ErrMax) ? ee : Laser.ErrMax;
            }
            // RMS over all points. A non-zero ErrRms is what the caller's 2×RMS outlier test
            // relies on.
            Laser.ErrRms = Math.Sqrt(Laser.ErrRms / laser_uv.Count);

            return Laser;
        }

        /// <summary>
        /// Runs the full calibration. It detects and orders fiducials, fits the lens with
        /// distortion removed, and fits each laser plane with two rounds of outlier removal.
        /// fid_xyz gives the known fiducial positions. The order of the detected blobs is matched
        /// to them through a design-value projection. Throws if too few fiducials, only one
        /// fiducial z level or too few laser points are found.
        /// </summary>
        public static void CalibrateFromImages(PixelArray FidImage, PixelArray Laser1Image, PixelArray Laser2Image, PixelArray Laser3Image, ScanDataRecord.CameraModel cameraModel,
            bool Annotate, List<vector> fid_xyz, out CameraRecord Camera, out LaserRecord Laser1, out LaserRecord Laser2, out LaserRecord Laser3, out List<double>[] laserErrors,
            out PixelArray thresholdedImage, RadialDistortionModelCoefficients distortionModelCoefficients = null)
        {
            Camera = new CameraRecord();
            Laser1 = new LaserRecord();
            Laser2 = new LaserRecord();
            Laser3 = new LaserRecord();
            laserErrors = new List<double>[3];

            int local_thresh = -1;
            // The expected blob count and size limits of 1% to 6% of the image width guide
            // detection. The thresholded image is returned to the caller unchanged.
            List<Blobs.Blob> blobs = Blobs.FindAllBlobsV2CalibrationTarget(FidImage, null, FidImage.Width * 0.01, FidImage.Width * 0.06, 1.2, fid_xyz.Count, ref local_thresh, 1.0, out thresholdedImage);


            // Blob centres are read as normalised u,v coordinates.
            List<vector> fid_uv = new List<vector>(blobs.Count);

            foreach (Blobs.Blob blob in blobs)
            {
                fid_uv.Add(new vector(blob.u, blob.v));
            }

            // Draws an inverted cross on each detected blob, before the count check, so a failed
            // run still shows what was found.
            if (Annotate)
            {
                int bw = FidImage.Height / 40;
                int width = 5;
                foreach (vector uv in fid_uv)
                {
                    // Row and column indices are taken from v and u respectively, because
                    // PixelArray is indexed [row, column].
                    int u = (int)(uv[1] * FidImage.Height);
                    int v = (int)(uv[0] * FidImage.Width);

                    for (int h = Math.Max(0, u - bw); h < Math.Min(FidImage.Height, u + bw); ++h)
                        for (int w = -width; w <= width; ++w)
                            FidImage[h, v + w] = pixel.Complement(FidImage[h, v]);

                    for (int w = Math.Max(0, v - bw); w < Math.Min(FidImage.Width, v + bw); ++w)
                        for (int h = -width; h <= width; ++h)
                            FidImage[u + h, w] = pixel.Complement(FidImage[u, w]);
                }
            }

            // Extra blobs are allowed. The matching below keeps only the closest one per fiducial.
            if (blobs.Count < fid_xyz.Count)
            {
                throw new System.ArithmeticException("insufficient fiducial points found in image");
            }

            CalibrationRecord_Star Design = GetDesignValues(cameraModel);
            // The design record is always new, so its model is set here directly. This builds it
            // for cameraModel with the supplied coefficients, without going through Rdm and the
            // record's ModelNumber.
            if (Design.rdm == null)
            {
                Design.rdm = new RadialDistortionModel(Design.LensCentre, cameraModel, distortionModelCoefficients);
            }

            // normalize to design - first apply the design lens & camera distortions

            List<vector> normalized_uv = new List<vector>(fid_xyz.Count);
            // Moves the fiducials 280 units along z before the design projection, so that they are
            // predicted in front of the design camera.
            vector targetOffset = new vector(0, 0, -280);

            foreach (vector p in fid_xyz)
            {
                // Predicted image position of each fiducial, in fid_xyz order.
                normalized_uv.Add(Design.LensMapping(p + targetOffset));
            }

            // normalize by size and move to mean of normalized coordinates

            double normd_range = (vector.Max(normalized_uv) - vector.Min(normalized_uv)).Norm;
            vector normd_mean = vector.Mean(normalized_uv);

            double range = (vector.Max(fid_uv) - vector.Min(fid_uv)).Norm;
            vector mean = vector.Mean(fid_uv);

            // Scales the predictions about their mean by the ratio of bounding-box diagonals, then
            // moves them onto the detected mean. For example, diagonals of 0.5 predicted and 0.6
            // detected give a factor of 1.2.
            for (int i = 0; i < normalized_uv.Count; ++i)
            {
                normalized_uv[i] = ((normalized_uv[i] - normd_mean) * range / normd_range) + mean;
            }

            // Sorting

            List<vector> fid_uv_sorted = new List<vector>(fid_uv.Count);


            // Greedy nearest match. For each predicted point in order, the closest remaining blob
            // is taken and removed, so no blob is used twice and fid_uv ends up aligned with
            // fid_xyz.
            for (int n = 0; n < normalized_uv.Count; ++n)
            {
                int closest_index = 0;
                for (int i = 0; i < fid_uv.Count; ++i)
                {
                    if ((fid_uv[i] - normalized_uv[n]).NormSqr < (fid_uv[closest_index] - normalized_uv[n]).NormSqr)
                    {
                        closest_index = i;
                    }
                }
                fid_uv_sorted.Add(fid_uv[closest_index]);
                fid_uv.RemoveAt(closest_index);
            }

            // Any unmatched blobs are discarded here.
            fid_uv = fid_uv_sorted;

            // done normalizing

            // calibrate camera to design values

            Camera = CalibrateCameraLens(fid_uv, fid_xyz);

            // The first fit gives a lens centre. Distortion is removed about that centre, and the
            // lens is then fitted again.
            var lensMatrix = Camera.LensInverse.Inverse();
            vector lens_offset = new vector(lensMatrix.Array[0][2], lensMatrix.Array[1][2]);

            RadialDistortionModel lens_dmodel =
                new RadialDistortionModel(lens_offset, cameraModel, distortionModelCoefficients);

            for (int i = 0; i < fid_uv.Count; ++i)
            {
                vector uv = fid_uv[i];
                lens_dmodel.RadialCorrection(ref uv);
                fid_uv[i] = uv;
            }

            // This second fit is the returned camera, and it also supplies the lens centre used
            // for the laser points.
            Camera = CalibrateCameraLens(fid_uv, fid_xyz);

            List<double> fid_z = new List<double>(fid_xyz.Count);
            foreach (vector v in fid_xyz)
            {
                fid_z.Add(v[2]);
            }

            // build line lut
            fid_z.Sort();

            // Distinct fiducial z values in ascending order, built by keeping only values above
            // the last one kept.
            List<double> z_values = new List<double>();
            z_values.Add(fid_z[0]);

            foreach (double d in fid_z)
            {
                if (d > z_values[z_values.Count - 1])
                {
                    z_values.Add(d);
                }
            }

            if (z_values.Count < 2)
            {
                throw new ArithmeticException("calibration requires fiducial points at more than one value of z");
            }

            // Lasers 1 and 2 are detected along image rows, and laser 3 along columns. The rest of
            // the processing is identical for each.
            for (int n = 1; n <= 3; ++n)
            {
                List<vector> laser_uv = new List<vector>();

                if (n == 1)
                {
                    laser_uv = Profile.DetectOnRows(Laser1Image, DefaultLaserWidth / 2);
                }
                else if (n == 2)
                {
                    laser_uv = Profile.DetectOnRows(Laser2Image, DefaultLaserWidth / 2);
                }
                else if (n == 3)
                {
                    laser_uv = Profile.DetectOnCols(Laser3Image, DefaultLaserWidth / 2);
                }
                // Integer division, so an image 1000 rows high needs at least 250 profile points.
                if (laser_uv.Count < (FidImage.Height / 4))
                {
                    throw new ApplicationException("laser profiles detected on less than 25% of rows -- S/N too low to continue");
                }

                var lensMatrix2 = Camera.LensInverse.Inverse();
                vector lens_offset2 = new vector(lensMatrix2.Array[0][2], lensMatrix2.Array[1][2]);

                lens_dmodel = new RadialDistortionModel(lens_offset2, cameraModel, distortionModelCoefficients);

                for (int i = 0; i < laser_uv.Count; ++i)
                {
                    vector uv = laser_uv[i];
                    lens_dmodel.RadialCorrection(ref uv);
                    laser_uv[i] = uv;
                }

                // Rotates and shifts the profile so that its first point is at the origin and its
                // last point lies on the u axis. |v| is then each point's distance from that
                // chord.
                vector e0 = laser_uv[laser_uv.Count - 1] - laser_uv[0];
                double a = Math.Atan2(e0[1], e0[0]) * 180 / Math.PI;
                // The angle is in degrees.
                DotNetMatrix.GeneralMatrix transform =
                    vector.Rotate(-a, vector.Axis.Z) * vector.Translate(-laser_uv[0]);

                List<vector> rotated_laser_uv = vector.Multiply(transform, laser_uv);

                List<double> rotated_laser_u0 = new List<double>(laser_uv.Count);
                double max_rotated_laser_u0 = 0;
                foreach (vector uv in rotated_laser_uv)
                {
                    double d = Math.Abs(uv[1]);
                    if (d > max_rotated_laser_u0)
                    {
                        max_rotated_laser_u0 = d;
                    }

                    rotated_laser_u0.Add(d);
                }

                List<double> pseudo_laser_z = new List<double>(laser_uv.Count);
                foreach (double d in rotated_laser_u0)
                {
                    // Maps the distance linearly onto a z-level index and then reverses it, so
                    // that the farthest point gets z_values[0] and points on the chord get the
                    // largest z. With 3 levels, d/max = 0.8 gives (int)(2.1) = 2, which reverses
                    // to index 0.
                    int h = (int)(0.5 + (z_values.Count - 1) * d / max_rotated_laser_u0);
                    h = (z_values.Count - 1) - h;
                    pseudo_laser_z.Add(z_values[h]);
                }

                List<double> error;
                LaserRecord Laser;

                // The first fit uses all points. Each later fit drops points whose residual
                // exceeds twice the previous RMS.
                Laser = CalibrateLaserPlane(laser_uv, pseudo_laser_z, Camera, out error);

                // The error, z and point lists are removed from together, so the same index stays
                // aligned across them. i only advances when a point is kept.
                for (int i = 0; i < laser_uv.Count; )
                {
                    if (Math.Abs(error[i]) > (2 * Laser.ErrRms))
                    {
                        error.RemoveAt(i);
                        pseudo_laser_z.RemoveAt(i);
                        laser_uv.RemoveAt(i);
                    }
                    else
                    {
                        ++i;
                    }
                }

                Laser = CalibrateLaserPlane(laser_uv, pseudo_laser_z, Camera, out error);

                for (int i = 0; i < laser_uv.Count; )
                {
                    if (Math.Abs(error[i]) > (2 * Laser.ErrRms))
                    {
                        error.RemoveAt(i);
                        pseudo_laser_z.RemoveAt(i);
                        laser_uv.RemoveAt(i);
                    }
                    else
                    {
                        ++i;
                    }
                }

                Laser = CalibrateLaserPlane(laser_uv, pseudo_laser_z, Camera, out error);
                // The residuals from the final fit, one for each point that survived both
                // rejection rounds.
                laserErrors[n - 1] = error;

                if (Annotate)
                {
                    // indicate detected laser profiles

                    PixelArray line_image = null;
                    if (n == 1)
                    {
                        line_image = Laser1Image;
                    }
                    else if (n == 2)
                    {
                        line_image = Laser2Image;
                    }
                    else if (n == 3)
                    {
                        line_image = Laser3Image;
                    }

                    // Kept points are distortion-corrected, so they are distorted again before
                    // marking. Only points strictly inside the unit square are drawn.
                    foreach (vector v in laser_uv)
                    {
                        vector u = v;
                        lens_dmodel.RadialDistortion(ref u);
                        if ((u.x > 0) && (u.x < 1) && (u.y > 0) && (u.y < 1))
                        {
                            line_image[(int)(u[1] * line_image.Height), (int)(u[0] * line_image.Width)] = pixel.Cyan;
                        }
                    }
                }

                // Each pass writes only its own laser's output. The outputs were initialised at
                // the start in case of an early throw.
                if (n == 1)
                {
                    Laser1 = Laser;
                }
                else if (n == 2)
                {
                    Laser2 = Laser;
                }
                else if (n == 3)
                {
                    Laser3 = Laser;
                }
            }
        }
    }
}
