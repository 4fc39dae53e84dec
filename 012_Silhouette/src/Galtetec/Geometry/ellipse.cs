/*
 * Describes a 2-D ellipse from the two ends of its major axis and its semi-minor length. It
 * samples points on the ellipse by stepping the polar angle about the centre.
 */
using System;
using System.Collections.Generic;
namespace Galtetec.Geometry
{
    public struct ellipse
    {
        /// <summary>
        /// An ellipse is defined by its two ends of the major axis plus the semiminor axis length
        /// </summary>
        private vector semiMajorEnd;
        private vector centre;
        private double semiMinorAxis;
        private double rotation;
        private double semiMajorAxis;
        private double eccentricity;
        public ellipse(
            vector endA,
            vector endB,
            double semiMinorAxis)
        {
            if (endA.Dim != 2 || endB.Dim != 2)
                throw new ArgumentException("Ellipses only defined for 2d");
            // The semi-minor length may equal half the axis length but not exceed it, so the
            // eccentricity below stays real.
            if (semiMinorAxis > (endA - endB).Norm / 2.0)
                throw new ArgumentException("Ellipse major axis must be longer than minor axis");
            this.semiMinorAxis = semiMinorAxis;
            centre = (endA + endB) / 2.0;
            semiMajorEnd = endA;
            semiMajorAxis = (endA - centre).Norm;
            vector v = endA - centre;
            rotation = Math.Atan2(v.y, v.x);
            eccentricity = Math.Sqrt(1 - Math.Pow(semiMinorAxis, 2) / Math.Pow(semiMajorAxis, 2));
        }

        public List<vector> Locations(int count)
        {
            List<vector> ret = new List<vector>();
            for (int i = 0; i < count; i++)
            {
                double angle = 2 * Math.PI * i / count;
                vector rayDir = new vector(Math.Cos(angle + rotation), Math.Sin(angle + rotation));
                line l = new line(centre, rayDir);
                // This is the polar radius about the centre, b/√(1−e²cos²θ), with θ measured from
                // the major axis. E.g. a=2, b=1 gives e≈0.866, radius 2 at θ=0 and 1 at θ=π/2.
                // Points are evenly spaced in angle, not in arc length.
                double mul = semiMinorAxis / Math.Sqrt(1.0 - Math.Pow(eccentricity * Math.Cos(angle), 2));
                ret.Add(l.Eval(mul));
            }
            return ret;
        }
    }
}
