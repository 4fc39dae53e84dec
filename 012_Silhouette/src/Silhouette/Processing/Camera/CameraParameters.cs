using System;
using Galtetec.Geometry;

namespace Silhouette.Processing.Camera
{
    /// <summary>
    /// This class deals with keeping track of the camera parameters describing the world to image coordinate mapping
    /// </summary>
    public class CameraParameters
    {
        #region Physical properties

        /// <summary>
        /// The width of the 2d image this camera produces
        /// </summary>
        public readonly int XSize;

        /// <summary>
        /// The depth of the 2d image this camera produces
        /// </summary>
        public readonly int YSize;

        /// <summary>
        /// The DotNetMatrix representing the focal lengths and principal point of the camera
        /// </summary>
        public readonly DotNetMatrix.GeneralMatrix LensMatrix;

        /// <summary>
        /// The DotNetMatrix representing inverse focal lengths and the principal point of the camera
        /// </summary>
        public DotNetMatrix.GeneralMatrix LensMatrixInverse { get; private set; }

        /// <summary>
        /// Represents the type of the distortion model for this camera, if any
        /// By default, cameras do no have a distortion model
        /// </summary>
        public Distortion DistortionModel { get; private set; }

        /// <summary>
        /// The radial distortion coefficients of the camera
        /// </summary>
        public DotNetMatrix.GeneralMatrix DistortionRadial { get; private set; }

        /// <summary>
        /// The transation vector of this camera - i.e., where the camera is in x,y,z space
        /// </summary>
        public vector Translation;

        /// <summary>
        /// The rotation matrix for this camera
        /// </summary>
        private DotNetMatrix.GeneralMatrix rotation;

        /// <summary>
        /// The rotation matrix for this camera
        /// </summary>
        public DotNetMatrix.GeneralMatrix Rotation
        {
            // The setter keeps RotationInverse in step, so assign Rotation rather than the private
            // field.
            get { return rotation; }
            set
            {
                rotation = value;
                // A singular matrix passed here makes Inverse fail.
                RotationInverse = rotation.Inverse();
            }
        }

        /// <summary>
        /// The rotation matrix for this camera
        /// </summary>
        public DotNetMatrix.GeneralMatrix RotationInverse { get; private set; }
        #endregion

        #region Explicit properties
        /// <summary>
        /// Calculates the size along the diagonal of the image produced by this camera
        /// </summary>
        public double DSize { get { return Math.Sqrt(XSize * XSize + YSize * YSize); } }

        /// <summary>
        /// The 'x' component of the point where the optical axis intersects the plane of the image sensor
        /// </summary>
        public double PrincipalPointX { get { return LensMatrix.GetElement(0, 2); } }

        /// <summary>
        /// The 'y' component of the point where the optical axis intersects the plane of the image sensor
        /// </summary>
        public double PrincipalPointY { get { return LensMatrix.GetElement(1, 2); } }

        /// <summary>
        /// The 'x' component of the focal length as measured in pixels.
        /// </summary>
        public double FX { get { return LensMatrix.GetElement(0, 0); } }

        /// <summary>
        /// The 'y' component of the focal length as measured in pixels.
        /// </summary>
        public double FY { get { return LensMatrix.GetElement(1, 1); } }

        /// <summary>
        /// The 'x' component of the principal point
        /// </summary>
        public double PPX { get { return LensMatrix.GetElement(0, 2); } }

        /// <summary>
        /// The 'y' component of the principal point
        /// </summary>
        public double PPY { get { return LensMatrix.GetElement(1, 2); } }

        /// <summary>
        /// The fraction of the image width and height
        /// </summary>
        public double AspectRatio
        {
            get
            {

                // A YSize of zero gives infinity or NaN here, not an exception.
                return
                    Convert.ToDouble(XSize) / Convert.ToDouble(YSize);
            }
        }
        #endregion

