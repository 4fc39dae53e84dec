using System;
using System.Runtime.InteropServices;

namespace Galtetec.ImageProcessing
{
    /// <summary>
    /// A single-channel 8-bit image held in unmanaged memory, one byte per pixel, no row padding.
    /// </summary>
    public unsafe class ByteArray : IDisposable
    {
        private IntPtr buffer;

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>Start of the first row.</summary>
        public IntPtr Buffer => buffer;

        public ByteArray(int width, int height)
        {
            Width = width;
            Height = height;
            buffer = Marshal.AllocHGlobal(Math.Max(1, width * height));
            for (int i = 0; i < width * height; i++)
                ((byte*)buffer)[i] = 0;
        }

        ~ByteArray()
        {
            Dispose(false);
        }

        /// <summary>Pointer to row y.</summary>
        public byte* this[int y] => (byte*)buffer + (long)y * Width;

        /// <summary>Mean pixel value.</summary>
        public double Mean
        {
            get
            {
                long sum = 0;
                byte* p = (byte*)buffer;
                long n = (long)Width * Height;
                for (long i = 0; i < n; i++)
                    sum += p[i];
                return n == 0 ? 0 : (double)sum / n;
            }
        }

        /// <summary>Copies this image into target (resized to this image when its size differs).</summary>
        public void Copy(ref ByteArray target)
        {
            if (target == null || target.Width != Width || target.Height != Height)
            {
                target?.Dispose();
                target = new ByteArray(Width, Height);
            }
            System.Buffer.MemoryCopy((void*)buffer, (void*)target.buffer, (long)Width * Height, (long)Width * Height);
        }

        /// <summary>Sets to 0 every pixel whose mask value has none of the given bits.</summary>
        public void Mask(ByteArray mask, int bits)
        {
            if (mask.Width != Width || mask.Height != Height)
                throw new ArgumentException("Image sizes differ");
            byte* p = (byte*)buffer;
            byte* m = (byte*)mask.buffer;
            long n = (long)Width * Height;
            for (long i = 0; i < n; i++)
                if ((m[i] & bits) == 0)
                    p[i] = 0;
        }

        /// <summary>Subtracts other pixel by pixel, clamping at 0.</summary>
        public void Sub(ByteArray other)
        {
            if (other.Width != Width || other.Height != Height)
                throw new ArgumentException("Image sizes differ");
            byte* p = (byte*)buffer;
            byte* q = (byte*)other.buffer;
            long n = (long)Width * Height;
            for (long i = 0; i < n; i++)
                p[i] = (byte)Math.Max(0, p[i] - q[i]);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (buffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(buffer);
                buffer = IntPtr.Zero;
            }
        }
    }
}
