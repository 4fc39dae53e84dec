using System;

namespace Silhouette.Processing
{
    /// <summary>
    /// An integer pixel location: X is the column, Y the row.
    /// </summary>
    public struct PointI : IEquatable<PointI>
    {
        public int X;
        public int Y;

        public PointI(int x, int y)
        {
            X = x;
            Y = y;
        }

        /// <summary>The point moved by dx columns and dy rows.</summary>
        public static PointI Offset(PointI p, int dx, int dy)
        {
            return new PointI(p.X + dx, p.Y + dy);
        }

        /// <summary>Euclidean distance in pixels.</summary>
        public static double DistanceBetween(PointI a, PointI b)
        {
            double dx = a.X - b.X;
            double dy = a.Y - b.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>Euclidean distance to other, in pixels.</summary>
        public double DistanceTo(PointI other)
        {
            return DistanceBetween(this, other);
        }

        public bool Equals(PointI other)
        {
            return X == other.X && Y == other.Y;
        }

        public override bool Equals(object obj)
        {
            return obj is PointI other && Equals(other);
        }

        public override int GetHashCode()
        {
            return X * 397 ^ Y;
        }

        public static bool operator ==(PointI a, PointI b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(PointI a, PointI b)
        {
            return !a.Equals(b);
        }

        public override string ToString()
        {
            return $"({X}, {Y})";
        }
    }
}