        /// <summary>
        /// Constructs a camera based on DotNetMatrix matrices
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="FX"></param>
        /// <param name="FY"></param>
        /// <param name="PPX"></param>
        /// <param name="PPY"></param>
        /// <param name="distortionModel"></param>
        /// <param name="distortionParameters"></param>
        public CameraParameters(int width, int height, double FX, double FY, double PPX, double PPY, string distortionModel = "none", double[] distortionParameters = null)
        {
            XSize = width;
            YSize = height;

            // The lens matrix
            LensMatrix = new DotNetMatrix.GeneralMatrix(3, 3);
            LensMatrix.SetElement(0, 0, FX);
            LensMatrix.SetElement(1, 1, FY);
            LensMatrix.SetElement(0, 2, PPX);
            LensMatrix.SetElement(1, 2, PPY);
            LensMatrix.SetElement(2, 2, 1);
            // The inverse is cached, so every change to LensMatrix must recompute it, as
            // SetFocalLengths does.
            LensMatrixInverse = LensMatrix.Inverse();

            // New cameras start at the identity rotation and the zero translation.
            Rotation = Presets.RotationMatrix();
            Translation = Presets.Origin();

            // The distortion matrix
            // By default, cameras do not have a distortion model or model parameters
            DistortionModel = Distortion.Unknown;
            // Model names that are not recognised, or have the wrong number of parameters, leave
            // the model Unknown and apply no distortion.
            DistortionRadial = new DotNetMatrix.GeneralMatrix(0, 0);

            // remove the _ and - from the string
            distortionModel = distortionModel.Replace("_", "").Replace("-", "");
            // in order to deal with any capitalisation mistakes
            if (distortionModel.Equals("none", StringComparison.OrdinalIgnoreCase))
            {
                DistortionModel = Distortion.None;
                DistortionRadial = new DotNetMatrix.GeneralMatrix(0, 0);
                return;
            }

            // The name matching ignores case, underscores and hyphens, so "Simple_Radial" matches.
            // A null model string throws on Replace.
            if (distortionModel.Equals("simpleradial", StringComparison.OrdinalIgnoreCase) && distortionParameters != null && distortionParameters.Length == 1)
            {
                DistortionModel = Distortion.SimpleRadial;
                // Coefficients are stored as a single row, read by DistortionCoeff through
                // GetElement(0, n).
                DistortionRadial = new DotNetMatrix.GeneralMatrix(distortionParameters, 1);
                return;
            }

            if (distortionModel.Equals("radial", StringComparison.OrdinalIgnoreCase) && distortionParameters != null && distortionParameters.Length == 2)
            {
                DistortionModel = Distortion.Radial;
                DistortionRadial = new DotNetMatrix.GeneralMatrix(distortionParameters, 1);

            }

        }

        /// <summary>
        /// Used for rotating images
        /// </summary>
        public CameraParameters(CameraParameters cam, RotationDegrees rotation)
        {
            // At 90 and 270 degrees, width, height, focal lengths and principal point swap axes.
            // The principal point is also reflected against the image size: its new x at 90
            // degrees, its new y at 270 degrees and both at 180 degrees.
            bool swapped = rotation == RotationDegrees.Degrees90 || rotation == RotationDegrees.Degrees270;

            XSize = swapped ? cam.YSize : cam.XSize;
            YSize = swapped ? cam.XSize : cam.YSize;

            // The lens matrix
            LensMatrix = new DotNetMatrix.GeneralMatrix(3, 3);
            LensMatrix.SetElement(0, 0, swapped ? cam.FY : cam.FX);
            LensMatrix.SetElement(1, 1, swapped ? cam.FX : cam.FY);
            LensMatrix.SetElement(0, 2, rotation == RotationDegrees.Degrees90 ? cam.YSize - cam.PPY : rotation == RotationDegrees.Degrees180 ? cam.XSize - cam.PPX : swapped ? cam.PPY : cam.PPX);
            LensMatrix.SetElement(1, 2, rotation == RotationDegrees.Degrees270 ? cam.XSize - cam.PPX : rotation == RotationDegrees.Degrees180 ? cam.YSize - cam.PPY : swapped ? cam.PPX : cam.PPY);
            LensMatrix.SetElement(2, 2, 1);
            LensMatrixInverse = LensMatrix.Inverse();

            Rotation = Presets.RotationMatrix();
            Translation = Presets.Origin();

            // The distortion matrix
            DistortionModel = cam.DistortionModel;
            // The distortion matrix is shared with the source camera rather than copied.
            DistortionRadial = cam.DistortionRadial;
        }

        /// <summary>
        /// Rotation and Translation are set after the chained constructor, replacing its identity
        /// and zero defaults.
        /// </summary>
        public CameraParameters(Silhouette.Processing.Camera.CameraParametersDto d) : this(d.XSize, d.YSize, d.FX, d.FY, d.PPX, d.PPY, d.DistortionModel, d.DistortionRadial)
        {
            Rotation = new DotNetMatrix.GeneralMatrix(d.Rotation, 3);
            Translation = new vector(d.Translation);
        }

