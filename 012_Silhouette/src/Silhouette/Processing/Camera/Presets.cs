/*
 * Builds 3x3 matrices, with all other entries zero, for the identity and for rotations of a given
 * number of degrees about one axis, plus a three-component vector used as the default camera
 * translation.
 */
using System;
using Galtetec.Geometry;

namespace Silhouette.Processing.Camera
{
    public static class Presets
    {
        /// <summary>
        /// Identity matrix, which CameraParameters uses as its default rotation, so its inverse is
        /// also the identity.
        /// </summary>
        public static DotNetMatrix.GeneralMatrix RotationMatrix()
        {
            var mat = new DotNetMatrix.GeneralMatrix(3, 3);
            mat.SetElement(0, 0, 1);
            mat.SetElement(1, 1, 1);
            mat.SetElement(2, 2, 1);
            return mat;
        }

        public static DotNetMatrix.GeneralMatrix RotationMatrixZ(double degrees)
        {
            var mat = new DotNetMatrix.GeneralMatrix(3, 3);
            
            
            // Degrees are converted to radians; at 90 degrees the first column becomes (0,1,0), so
            // x maps onto y.
            mat.SetElement(0, 0, Math.Cos(Math.PI * degrees / 180.0));
            mat.SetElement(1, 0, Math.Sin(Math.PI * degrees / 180.0));
            mat.SetElement(0, 1, -Math.Sin(Math.PI * degrees / 180.0));
            mat.SetElement(1, 1, Math.Cos(Math.PI * degrees / 180.0));
            mat.SetElement(2, 2, 1);

            return mat;
        }

        public static DotNetMatrix.GeneralMatrix RotationMatrixY(double degrees)
        {
            var mat = new DotNetMatrix.GeneralMatrix(3, 3);
            mat.SetElement(0, 0, Math.Cos(Math.PI * degrees / 180.0));
            mat.SetElement(0, 2, Math.Sin(Math.PI * degrees / 180.0));
            // The negative sine sits below the diagonal here, so 90 degrees sends x to (0,0,-1).
            mat.SetElement(2, 0, -Math.Sin(Math.PI * degrees / 180.0));
            mat.SetElement(2, 2, Math.Cos(Math.PI * degrees / 180.0));
            mat.SetElement(1, 1, 1);
            return mat;
        }

        public static DotNetMatrix.GeneralMatrix RotationMatrixX(double degrees)
        {
            var mat = new DotNetMatrix.GeneralMatrix(3, 3);
            
            
            mat.SetElement(1, 1, Math.Cos(Math.PI * degrees / 180.0));
            // At 90 degrees the second column becomes (0,0,1), so y maps onto z.
            mat.SetElement(2, 1, Math.Sin(Math.PI * degrees / 180.0));
            mat.SetElement(1, 2, -Math.Sin(Math.PI * degrees / 180.0));
            mat.SetElement(2, 2, Math.Cos(Math.PI * degrees / 180.0));
            mat.SetElement(0, 0, 1);
            return mat;
        }

        public static vector Origin()
        {
            return new vector(3);
        }
    }
}
