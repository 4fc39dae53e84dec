/*
 * Converts outline points between image pixel coordinates and a packed byte form of normalized
 * coordinates. Get01Point maps a pixel to the unit square at the pixel's center, x/width +
 * 1/(2·width). GetIntPoint and GetFloatPoint invert that mapping and clamp the result into the
 * image. The GetBytes methods write each point as two 4-byte floats, X then Y, through
 * BinaryWriter, and the readers walk a byte array in 8-byte steps with BitConverter in the same
 * order. The byte readers turn a null array into an empty list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Silhouette.DataAccess
{
    public static class Converter
    {
        /// <summary>
        /// Copies the array into a list and passes it to the list overload, so the same empty-input
        /// and zero-size checks apply.
        /// </summary>
        public static byte[] GetBytesFromPointList(Point[] points, Size imageSize)
        {
            List<Point> listPoints = new List<Point>(points);
            return GetBytesFromPointList(listPoints, imageSize);
        }

        public static byte[] GetBytesFromPointList(List<Point> points, Size imageSize)
        {
            // A zero width or height would make the normalization divide by zero, so such images
            // give null, just as an empty point list does.
            if (points == null || points.Count == 0 || imageSize.Width == 0 || imageSize.Height == 0)
            {
                return null;
            }

            // The capacity is the exact output size of 8 bytes per point; for example, 3 points
            // give 24 bytes.
            using (MemoryStream ms = new MemoryStream(points.Count * sizeof(Single) * 2))//4 byte size of float
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    foreach (Point p in points)
                    {
                        // Example: in a 100×50 image, pixel (10, 20) becomes (0.005 + 0.1, 0.01 +
                        // 0.4) = (0.105, 0.41).
                        PointF p01 = Get01Point(p, imageSize);
                        bw.Write(p01.X);
                        bw.Write(p01.Y);
                    }
                    // ToArray copies only the bytes written so far, and it runs before the using
                    // blocks dispose the writer and the stream.
                    return ms.ToArray();
                }
            }
        }


        /// <summary>
        /// The params form lets callers pass vectors directly; it copies them into a list for the
        /// overload below.
        /// </summary>
        public static byte[] GetBytesFromFloatPointList(params Galtetec.Geometry.vector[] points)
        {
            List<Galtetec.Geometry.vector> listPoints = new List<Galtetec.Geometry.vector>(points);
            return GetBytesFromFloatPointList(listPoints);
        }

        /// <summary>
        /// Unlike the pixel overloads, this writes the coordinates as given, only narrowed to
        /// float, with no normalization by image size.
        /// </summary>
        public static byte[] GetBytesFromFloatPointList(List<Galtetec.Geometry.vector> points)
        {
            if (points == null || points.Count == 0)
            {
                return null;
            }

            using (MemoryStream ms = new MemoryStream(points.Count * sizeof(Single) * 2))//4 byte size of float
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    foreach (Galtetec.Geometry.vector p in points)
                    {
                        bw.Write((float)p.x);
                        bw.Write((float)p.y);
                    }
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Writes coordinates unchanged. An empty sequence gives an empty array rather than null,
        /// and the stream grows as needed because the count is not known in advance.
        /// </summary>
        public static byte[] GetBytesFromFloatPointList(IEnumerable<PointF> points)
        {
            if (points == null)
            {
                return null;
            }

            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    foreach (PointF p in points)
                    {
                        bw.Write(p.X);
                        bw.Write(p.Y);
                    }
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Uses the same byte layout as the pixel-list writer but takes float pixel coordinates.
        /// Each point is normalized by the PointF overload of Get01Point, and an empty sequence
        /// gives an empty array.
        /// </summary>
        public static byte[] GetBytesFromFloatPointListR(IEnumerable<PointF> points, Size imageSize)
        {
            if (points == null)
            {
                return null;
            }

            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    foreach (PointF p in points)
                    {
                        PointF p01 = Get01Point(p, imageSize);
                        bw.Write(p01.X);
                        bw.Write(p01.Y);
                    }
                    return ms.ToArray();
                }
            }
        }



        /// <summary>
        /// Returns the stored normalized values as they are, without converting them back to
        /// pixels.
        /// </summary>
        public static List<PointF> GetFloat_01_PointListFromByteArray(byte[] ba)
        {
            if (ba == null)
            {
                return new List<PointF>(0);
            }

            const int floatSizeInBytes = sizeof(Single);//4
            const int stepSize = floatSizeInBytes * 2;

            int dataLen = ba.Length;
            List<PointF> points = new List<PointF>(dataLen / stepSize);
            for (int i = 0; i < dataLen; i += stepSize)
            {
                // X is read at offset i and Y at offset i + 4 in each 8-byte step.
                float x = BitConverter.ToSingle(ba, i);
                float y = BitConverter.ToSingle(ba, i + floatSizeInBytes);
                points.Add(new PointF(x, y));
            }
            return points;
        }

        public static List<PointF> GetFloatPointListFromByteArray(byte[] ba, Size imageSize)
        {
            if (ba == null)
            {
                return new List<PointF>(0);
            }

            const int floatSizeInBytes = sizeof(Single);//4
            const int stepSize = floatSizeInBytes * 2;

            int dataLen = ba.Length;
            // Integer division drops a trailing partial pair; for example, 20 bytes give 2 points
            // and the last 4 bytes are ignored.
            int points = dataLen / stepSize;
            int effectiveLength = points * stepSize;
            List<PointF> listReturn = new List<PointF>(effectiveLength / stepSize);
            for (int i = 0; i < effectiveLength; i += stepSize)
            {
                PointF p = new PointF
                {
                    X = BitConverter.ToSingle(ba, i),
                    Y = BitConverter.ToSingle(ba, i + floatSizeInBytes)
                };
                // Converts back to pixel space and clamps, as GetFloatPoint describes.
                listReturn.Add(GetFloatPoint(p, imageSize));
            }
            return listReturn;
        }

        public static List<Point> GetPointListFromByteArray(byte[] ba, Size imageSize)
        {
            if (ba == null)
            {
                return new List<Point>(0);
            }

            const int floatSizeInBytes = sizeof(Single);//4
            const int stepSize = floatSizeInBytes * 2;

            int dataLen = ba.Length;
            int points = dataLen / stepSize;
            int effectiveLength = points * stepSize;
            List<Point> listReturn = new List<Point>(effectiveLength / stepSize);
            for (int i = 0; i < effectiveLength; i += stepSize)
            {
                PointF p01 = new PointF
                {
                    X = BitConverter.ToSingle(ba, i),
                    Y = BitConverter.ToSingle(ba, i + floatSizeInBytes)
                };
                // Rounds to the nearest whole pixel and clamps, as GetIntPoint describes.
                listReturn.Add(GetIntPoint(p01, imageSize));
            }
            return listReturn;
        }

        /// <summary>
        /// Builds a series from plain values: each value becomes X and its index becomes Y, so
        /// {3.5, 7} gives (3.5, 0) and (7, 1). Unlike the byte readers, this returns null for null
        /// input.
        /// </summary>
        public static List<PointF> GetFloatPointListFromFloatArray(float[] floatArray)
        {
            if (floatArray == null)
            {
                return null;
            }

            int count = floatArray.Length;
            List<PointF> listReturn = new List<PointF>(count);
            for (int i = 0; i < count; i++)
            {
                float x = floatArray[i];
                float y = i;
                PointF p = new PointF(x, y);
                listReturn.Add(p);
            }
            return listReturn;
        }

        /// <summary>
        /// Inverts Get01Point by subtracting the half-pixel offset and scaling back up. For
        /// example, 0.105 in a width of 100 gives (0.105 − 0.005) × 100 = 10.
        /// </summary>
        public static Point GetIntPoint(PointF inPoint, Size size)
        {
            double width = size.Width;
            double height = size.Height;
            double xMul2 = 1 / (width * 2);
            double yMul2 = 1 / (height * 2);

            double xa = (inPoint.X - xMul2) * width;
            double ya = (inPoint.Y - yMul2) * height;

            // Math.Round with no mode given rounds halves to the even neighbour, so 2.5 becomes 2
            // and 3.5 becomes 4.
            double xr = Math.Round(xa, 0);
            double yr = Math.Round(ya, 0);

            int x = (int)xr;
            int y = (int)yr;

            // Clamping keeps the result a valid pixel index from 0 to Width − 1. For example, a
            // normalized 1.2 in width 100 gives 119.5, which rounds to 120 and is clamped to 99.
            if (x < 0)
            {
                x = 0;
            }
            else if (x > size.Width - 1)
            {
                x = size.Width - 1;
            }

            if (y < 0)
            {
                y = 0;
            }
            else if (y > size.Height - 1)
            {
                y = size.Height - 1;
            }

            return new Point(x, y);
        }

        /// <summary>
        /// Does the same inversion as GetIntPoint but keeps the fraction, so 0.1 in width 100 gives
        /// 9.5 rather than a rounded pixel. The result is clamped to 0..Width − 1 the same way.
        /// </summary>
        public static PointF GetFloatPoint(PointF inPoint, Size size)
        {
            double width = size.Width;
            double height = size.Height;
            double xMul2 = 1 / (width * 2);
            double yMul2 = 1 / (height * 2);

            double x = (inPoint.X - xMul2) * width;
            double y = (inPoint.Y - yMul2) * height;

            float xf = (float)x;
            float yf = (float)y;

            if (xf < 0)
            {
                xf = 0;
            }
            else if (xf > size.Width - 1)
            {
                xf = size.Width - 1;
            }

            if (yf < 0)
            {
                yf = 0;
            }
            else if (yf > size.Height - 1)
            {
                yf = size.Height - 1;
            }

            return new PointF(xf, yf);
        }

        /// <summary>
        /// Adding half a pixel's share puts each pixel at its center. Pixel 0 of width 4 maps to
        /// 0.125 and pixel 3 to 0.875, so in-range pixels fall strictly between 0 and 1.
        /// </summary>
        public static PointF Get01Point(PointF inPoint, Size size)
        {
            float width = size.Width;
            float height = size.Height;
            float xMul2 = 1f / (width * 2);
            float yMul2 = 1f / (height * 2);

            PointF newPoint = new PointF();
            newPoint.X = xMul2 + ((float)inPoint.X / width);
            newPoint.Y = yMul2 + ((float)inPoint.Y / height);

            return newPoint;
        }

        /// <summary>
        /// The int coordinates are promoted to float before dividing, so no integer division
        /// happens.
        /// </summary>
        public static PointF Get01Point(Point inPoint, Size size)
        {
            float width = size.Width;
            float height = size.Height;
            float xMul2 = 1f / (width * 2);
            float yMul2 = 1f / (height * 2);

            PointF newPoint = new PointF();
            newPoint.X = xMul2 + (inPoint.X / width);
            newPoint.Y = yMul2 + (inPoint.Y / height);

            return newPoint;
        }

        /// <summary>
        /// Uses the same formula as the PointF overload of Get01Point.
        /// </summary>
        public static PointF Get01PointF(PointF inPoint, Size size)
        {
            float width = size.Width;
            float height = size.Height;
            float xMul2 = 1f / (width * 2);
            float yMul2 = 1f / (height * 2);

            PointF newPoint = new PointF();
            newPoint.X = xMul2 + (inPoint.X / width);
            newPoint.Y = yMul2 + (inPoint.Y / height);

            return newPoint;
        }
    }
}