        public CameraParametersDto ToDto()
        {
            // The distortion model is written with ToString, and the constructor parses that name
            // back.
            return new CameraParametersDto{XSize=XSize, YSize=YSize, FX=FX, FY=FY, PPX=PrincipalPointX,  PPY=PrincipalPointY,  DistortionModel=DistortionModel.ToString(),  DistortionRadial = DistortionRadial.ColumnPackedCopy,  Rotation = Rotation.ColumnPackedCopy,  Translation = Translation.ToArray() };
        }

        /// <summary>
        /// An enumeration type describing the allowable rotations made to an image
        /// </summary>
        public enum RotationDegrees
        {
            Degrees0 = 0,
            Degrees90 = 90,
            Degrees180 = 180,
            Degrees270 = 270,
        };

        /// <summary>
        /// An enumeration type describing the possible distortion types this camera can have
        /// </summary>
        public enum Distortion
        {
            Unknown,
            None,
            SimpleRadial,
            Radial
        };

        /// <summary>
        /// Set both components of the focal length
        /// </summary>
        /// <param name="fx"></param>
        /// <param name="fy"></param>
        public void SetFocalLengths(double fx, double fy)
        {
            LensMatrix.SetElement(0, 0, fx);
            LensMatrix.SetElement(1, 1, fy);
            // The inverse must be refreshed after the lens matrix changes.
            LensMatrixInverse = LensMatrix.Inverse();
        }

        /// <summary>
        /// Set or replace the distortion model of this camera.
        /// </summary>
        /// <param name="distortionModel"></param>
        /// <param name="distortionParameters"></param>
        public void SetDistortion(Distortion distortionModel, double[] distortionParameters)
        {
            DistortionModel = distortionModel;
            DistortionRadial = new DotNetMatrix.GeneralMatrix(distortionParameters, 1);
        }

        public void SetRotation(quaternion Rotation)
        {
            this.Rotation = Rotation.RotationMatrix;
        }

        public void SetRotationInverse(quaternion RotationInverse)
        {
            // The stored rotation is the inverse of the given quaternion's matrix.
            this.Rotation = RotationInverse.RotationMatrix.Inverse();
        }

        /// <summary>
        /// Applies the extrinsic rotation and translation from world coordinates to camera coordinates
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public vector ApplyExtrinsics(vector location)
        {
            // This maps world to camera coordinates, and ReverseExtrinsics undoes it.
            return Rotation * location + Translation;
        }

        /// <summary>
        /// Reverses extrinsic operation to find location the camera. Only applies where there is no skew parameter
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public vector ReverseExtrinsics(vector location)
        {
            return RotationInverse * (location - Translation);
        }

        /// <summary>
        /// Extracts the 2D pixel location of a given feature that represents a 3D world XYZ coordinate
        /// Used in data capture
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public vector CameraXYZ2Loc(vector location)
        {
            // Apply the camera lens, normalising the depth to 1
            var loc = LensMatrix * location;
            // Dividing by z projects onto the depth 1 plane. Points with z of 0 give infinity or
            // NaN.
            loc /= loc.z;
            // x is mirrored against XSize, and Loc2Direction undoes the same mirror.
            var locx = XSize - loc.x; // For image processing I am going to work with images flipped horizontally - by undoing here rather than image processing, we can be more efficient with the opencv library
            var locy = loc.y;

            // Apply any non-linear distortion
            return ApplyDistortion(locx, locy);
        }

        //// Maps a XYZ coordinate directly to its UV coordinate in the image
        public vector XYZ2Loc(vector xyz)
        {
            // Apply the rotation and translation
            var cameraCoord = xyz;
            cameraCoord = ApplyExtrinsics(cameraCoord);

            return CameraXYZ2Loc(cameraCoord);

        }

        public vector Loc2Direction(vector location)
        {
            // Calculate the inverse distortion
            var loc1 = RemoveDistortion(location.x, location.y);

            // The following assumes that the camera has been calibrated to
            // produce a vector length of 1 in the Z direction, and must
            // be scaled accordingly after this call.
            var vec = new double[] {XSize - loc1.x, loc1.y, 1}; // loc is the horizontal mirror image of vec, so get it back here for our calibration
            var locMatrix = new DotNetMatrix.GeneralMatrix(vec, 3);

            var xyzMat = LensMatrixInverse * locMatrix;

            var dir = new vector(xyzMat.GetElement(0, 0), xyzMat.GetElement(1, 0), xyzMat.GetElement(2, 0));

            // The direction is unit length, so callers scale it to reach a depth.
            return dir.Normalize;
        }

        public vector UV2Direction(vector uv)
        {
            return Loc2Direction(UV2Loc(uv));
        }

        public vector UV2Loc(vector uv)
        {
            return new vector(U2LocX(uv.x), V2LocY(uv.y));
        }

