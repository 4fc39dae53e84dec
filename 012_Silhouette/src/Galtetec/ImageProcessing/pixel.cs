/*
 * An RGB color held as three bytes, stored in blue, green, red field order, with a gray-level
 * view, named colors and per-channel arithmetic. Each operator computes every channel as an int or
 * double, clamps it to 0..255 and then casts it to byte, so results saturate instead of wrapping
 * around. Min, Max and Complement also work channel by channel.
 */
using System;

namespace Galtetec.ImageProcessing {
    public struct pixel {
        public byte b;
        public byte g;
        public byte r;

        /// <summary>
        /// Arguments are cast straight to byte without clamping, so values outside 0..255 keep only
        /// their low byte.
        /// </summary>
        public pixel(int r, int g, int b) {
            this.b = (byte) b;
            this.g = (byte) g;
            this.r = (byte) r;
        }

        public pixel(int i) : this(i, i, i) {
        }

        public pixel(pixel p) : this(p.r, p.g, p.b) {
        }

        /// <summary>
        /// Reading averages the channels with integer division, so (10 + 20 + 31) / 3 gives 20.
        /// Writing copies the same value into all three channels.
        /// </summary>
        public int i {
            get { return (r + g + b) / 3; }
            set { r = g = b = (byte) value; }
        }

        public static pixel Red = new pixel(255, 0, 0);
        public static pixel Green = new pixel(0, 255, 0);
        public static pixel Blue = new pixel(0, 0, 255);
        public static pixel Yellow = new pixel(255, 255, 0);
        public static pixel Cyan = new pixel(0, 255, 255);
        public static pixel Magenta = new pixel(255, 0, 255);
        public static pixel White = new pixel(255);
        public static pixel Gray = new pixel(127);
        public static pixel Black = new pixel(0);

        /// <summary>
        /// Scales each channel and clamps it: k = 1.5 on r = 200 gives 300, which becomes 255. The
        /// cast to byte drops the fraction, so 0.5 * 3 becomes 1.
        /// </summary>
        public static pixel operator *(double k, pixel p) {
            return new pixel((byte) Math.Max(0, Math.Min(255, k * p.r)), (byte) Math.Max(0, Math.Min(255, k * p.g)),
                (byte) Math.Max(0, Math.Min(255, k * p.b)));
        }

        public static pixel operator *(pixel p, double k) {
            return k * p;
        }

        public static pixel operator +(double k, pixel p) {
            return new pixel((byte) Math.Max(0, Math.Min(255, (k + p.r))), (byte) Math.Max(0, Math.Min(255, (k + p.g))),
                (byte) Math.Max(0, Math.Min(255, (k + p.b))));
        }

        public static pixel operator +(pixel p, double k) {
            return k + p;
        }

        public static pixel operator +(pixel p, pixel q) {
            return new pixel((byte) Math.Max(0, Math.Min(255, (p.r + q.r))), (byte) Math.Max(0, Math.Min(255, (p.g + q.g))),
                (byte) Math.Max(0, Math.Min(255, (p.b + q.b))));
        }

        /// <summary>
        /// Reuses the clamping in the double-plus-pixel operator by adding -k.
        /// </summary>
        public static pixel operator -(pixel p, double k) {
            return -k + p;
        }

        /// <summary>
        /// Differences below zero clamp to 0, so 50 - 80 gives 0.
        /// </summary>
        public static pixel operator -(pixel p, pixel q) {
            return new pixel((byte) Math.Max(0, Math.Min(255, (p.r - q.r))), (byte) Math.Max(0, Math.Min(255, (p.g - q.g))),
                (byte) Math.Max(0, Math.Min(255, (p.b - q.b))));
        }

        public static pixel Min(pixel p, pixel q) {
            return new pixel(Math.Min(p.r, q.r), Math.Min(p.g, q.g), Math.Min(p.b, q.b));
        }

        public static pixel Max(pixel p, pixel q) {
            return new pixel(Math.Max(p.r, q.r), Math.Max(p.g, q.g), Math.Max(p.b, q.b));
        }

        public static pixel Complement(pixel p) {
            // XOR with 255 flips all eight bits, which equals 255 minus the channel.
            return new pixel(255 ^ p.r, 255 ^ p.g, 255 ^ p.b);
        }
    }
}
