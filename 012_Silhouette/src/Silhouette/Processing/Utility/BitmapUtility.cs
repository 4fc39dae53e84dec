/*
 * Moves pixel data between GDI+ bitmaps and GeneralMatrix values. Each method locks the bitmap as
 * 24-bit or 8-bit indexed and copies one row at a time through a managed byte buffer with
 * Marshal.Copy. Rows are reached by stepping in units of Stride, so row padding is skipped.
 * ExtractChannels splits a region into red, green and blue matrices. CombineChannels and the two
 * ToBitmap methods go the other way, scaling values from 0..normMax onto bytes 0..255.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using DotNetMatrix;

namespace Silhouette.Processing.Utility
{
    public static class BitmapUtility
    {
        /// <summary>
        /// Each matrix gets extent.Height rows and extent.Width columns. extent has to lie inside
        /// the image, otherwise the row offsets and byte indexes run past the locked data or the
        /// row buffer.
        /// </summary>
        public static void ExtractChannels(Bitmap image, Rectangle extent, out GeneralMatrix r, out GeneralMatrix g, out GeneralMatrix b)
        {
            r = new GeneralMatrix(extent.Height, extent.Width);
            g = new GeneralMatrix(extent.Height, extent.Width);
            b = new GeneralMatrix(extent.Height, extent.Width);

            var whole = new Rectangle(0, 0, image.Width, image.Height);
            // Locking as Format24bppRgb gives three bytes per pixel in blue, green, red order,
            // whatever format the bitmap itself uses.
            BitmapData iData = image.LockBits(whole, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            IntPtr iPtr = iData.Scan0;

            // Holds one whole image row; the region's columns are picked out of it after the copy.
            var rowWord = new byte[iData.Width * 3];
            for (int row = 0; row < r.RowDimension; row++)
            {
                // The pointer arithmetic uses 32-bit or 64-bit integers to match the process's
                // pointer size.
                if (IntPtr.Size == 4)
                {
                    // The row offset is (row + extent.Top) * Stride, so matrix row 0 reads the
                    // first row of the region.
                    Marshal.Copy((IntPtr)(iPtr.ToInt32() + ((row + extent.Top) * iData.Stride)), rowWord, 0, iData.Width * 3);
                }
                else // size == 8
                {
                    Marshal.Copy((IntPtr)(iPtr.ToInt64() + ((row + extent.Top) * iData.Stride)), rowWord, 0, iData.Width * 3);
                }

                // column counts bytes, three per pixel. With extent.Left at 2, matrix column 0
                // reads bytes 6, 7 and 8.
                for (int column = 0; column < r.ColumnDimension * 3; column += 3)
                {
                    b.SetElement(row, column / 3, rowWord[column + (extent.Left * 3)]);
                    g.SetElement(row, column / 3, rowWord[column + (extent.Left * 3) + 1]);
                    r.SetElement(row, column / 3, rowWord[column + (extent.Left * 3) + 2]);
                }
            }
            image.UnlockBits(iData);
        }

        public static Bitmap CombineChannels(GeneralMatrix r, GeneralMatrix g, GeneralMatrix b, double normMax)
        {
            // The output size is taken from r, so g and b need at least as many rows and columns.
            var image = new Bitmap(r.ColumnDimension, r.RowDimension);
            var whole = new Rectangle(0, 0, image.Width, image.Height);
            BitmapData iData = image.LockBits(whole, ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            IntPtr iPtr = iData.Scan0;

            var rowWord = new byte[iData.Width * 3];
            for (int row = 0; row < iData.Height; row++)
            {
                for (int column = 0; column < rowWord.Length / 3; column++)
                {
                    // Convert.ToByte rounds to the nearest integer and throws OverflowException
                    // for results outside 0..255, so each element has to lie within 0..normMax.
                    double rd = 255 * r.GetElement(row, column) / normMax;
                    double gd = 255 * g.GetElement(row, column) / normMax;
                    double bd = 255 * b.GetElement(row, column) / normMax;
                    // Bytes are written blue first to match the 24bpp memory layout.
                    rowWord[column * 3] = Convert.ToByte(bd);
                    rowWord[(column * 3) + 1] = Convert.ToByte(gd);
                    rowWord[(column * 3) + 2] = Convert.ToByte(rd);
                }

                //Stride is the byte length of an image row, padded so that the next row starts on a 4-byte boundary.
                if (IntPtr.Size == 4)
                {
                    Marshal.Copy(rowWord, 0, (IntPtr)(iPtr.ToInt32() + (row * iData.Stride)), iData.Width * 3);
                }
                else // size == 8
                {
                    Marshal.Copy(rowWord, 0, (IntPtr)(iPtr.ToInt64() + (row * iData.Stride)), iData.Width * 3);
                }
            }

            image.UnlockBits(iData);
            return image;
        }

        // normMax should either be NaN or value that is >= 255.
        public static Bitmap ToBitmap(this GeneralMatrix image, double normMax = double.NaN)
        {      
            if (image == null)
            {
                return null;
            }

            var bitmap = new Bitmap(image.ColumnDimension, image.RowDimension);
            // When no normMax is given, the brightest element is scaled to 255. For example, a
            // maximum of 1000 turns an element of 500 into 127.5, which rounds to 128.
            if (double.IsNaN(normMax))
            {
                normMax = image.RowPackedCopy.Max();
            }

            // A zero normMax would make the scale undefined, so the new bitmap is returned with no
            // pixels written.
            if (normMax == 0)
            {
                return bitmap;
            }

            var whole = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            BitmapData mData = bitmap.LockBits(whole, ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            IntPtr mPtr = mData.Scan0;

            var rowWord = new byte[mData.Width * 3];
            for (int row = 0; row < mData.Height; row++)
            {
                for (int column = 0; column < rowWord.Length / 3; column++)
                {
                    double size = 255 * image.GetElement(row, column) / normMax; //This needs to go from between 0 and normMax to 0 and 255
                    var gray = Convert.ToByte(size);
                    rowWord[column * 3] = gray;//blue
                    rowWord[(column * 3) + 1] = gray; //green
                    rowWord[(column * 3) + 2] = gray; //red
                }

                //Stride is the byte length of an image row, padded so that the next row starts on a 4-byte boundary.
                if (IntPtr.Size == 4)
                {
                    Marshal.Copy(rowWord, 0, (IntPtr)(mPtr.ToInt32() + (row * mData.Stride)), mData.Width * 3);
                }
                else
                {
                    Marshal.Copy(rowWord, 0, (IntPtr)(mPtr.ToInt64() + (row * mData.Stride)), mData.Width * 3);
                }
            }

            bitmap.UnlockBits(mData);
            return bitmap;
        }

        /// <summary>
        /// Same scaling as ToBitmap but one byte per pixel. The bytes are palette indices into the
        /// gray palette set below, so index i shows gray level i.
        /// </summary>
        public static Bitmap ToBitmap8bpp(GeneralMatrix image, double normMax = double.NaN)
        {
            if (image == null)
            {
                return null;
            }

            var bitmap = new Bitmap(image.ColumnDimension, image.RowDimension, PixelFormat.Format8bppIndexed);
            ColorPalette palette = bitmap.Palette;
            for (int i = 0; i < palette.Entries.Length; i++)
            {
                palette.Entries[i] = Color.FromArgb(i, i, i);
            }
            // Bitmap.Palette hands back a copy, so the edited palette has to be assigned back
            // before it takes effect.
            bitmap.Palette = palette;
            if (double.IsNaN(normMax))
            {
                normMax = image.RowPackedCopy.Max();
            }

            if (normMax == 0)
            {
                return bitmap;
            }

            var whole = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            BitmapData mData = bitmap.LockBits(whole, ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            IntPtr mPtr = mData.Scan0;

            // There is one byte per pixel, so the buffer holds Width bytes, and only Width bytes
            // are copied per row even when Stride is larger.
            var rowWord = new byte[mData.Width];
            for (int row = 0; row < mData.Height; row++)
            {
                for (int column = 0; column < rowWord.Length; column++)
                {
                    // This uses the same rounding and 0..normMax range as ToBitmap; values outside
                    // that range make Convert.ToByte throw.
                    double normalised = 255 * image.GetElement(row, column) / normMax;
                    rowWord[column] = Convert.ToByte(normalised);
                }

                //Stride is the byte length of an image row, padded so that the next row starts on a 4-byte boundary.
                if (IntPtr.Size == 4)
                {
                    Marshal.Copy(rowWord, 0, (IntPtr)(mPtr.ToInt32() + (row * mData.Stride)), mData.Width);
                }
                else
                {
                    Marshal.Copy(rowWord, 0, (IntPtr)(mPtr.ToInt64() + (row * mData.Stride)), mData.Width);
                }
            }

            bitmap.UnlockBits(mData);
            return bitmap;
        }
    }
}