        public double U2LocX(double u)
        {
            // Normalised u maps to pixel centres: u of 0.5 on a 640 wide image gives 319.5. LocX2U
            // is its exact inverse.
            return u * XSize - 0.5;
        }

        public double V2LocY(double v)
        {
            return v * YSize - 0.5;
        }

        public vector Loc2UV(vector loc)
        {
            return LocXY2UV(loc.x, loc.y);
        }

        public vector LocXY2UV(double x, double y)
        {
            return new vector(LocX2U(x), LocY2V(y));
        }

        public double LocX2U(double locx)
        {
            return (locx + 0.5) / XSize;
        }

        public double LocY2V(double locy)
        {
            return (locy + 0.5) / YSize;
        }

        /// <summary>
        /// A utility function. Applies the distortion model
        /// to a location in pixel coordinates, and returns
        /// a distorted (or generally mapped) location.
        /// </summary>
        /// <param name="loc">Location to process</param>
        /// <returns>Distorted location</returns>
        private vector ApplyDistortion(double locx, double locy)
        {
            // Distance from center
            var d0 = DistanceFromCenter(locx, locy);

            // The distortion factor depends on the squared normalised radius from the principal
            // point.
            var f = DistortionCoeff(d0);

            d0 *= f;

            return DistanceFromTopLeft(d0);
        }

        /// <summary>
        /// A utility function. Removes the distortion from a given
        /// coordinate, using the distortion model.
        /// </summary>
        /// <param name="loc">Location with distortion</param>
        /// <returns>Location without distortion</returns>

        private vector RemoveDistortion(double locx, double locy)
        {
            // Distance from center
            var d0 = DistanceFromCenter(locx, locy);

            // Calculate the current distortion coefficient 
            var f = DistortionCoeff(d0);

            // Remove the distortion
            d0 /= f;

            // The factor is taken at the distorted radius, so this only approximates the inverse
            // of ApplyDistortion. It is not an exact round trip.
            return DistanceFromTopLeft(d0);
        }

        /// <summary>
        /// Utility function. Returns the distance in pixels of the coordinate
        /// from the principal point
        /// </summary>
        /// <param name="loc">A location in pixels coordinates</param>
        /// <returns>Distance to principal point</returns>
        private vector DistanceFromCenter(double locx, double locy)
        {
            // x coordinate from principal point
            var xFromPP = (locx - PrincipalPointX) / FX;

            // y coordinate from principal point
            var yFromPP = (locy - PrincipalPointY) / FY;

            return new vector(xFromPP, yFromPP);
        }

        /// <summary>
        /// Utility function. Returns the distance of a location
        /// from the principal point to the top-left corner of the
        /// image
        /// </summary>
        /// <param name="toCenter">the location from the principal point</param>
        /// <returns>Distance to top-left corner of image</returns>
        private vector DistanceFromTopLeft(vector fromCenter)
        {
            var locx = (fromCenter.x * FX) + PrincipalPointX;

            var locy = (fromCenter.y * FY) + PrincipalPointY;

            return new vector(locx, locy);
        }

        /// <summary>
        /// Returns the general distortion coefficient for this lens. The distortion coefficient scales a 2D pixel
        /// coordinate (x or y) by a factor dependant upon distortion model and coordinate
        /// </summary>
        /// <returns>The general distortion coefficient for this lens</returns>
        private double DistortionCoeff(vector fromCenter)
        {
            // Create the calcuation locus
            var loc2 = fromCenter.x * fromCenter.x + fromCenter.y * fromCenter.y;

            var d = 1.0;

            switch (DistortionModel)
            {
                case Distortion.SimpleRadial:
                    // With k1 of 0.1 at a normalised radius of 1, the factor is 1.1.
                    d = 1.0 + loc2 * DistortionRadial.GetElement(0, 0);
                    break;
                case Distortion.Radial:
                    // The Radial model adds a k2 times r to the fourth term. Unknown and None keep
                    // the factor at 1.
                    d = 1.0 + loc2 * DistortionRadial.GetElement(0, 0) + loc2 * loc2 * DistortionRadial.GetElement(0, 1);
                    break;
            }



            return d;
        }

    }

    public class CameraParametersDto
    {
        public int XSize { get; set; }
        public int YSize { get; set; }
        public double FX { get; set; }
        public double FY { get; set; }
        public double PPX { get; set; }
        public double PPY { get; set; }
        public string DistortionModel { get; set; }
        public double[] DistortionRadial { get; set; }
        public double[] Rotation { get; set; }
        public double[] Translation { get; set; }
    }
}
