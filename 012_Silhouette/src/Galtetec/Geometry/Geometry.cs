/*
 * Provides double-precision 2D and 3D vector arithmetic for image and point-cloud work. A vector
 * whose x is NaN marks a missing value, and most operators return that marker instead of
 * computing. Transform builders return 4x4 homogeneous GeneralMatrix objects, chained by left
 * multiplication. These are applied to vectors through the matrix-vector operator, which adds the
 * fourth column as a translation. KD-tree passes edit point lists in place: they drop exact
 * duplicates, then merge, smooth or thin neighbours within a distance. Quaternion and vector both
 * cache squared length and length lazily, with zero meaning not yet computed.
 */
namespace Galtetec.Geometry
{
    #region Includes

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;
    using System.Drawing;
    using KDTreeDLL;
    using DotNetMatrix;
    #endregion

    #region Quaternion class

    /// <summary>
    /// Holds a rotation as four public components and converts it to a 3x3 matrix; the cached norms
    /// play no part in RotationMatrix.
    /// </summary>
    public class quaternion
    {
        #region Member variables
        /// <summary>
        /// RotationMatrix treats QW as the scalar part and QX, QY, QZ as the vector part.
        /// </summary>
        public double QW, QX, QY, QZ;
        /// <summary>
        /// Cached squared length; 0 means not yet computed, so a zero quaternion is recomputed on
        /// every read.
        /// </summary>
        private double normSqr;
        /// <summary>
        /// Cached length, filled from NormSqr under the same zero-means-unset rule.
        /// </summary>
        private double norm;
        #endregion

        #region Constructors
        public quaternion(double QW, double QX, double QY, double QZ)
        {
            this.QW = QW;
            this.QX = QX;
            this.QY = QY;
            this.QZ = QZ;
            norm = normSqr = 0;
        }
        #endregion

        #region Properties
        public bool IsNaN
        {
            get { return (double.IsNaN(QW) || double.IsNaN(QX) || double.IsNaN(QY) || double.IsNaN(QZ)); }
        }
        public double NormSqr
        {
            get
            {
                // A NaN component forces NaN, and since NaN is not equal to 0 the next line leaves
                // it, so NaN is returned.
                if (this.IsNaN) normSqr = double.NaN;
                if (normSqr == 0) normSqr = (QW * QW + QX * QX + QY * QY + QZ * QZ);
                return normSqr;
            }
        }
        public double Norm
        {
            get
            {
                if (this.IsNaN) norm = double.NaN;
                if (norm == 0) norm = Math.Sqrt(this.NormSqr);
                return norm;
            }
        }
        /// <summary>
        /// Uses the diagonal form 2(w²+a²)-1, which equals 1-2(b²+c²) only when the norm is 1, so
        /// the quaternion must already be of unit length; nothing here normalizes it. For (1,0,0,0)
        /// each diagonal term is 2·1-1 = 1 and each off-diagonal term is 0, giving the identity.
        /// </summary>
        public GeneralMatrix RotationMatrix
        {
            get
            {
                GeneralMatrix R = null;
                R = new GeneralMatrix(3, 3);
                R.SetElement(0, 0, (2 * (QW * QW + QX * QX)) - 1);
                R.SetElement(0, 1, (2 * (QX * QY - QW * QZ)));
                R.SetElement(0, 2, (2 * (QX * QZ + QW * QY)));
                R.SetElement(1, 0, (2 * (QX * QY + QW * QZ)));
                R.SetElement(1, 1, (2 * (QW * QW + QY * QY)) - 1);
                R.SetElement(1, 2, (2 * (QY * QZ - QW * QX)));
                R.SetElement(2, 0, (2 * (QX * QZ - QW * QY)));
                R.SetElement(2, 1, (2 * (QY * QZ + QW * QX)));
                R.SetElement(2, 2, (2 * (QW * QW + QZ * QZ)) - 1);
                return R;
            }
        }
        #endregion
    }
    #endregion

    #region Vector class
    /// <summary>
    /// Converts between pixel indices and normalized image coordinates, where 0 and 1 are the outer
    /// image edges and each pixel is addressed at its centre.
    /// </summary>
    public static class vectorUtil
    {
        #region Pixel/UV conversion
        /// <summary>
        /// Adds half a pixel before dividing so the result is the pixel centre: pixel 0 of a 4-wide
        /// image maps to 0.5/4 = 0.125 and pixel 3 to 0.875. The result is a 2D vector.
        /// </summary>
        public static vector Pixel2UV(PointF pixel, Size size)
        {
            return new vector((pixel.X + 0.5) / size.Width, (pixel.Y + 0.5) / size.Height);
        }
        public static PointF Pixel2PointF(PointF pixel, Size size)
        {
            // Same mapping as Pixel2UV, computed in single precision and returned as a PointF.
            return new PointF((float)(pixel.X + 0.5) / size.Width, (float)(pixel.Y + 0.5) / size.Height);
        }
        /// <summary>
        /// Inverse of Pixel2UV: 0.125 in a 4-wide image gives 0.125·4 - 0.5 = 0, the first pixel.
        /// Only x and y are read.
        /// </summary>
        public static PointF UV2Pixel(vector vector, Size size)
        {
            double x = (vector.x * size.Width) - 0.5;
            double y = (vector.y * size.Height) - 0.5;
            return new PointF((float)x, (float)y);
        }
        #endregion
    }

    /// <summary>
    /// Value type holding a 2D or 3D point or direction; dim selects how many of x, y, z take part,
    /// and a 2D vector keeps z at 0. Assignments and arguments are copies, so indexer writes on a
    /// copy do not reach the original.
    /// </summary>
    public struct vector
    {
        #region Member variables
        public double x, y, z;
        /// <summary>
        /// Expected to be 2 or 3; a default-initialized vector has 0, which the same-dimension
        /// checks in the binary operators reject.
        /// </summary>
        public int dim;
        /// <summary>
        /// Cached squared length and length, with 0 meaning not computed; the indexer setter clears
        /// both so the next NormSqr or Norm read recomputes.
        /// </summary>
        private double normSqr;
        private double norm;
        #endregion

        #region Constructors
        public vector(int dim)
        {
            if (dim < 2 || dim > 3) throw new ArgumentException("Dimension argument can only be 2 or 3", "dim");
            this.dim = dim;
            this.x = this.y = this.z = 0;
            norm = normSqr = 0;
        }

        public vector(double x, double y)
        {
            this.dim = 2;
            this.x = x; this.y = y; this.z = 0;
            norm = normSqr = 0;
        }
        public vector(double x, double y, double z)
        {
            this.dim = 3;
            this.x = x; this.y = y; this.z = z;
            norm = normSqr = 0;
        }
        /// <summary>
        /// Chosen for arrays such as those ToArray returns; calls with two or three separate
        /// doubles bind to the specific constructors above instead.
        /// </summary>
        public vector(params double[] v)
        {
            if (v.Length == 2)
            {
                dim = 2;
                x = v[0]; y = v[1]; z = 0;
            }
            else if (v.Length == 3)
            {
                dim = 3;
                x = v[0]; y = v[1]; z = v[2];
            }
            else
                throw new ArgumentException("Dimension argument can only be 2 or 3");
            norm = normSqr = 0;
        }
        /// <summary>
        /// Copies components and dimension but starts with an empty norm cache.
        /// </summary>
        public vector(vector a)
        {
            this.dim = a.dim;
            this.x = a.x;
            this.y = a.y;
            this.z = a.z;
            norm = normSqr = 0;
        }
        #endregion

        #region Operators
        #region Misc
        /// <summary>
        /// The NaN marker is always 3D, so a NaN result from any operator has dim 3 whatever the
        /// inputs were.
        /// </summary>
        public static vector NaN()
        {
            return new vector(double.NaN, double.NaN, double.NaN);
        }
        public bool IsNaN
        {
            // Only x is tested, which is enough for the marker from NaN(); HasNaNComponent is the
            // test for a NaN in any component.
            get { return double.IsNaN(this.x); }
        }
        public bool HasNaNComponent
        {
            get { return (double.IsNaN(x) || double.IsNaN(y) || double.IsNaN(z)); }
        }

        public bool IsInsideImage
        {
            // Tests normalized image coordinates as made by Pixel2UV, counting both edges 0 and 1
            // as inside; z is ignored.
            get { return x >= 0 && x <= 1 && y >= 0 && y <= 1; }
        }
        #endregion
        #region Unary
        public static vector operator +(vector a)
        {
            return a;
        }
        public static vector operator -(vector a)
        {
            if (a.IsNaN) return vector.NaN();
            else if (a.dim == 3)
                return new vector(-a.x, -a.y, -a.z);
            else
                return new vector(-a.x, -a.y);
        }
        #endregion
        #region Binary
        #region Addition
        public static vector operator +(vector a, vector b)
        {
            // The NaN test runs before the dimension test, so adding the 3D marker to a 2D vector
            // returns NaN rather than throwing.
            if (a.IsNaN || b.IsNaN) return vector.NaN();
            else if (a.dim == 3 && b.dim == 3)
                return new vector(a.x + b.x, a.y + b.y, a.z + b.z);
            else if (a.dim == 2 && b.dim == 2)
                return new vector(a.x + b.x, a.y + b.y);
            else
                throw new ArgumentException("Vector arguments must be same dimension");
        }
        /// <summary>
        /// Adds the scalar to every active component, which lets the point filters build a search
        /// box as p - d and p + d.
        /// </summary>
        public static vector operator +(vector a, double t)
        {
            if (a.IsNaN) return vector.NaN();
            else if (a.dim == 3)
                return new vector(a.x + t, a.y + t, a.z + t);
            else
                return new vector(a.x + t, a.y + t);
        }
        public static vector operator +(double t, vector a)
        {
            return a + t;
        }
        #endregion
        #region Subtraction
        public static vector operator -(vector a, vector b)
        {
            if (a.IsNaN || b.IsNaN) return vector.NaN();
            else if (a.dim == 3 && b.dim == 3)
                return new vector(a.x - b.x, a.y - b.y, a.z - b.z);
            else if (a.dim == 2 && b.dim == 2)
                return new vector(a.x - b.x, a.y - b.y);
            else
                throw new ArgumentException("Vector arguments must be same dimension");
        }
        public static vector operator -(vector a, double t)
        {
            if (a.IsNaN) return vector.NaN();
            if (a.dim == 3)
                return new vector(a.x - t, a.y - t, a.z - t);
            else
                return new vector(a.x - t, a.y - t);
        }
        /// <summary>
        /// Result is t minus each component, not the negation of a - t.
        /// </summary>
        public static vector operator -(double t, vector a)
        {
            if (a.IsNaN) return vector.NaN();
            if (a.dim == 3)
                return new vector(t - a.x, t - a.y, t - a.z);
            else
                return new vector(t - a.x, t - a.y);
        }
        #endregion
        #region Multiplication
        /// <summary>
        /// Component-wise product, not a dot product; there is no NaN test, but NaN still spreads
        /// through the arithmetic while the result keeps the input dimension.
        /// </summary>
        public static vector operator *(vector a, vector b)
        {
            if (a.dim == 3 && b.dim == 3)
                return new vector(a.x * b.x, a.y * b.y, a.z * b.z);
            else if (a.dim == 2 && b.dim == 2)
                return new vector(a.x * b.x, a.y * b.y);
            else
                throw new ArgumentException("Vector arguments must be same dimension");
        }
        public static vector operator *(vector a, double t)
        {
            if (a.dim == 3)
                return new vector(a.x * t, a.y * t, a.z * t);
            else
                return new vector(a.x * t, a.y * t);
        }
        public static vector operator *(double t, vector a)
        {
            return a * t;
        }
        #endregion
        #region Division
        /// <summary>
        /// Division by 0 follows IEEE rules: nonzero components become infinite and zero components
        /// become NaN.
        /// </summary>
        public static vector operator /(vector a, double t)
        {
            if (a.IsNaN) return vector.NaN();
            if (a.dim == 3)
                return new vector(a.x / t, a.y / t, a.z / t);
            else
                return new vector(a.x / t, a.y / t);
        }
        /// <summary>
        /// Component-wise quotient, also without a NaN test.
        /// </summary>
        public static vector operator /(vector a, vector b)
        {
            if (a.dim == 3 && b.dim == 3)
                return new vector(a.x / b.x, a.y / b.y, a.z / b.z);
            else if (a.dim == 2 && b.dim == 2)
                return new vector(a.x / b.x, a.y / b.y);
            else
                throw new ArgumentException("Vector arguments must be same dimension");
        }
        #endregion
        #region Transformation
        /// <summary>
        /// Applies a square matrix as an affine transform. The upper-left 3x3 or 2x2 block
        /// multiplies the vector, and when rows have four columns, column 3 is added as a
        /// translation. The bottom row is ignored and no perspective divide is made. Only the first
        /// row's length is checked. Example: Translate((1,2,3)) times (4,5,6) gives (5,7,9).
        /// </summary>
        public static vector operator *(double[][] m, vector a)
        {
            if (a.IsNaN) return vector.NaN();
            if (m.Length < a.dim || m[0].Length != m.Length)
                throw new ArgumentException("Matrix must be square and no less than the vector dimension");
            if (a.dim == 3)
            {
                vector vres = new vector(m[0][0] * a[0] + m[0][1] * a[1] + m[0][2] * a[2],
                        m[1][0] * a[0] + m[1][1] * a[1] + m[1][2] * a[2],
                        m[2][0] * a[0] + m[2][1] * a[1] + m[2][2] * a[2]);
                // A 3x3 matrix has no translation column, so it acts as a pure linear map here.
                if (m[0].Length == 4)
                {
                    vres[0] += m[0][3];
                    vres[1] += m[1][3];
                    vres[2] += m[2][3];
                }
                return vres;
            }
            else
            {
                vector vres = new vector(m[0][0] * a[0] + m[0][1] * a[1],
                        m[1][0] * a[0] + m[1][1] * a[1]);
                // The 2D branch still reads the translation from column 3, the column Translate
                // fills for a 2D offset; a 3x3 matrix applied to a 2D vector adds nothing from its
                // third column.
                if (m[0].Length == 4)
                {
                    vres[0] += m[0][3];
                    vres[1] += m[1][3];
                }
                return vres;
            }
        }
        public static vector operator *(GeneralMatrix m, vector a)
        {
            // Passes the GeneralMatrix's jagged array to the operator above, so the same size
            // rules and affine handling apply.
            return m.Array * a;
        }
        #endregion
        #endregion
        #region Append, implicit & explicit conversions
        /// <summary>
        /// The pipe operator appends a z component, turning a 2D vector into 3D: (1,2) | 5 gives
        /// (1,2,5). A 3D operand throws inside Append.
        /// </summary>
        public static vector operator |(vector a, double b)
        {
            if (a.IsNaN) return vector.NaN();
            return a.Append(b);
        }
        #endregion
        #region Comparison
        /// <summary>
        /// Strict on every component, so the order is partial: for (1,3) and (2,2) neither a &gt; b
        /// nor a &lt; b holds. Any NaN operand gives false.
        /// </summary>
        public static bool operator >(vector a, vector b)
        {
            if (a.IsNaN || b.IsNaN) return false;
            if (a.dim == 2 && b.dim == 2)
                return a.x > b.x && a.y > b.y;
            else if (a.dim == 3 && b.dim == 3)
                return a.x > b.x && a.y > b.y && a.z > b.z;
            else
                throw new ArgumentException("Vector arguments must be same dimension");
        }
        public static bool operator <(vector a, vector b)
        {
            if (a.IsNaN || b.IsNaN) return false;
            if (a.dim == 2 && b.dim == 2)
                return a.x < b.x && a.y < b.y;
            else if (a.dim == 3 && b.dim == 3)
                return a.x < b.x && a.y < b.y && a.z < b.z;
            else
                throw new ArgumentException("Vector arguments must be same dimension");
        }
        #endregion
        #endregion

        #region Methods

        #region Indexer
        /// <summary>
        /// Indices 0, 1, 2 map to x, y, z, and an index at or above dim throws. On the NaN marker
        /// the getter returns NaN for any index, before the range test.
        /// </summary>
        public double this[int index]
        {
            get
            {
                if (this.IsNaN)
                    return double.NaN;
                if (index > dim - 1)
                    throw new ArgumentException("Index exceeds vector dimension");
                switch (index)
                {
                    case 0: return x;
                    case 1: return y;
                    default: return z;
                }
            }
            set
            {
                if (index > dim - 1)
                    throw new ArgumentException("Index exceeds vector dimension");
                switch (index)
                {
                    case 0: x = value; break;
                    case 1: y = value; break;
                    default: z = value; break;
                }
                // Writes through the indexer clear the cached norms so they are recomputed from
                // the new components.
                norm = normSqr = 0;
            }
        }
        #endregion

        #region Static methods
        /// <summary>
        /// Lets a Size be used where a vector is expected, giving the 2D vector (Width, Height).
        /// </summary>
        public static implicit operator vector(Size a)
        {
            return new vector((double)a.Width, (double)a.Height);
        }
        #endregion

        #region Append, Convert, Scale, and Translate
        public double[] ToArray()
        {
            // Array length follows dim and is the key format given to the KD-tree, so it must
            // match the tree's dimension; any dim other than 2 yields three elements.
            if (dim == 2)
                return new double[] { x, y };
            return new double[] { x, y, z };
        }
        /// <summary>
        /// Always two elements, dropping z of a 3D vector.
        /// </summary>
        public double[] ToArrayXY()
        {
            return new double[] { x, y };
        }
        /// <summary>
        /// The parameter z shadows the field: the new vector takes this vector's x and y and the
        /// argument as z.
        /// </summary>
        public vector Append(double z)
        {
            if (this.IsNaN) return vector.NaN();
            if (dim == 3)
                throw new ArgumentException("Can only append to 2d vector");
            return new vector(this.x, this.y, z);
        }
        #endregion

        #region Properties
        public int Dim
        {
            get { return dim; }
        }
        [XmlIgnore]
        public double NormSqr
        {
            get
            {
                if (this.IsNaN) normSqr = double.NaN;
                // A zero vector never fills the cache, so its squared length is recomputed on each
                // read; a 2D vector ignores z.
                if (normSqr == 0)
                {
                    if (dim == 3) normSqr = x * x + y * y + z * z;
                    else normSqr = x * x + y * y;
                }
                return normSqr;
            }
        }
        [XmlIgnore]
        public double Norm
        {
            get
            {
                if (this.IsNaN) norm = double.NaN;
                if (norm == 0) norm = Math.Sqrt(NormSqr);
                return norm;
            }
        }
        [XmlIgnore]
        public vector Normalize
        {
            // Divides by Norm, so a zero vector gives 0/0 = NaN in every component and then tests
            // IsNaN.
            get { return this.IsNaN ? NaN() : this / this.Norm; }
        }
        #endregion

        #region Remove duplicates, moving average, decimation
        /// <summary>
        /// Removes duplicates within 'd' of each other.
        /// </summary>
        public static void RemoveDuplicates(ref List<vector> p, double d)
        {
            // Fewer than two points leave the list as it is. Every point is expected to share the
            // dimension of p[0], since the tree is built with that many keys.
            if (p.Count < 2) return;
            double dd = d * d;
            int dim = p[0].dim;
            KDTree kdt = new KDTree(dim);
            int i = 0;
            // First pass inserts each point with its list index as the tree value. An exact repeat
            // of an earlier point is removed before any later point is inserted, so every stored
            // index still matches its list position after the removals.
            while (i < p.Count)
            {
                double[] pointin = p[i].ToArray();
                if (kdt.search(pointin) == null)
                {
                    kdt.insert(pointin, i);
                    i++;
                }
                else
                {
                    p.RemoveAt(i);
                }
            }

            i = 0;
            // Second pass merges greedily in list order. Each surviving point gathers all unmerged
            // points within d, itself included, replaces itself with their mean and marks the
            // others NaN. The box search uses the original coordinates in the tree, while the
            // distance test uses current list values, which may already be means or NaN. With d =
            // 1, (0,0) and (0.5,0) merge to (0.25,0), while (1.2,0) stays, since 1.2 > 1.
            while (i < p.Count)
            {
                if (p[i].IsNaN) { i++; continue; }
                double[] a = (p[i] - d).ToArray();
                double[] b = (p[i] + d).ToArray();
                object[] list = kdt.range(a, b);
                if (list == null || list.Length == 0) { i++; continue; }

                vector sum = new vector(dim);
                int count = 0;
                for (int j = 0; j < list.Length; j++)
                {
                    int k = (int)list[j];
                    if (p[k].IsNaN) continue;
                    // The box is [p-d, p+d] on each axis; this squared-distance test trims it to a
                    // circle or sphere of radius d without a square root.
                    if ((p[k] - p[i]).NormSqr > dd) continue;
                    sum += p[k];
                    count++;
                    // Marking instead of removing keeps list indices aligned with the values
                    // stored in the tree until the final pass.
                    if (k != i) p[k] = NaN();
                }
                // count is at least 1 when p[i] itself falls in range; a lone point is left
                // unchanged.
                if (count > 1) p[i] = sum / count;
                ++i;
            }
            i = 0;
            // Final pass drops every NaN entry, both merged-away points and any that were NaN on
            // input.
            while (i < p.Count)
            {
                if (p[i].IsNaN) p.RemoveAt(i);
                else ++i;
            }
        }

        /// <summary>
        /// Replaces each point by the mean of all points within d of it, itself included, after the
        /// same exact-duplicate removal as RemoveDuplicates; apart from those removals the list
        /// keeps its length and order.
        /// </summary>
        public static void MovingAverageFilter(ref List<vector> p, double d)
        {
            if (p.Count < 2) return;
            double dd = d * d;
            int dim = p[0].dim;
            KDTree kdt = new KDTree(dim);
            int i = 0;
            while (i < p.Count)
            {
                double[] pointin = p[i].ToArray();
                if (kdt.search(pointin) == null)
                {
                    kdt.insert(pointin, i);
                    i++;
                }
                else
                    p.RemoveAt(i);
            }
            // Snapshot of the deduplicated points so every average is taken over unsmoothed
            // positions; reading p would mix in means already written for earlier indices. With d
            // = 1 and (0,0), (0.5,0), (1.2,0) the results are (0.25,0), (0.5667,0) and (0.85,0).
            List<vector> pc = new List<vector>(p.Count);
            pc.AddRange(p);
            i = 0;
            while (i < p.Count)
            {
                double[] a = (pc[i] - d).ToArray();
                double[] b = (pc[i] + d).ToArray();
                object[] list = kdt.range(a, b);
                if (list == null || list.Length == 0) { i++; continue; }

                vector sum = new vector(dim);
                int count = 0;
                for (int j = 0; j < list.Length; j++)
                {
                    int k = (int)list[j];
                    if ((pc[k] - pc[i]).NormSqr > dd) continue;
                    sum += pc[k];
                    count++;
                }
                if (count > 1) p[i] = sum / count;
                ++i;
            }
        }

        /// <summary>
        /// Thins the list in list order: each still-unmarked point keeps its own position and marks
        /// every other unmarked point within d as NaN. With d = 1, (0,0), (0.5,0), (1.2,0) becomes
        /// (0,0), (1.2,0). Exact duplicates are dropped first, as in RemoveDuplicates.
        /// </summary>
        public static void Decimate(ref List<vector> p, double d)
        {
            if (p.Count < 2) return;
            double dd = d * d;
            int dim = p[0].dim;
            KDTree kdt = new KDTree(dim);
            int i = 0;
            while (i < p.Count)
            {
                double[] pointin = p[i].ToArray();
                if (kdt.search(pointin) == null)
                {
                    kdt.insert(pointin, i);
                    i++;
                }
                else
                    p.RemoveAt(i);
            }
            
            i = 0;
            while (i < p.Count)
            {
                if (p[i].IsNaN) { i++; continue; }
                double[] a = (p[i] - d).ToArray();
                double[] b = (p[i] + d).ToArray();
                object[] list = kdt.range(a, b);
                if (list == null || list.Length == 0) { i++; continue; }

                for (int j = 0; j < list.Length; j++)
                {
                    int k = (int)list[j];
                    if (p[k].IsNaN) continue;
                    if ((p[k] - p[i]).NormSqr > dd) continue;
                    // Nothing is averaged here, so tree keys and list values stay equal and the
                    // box search agrees with the distance test.
                    if (k != i) p[k] = NaN();
                }
                ++i;
            }
            i = 0;
            while (i < p.Count)
            {
                if (p[i].IsNaN) p.RemoveAt(i);
                else ++i;
            }
        }

        #endregion

        #region Dot & cross product
        /// <summary>
        /// Both operands must share dimension 2 or 3; two default vectors with dim 0 reach the
        /// final throw.
        /// </summary>
        public static double Dot(vector a, vector b)
        {
            if (a.dim != b.dim)
                throw new ArgumentException("Vector arguments must be same dimension");
            if (a.dim == 3)
                return a.x * b.x + a.y * b.y + a.z * b.z;
            else if (a.dim == 2)
                return a.x * b.x + a.y * b.y;
            else
                throw new ArgumentException("Vector arguments must be same dimension");
        }
        /// <summary>
        /// Right-handed: Cross((1,0,0),(0,1,0)) gives (0,0,1).
        /// </summary>
        public static vector Cross(vector a, vector b)
        {
            if (a.dim != 3 || b.dim != 3)
                throw new ArgumentException("Cross product only defined for 3d vectors");
            return new vector(a.y * b.z - a.z * b.y,
                              a.z * b.x - a.x * b.z,
                              a.x * b.y - a.y * b.x);
        }
        #endregion

        #region transform matrix stuff
        public enum Axis { X = 0, Y = 1, Z = 2 };
        /// <summary>
        /// 4x4 homogeneous identity, a neutral start for chaining transforms by left
        /// multiplication.
        /// </summary>
        public static GeneralMatrix Identity()
        {
            return new GeneralMatrix(new double[][] {   new double[]{ 1.0, 0.0, 0.0, 0.0 },
                                                        new double[]{ 0.0, 1.0, 0.0, 0.0 },
                                                        new double[]{ 0.0, 0.0, 1.0, 0.0 },
                                                        new double[]{ 0.0, 0.0, 0.0, 1.0 }});
        }
        /// <summary>
        /// Homogeneous 4x4 translation; a 2D offset fills only the first two rows of column 3,
        /// which the vector operator reads as the offset for 2D vectors too.
        /// </summary>
        public static GeneralMatrix Translate(vector t)
        {
            int dim = t.dim;
            if (dim == 3)
                return new GeneralMatrix(new double[][]{new double[]{1.0, 0.0, 0.0, t[0]},
                                                        new double[]{0.0, 1.0, 0.0, t[1]},
                                                        new double[]{0.0, 0.0, 1.0, t[2]},
                                                        new double[]{0.0, 0.0, 0.0, 1.0}});
            else
                return new GeneralMatrix(new double[][]{new double[]{1.0, 0.0, 0.0, t[0]},
                                                        new double[]{0.0, 1.0, 0.0, t[1]},
                                                        new double[]{0.0, 0.0, 1.0, 0.0},
                                                        new double[]{0.0, 0.0, 0.0, 1.0}});
        }
        #region Rotate
        /// <summary>
        /// Converts degrees to radians and passes sin and cos on; callers that already have them
        /// can use the sin/cos overload directly.
        /// </summary>
        public static GeneralMatrix Rotate(double degrees, vector axis)
        {
            double radians = degrees * Math.PI / 180.0;
            double s = Math.Sin(radians);
            double c = Math.Cos(radians);
            return Rotate(s, c, axis);
        }
        public static GeneralMatrix Rotate(double sin, double cos, vector axis)
        {
            // Wraps the direction in a line built from the 3D zero vector and the axis, then
            // defers to the line overload.
            line l = new line(new vector(3), axis);
            return Rotate(sin, cos, l);
        }
        public static GeneralMatrix Rotate(double degrees, line axis)
        {
            double radians = degrees * Math.PI / 180.0;
            double s = Math.Sin(radians);
            double c = Math.Cos(radians);
            return Rotate(s, c, axis);
        }
        /// <summary>
        /// Rotates about an arbitrary line by conjugation. It moves the line's point to the origin,
        /// turns about Z to bring the ray into the XZ plane, and turns about Y to lay it along +Z.
        /// It then applies the requested turn about Z and undoes the steps in reverse order. Each
        /// matrix is multiplied on the left, so it acts after everything already in m1. The ray
        /// must be nonzero, since its length divides the Y-step terms.
        /// </summary>
        public static GeneralMatrix Rotate(double sin, double cos, line axis)
        {
            GeneralMatrix m1 = Translate(-axis.point);
            double rzn = axis.ray.Norm;
            double rn = Math.Sqrt(axis.ray.x * axis.ray.x + axis.ray.y * axis.ray.y);
            // rn is the ray's length in the XY plane; when it is 0 the ray already lies on Z, so
            // the Z alignment becomes the identity (sin 0, cos 1).
            double zs = rn == 0 ? 0 : -axis.ray.y / rn;
            double zc = rn == 0 ? 1 : axis.ray.x / rn;
            // The sin/cos pairs come from the ray components directly instead of angles. For a ray
            // (1,0,0), rzn = 1 and rn = 1, giving sin 0 and cos 1 about Z, then sin -1 and cos 0
            // about Y.
            m1 = Rotate(zs, zc, vector.Axis.Z) * m1;
            // With sin -rn/|r| and cos rz/|r| the Y matrix sends (rn, 0, rz) to (0, 0, |r|),
            // laying the ray along +Z.
            m1 = Rotate(-rn / rzn, axis.ray.z / rzn, vector.Axis.Y) * m1;

            m1 = Rotate(sin, cos, vector.Axis.Z) * m1;

            // Inverse of the Y alignment: the sine flips sign and the cosine stays, giving the
            // transpose of the earlier matrix.
            m1 = Rotate(rn / rzn, axis.ray.z / rzn, vector.Axis.Y) * m1;
            m1 = Rotate(-zs, zc, vector.Axis.Z) * m1;
            m1 = Translate(axis.point) * m1;

            return m1;
        }

        public static GeneralMatrix Rotate(double degrees, vector.Axis axis)
        {
            double radians = degrees * Math.PI / 180.0;
            double s = Math.Sin(radians);
            double c = Math.Cos(radians);
            return Rotate(s, c, axis);
        }
        /// <summary>
        /// Right-handed rotation matrices in homogeneous 4x4 form; sin and cos are used as given,
        /// which lets the line overload pass ratios built from a ray.
        /// </summary>
        public static GeneralMatrix Rotate(double sin, double cos, vector.Axis axis)
        {
            switch (axis)
            {
                case vector.Axis.X:
                    return new GeneralMatrix(new double[][]{new double[]{1.0, 0.0, 0.0, 0.0},
                                                            new double[]{0.0, cos,-sin, 0.0},
                                                            new double[]{0.0, sin, cos, 0.0},
                                                            new double[]{0.0, 0.0, 0.0, 1.0}});
                case vector.Axis.Y:
                    return new GeneralMatrix(new double[][]{new double[]{cos, 0.0, sin, 0.0},
                                                            new double[]{0.0, 1.0, 0.0, 0.0},
                                                            new double[]{-sin,0.0, cos, 0.0},
                                                            new double[]{0.0, 0.0, 0.0, 1.0}});
                case vector.Axis.Z:
                    return new GeneralMatrix(new double[][]{new double[]{cos,-sin, 0.0, 0.0},
                                                            new double[]{sin, cos, 0.0, 0.0},
                                                            new double[]{0.0, 0.0, 1.0, 0.0},
                                                            new double[]{0.0, 0.0, 0.0, 1.0}});
                // An Axis value outside X, Y and Z gives null rather than a matrix.
                default:
                    return null;
            }
        }
        #endregion
        #endregion

        #region Static utility functions
        /// <summary>
        /// Component-wise minimum over a non-empty collection, folding the pairwise Min from a copy
        /// of the first element; the result need not equal any member: {(1,5),(3,2)} gives (1,2).
        /// </summary>
        public static vector Min(ICollection<vector> many)
        {
            if (many.Count < 1)
                throw new ArgumentOutOfRangeException("Array must have one or more members");
            IEnumerator<vector> e = many.GetEnumerator();
            e.MoveNext();
            vector vmin = new vector(e.Current);
            while (e.MoveNext())
                vmin = Min(vmin, e.Current);
            return vmin;
        }
        /// <summary>
        /// Starts from a copy of a and lowers each component where b is smaller; a NaN component of
        /// b never compares less, so it is ignored.
        /// </summary>
        public static vector Min(vector a, vector b)
        {
            if (a.dim != b.dim) throw new ArgumentException("vectors must be same dimension");
            vector ab = new vector(a);
            if (b[0] < ab[0]) ab[0] = b[0];
            if (b[1] < ab[1]) ab[1] = b[1];
            if (b.dim == 3 && b[2] < ab[2]) ab[2] = b[2];
            return ab;
        }
        /// <summary>
        /// Same fold as Min, keeping the larger component; an empty collection throws.
        /// </summary>
        public static vector Max(ICollection<vector> many)
        {
            if (many.Count < 1)
                throw new ArgumentOutOfRangeException("Array must have one or more members");
            IEnumerator<vector> e = many.GetEnumerator();
            e.MoveNext();
            vector vmax = new vector(e.Current);
            while (e.MoveNext())
                vmax = Max(vmax, e.Current);
            return vmax;
        }
        public static vector Max(vector a, vector b)
        {
            if (a.dim != b.dim) throw new ArgumentException("vectors must be same dimension");
            vector ab = new vector(a);
            if (b[0] > ab[0]) ab[0] = b[0];
            if (b[1] > ab[1]) ab[1] = b[1];
            if (b.dim == 3 && b[2] > ab[2]) ab[2] = b[2];
            return ab;
        }
        public static vector Mean(List<vector> many)
        {
            return vector.Mean(many.ToArray());
        }
        /// <summary>
        /// Sums from a zero vector of the first element's dimension and divides by the count, so
        /// mixed dimensions throw in the addition and one NaN member makes the result NaN.
        /// </summary>
        public static vector Mean(vector[] many)
        {
            if (many.Length < 1) throw new ArgumentOutOfRangeException("Array must have one or more members");

            vector vm = new vector(many[0].dim);
            foreach (vector v in many)
                vm += v;
            return vm / many.Length;
        }
        #endregion

        #region Multiply
        /// <summary>
        /// vector.Multiply() naively does transform
        /// </summary>
        public static List<vector> Multiply(GeneralMatrix m, List<vector> v)
        {
            // Builds a new list of transformed vectors in the same order, leaving v untouched;
            // each product uses the affine matrix-vector operator.
            List<vector> vret = new List<vector>(v.Count);
            for (int i = 0; i < v.Count; i++)
                vret.Add(m * v[i]);
            return vret;
        }
        public static vector[] Multiply(GeneralMatrix m, vector[] v)
        {
            vector[] vret = new vector[v.Length];
            for (int i = 0; i < v.Length; i++)
                vret[i] = m * v[i];
            return vret;
        }
        #endregion

        #region To Stream
        /// <summary>
        /// note that this function can use the .Serialize() method, but instead writes a simple scatter text format
        /// so that the veracity of the data can be checked w/o an exception when de-serialization fails
        /// </summary>
        public static void ToStream(vector v, string filename)
        {
            // Text is written with the invariant culture, so the decimal separator is always '.'.
            if (v.dim < 2) return;
            // Reached only for dim 2 or more; the file is created or overwritten with one line of
            // comma-separated components, and a dim above 3 writes nothing.
            using (TextWriter w = new StreamWriter(filename))
            {
                if (v.dim == 2) w.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}, {1}", v.x, v.y));
                else if (v.dim == 3) w.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}, {1}, {2}", v.x, v.y, v.z));
            }
        }
        /// <summary>
        /// A null or empty array returns without creating the file; otherwise one line per vector,
        /// and vectors whose dim is neither 2 nor 3 are skipped.
        /// </summary>
        public static void ToStream(vector[] vv, string filename)
        {
            if (vv == null || vv.Length < 1) return;
            using (TextWriter w = new StreamWriter(filename))
            {
                foreach (vector v in vv)
                {
                    if (v.dim == 2) w.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}, {1}", v.x, v.y));
                    else if (v.dim == 3) w.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}, {1}, {2}", v.x, v.y, v.z));
                }
            }
        }
        /// <summary>
        /// Same format and empty-input rule as the array overload.
        /// </summary>
        public static void ToStream(List<vector> vv, string filename)
        {
            if (vv == null || vv.Count < 1) return;
            using (TextWriter w = new StreamWriter(filename))
            {
                foreach (vector v in vv)
                {
                    if (v.dim == 2) w.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}, {1}", v.x, v.y));
                    else if (v.dim == 3) w.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}, {1}, {2}", v.x, v.y, v.z));
                }
            }
        }
        #endregion

        #endregion
    }
    #endregion

    #region IComparer

    #region sort directions
    /// <summary>
    /// Orders vectors by one coordinate or by squared length, ascending for Up and descending
    /// otherwise, for use with List.Sort or Array.Sort.
    /// </summary>
    public class VectorSorter : IComparer<vector>
    {
        VectorSortDir Dir;
        /// <summary>
        /// Defaults to length ordering, though the constructor always sets it.
        /// </summary>
        VectorSortMode Mode = VectorSortMode.norm;

        public VectorSorter(VectorSortMode Mode, VectorSortDir Dir)
        {
            this.Mode = Mode;
            this.Dir = Dir;
        }

        public int Compare(vector a, vector b)
        {
            // Pairs of different dimension, and 2D vectors under z ordering, compare as equal, so
            // such inputs get no defined relative order after sorting.
            if ((a.dim != b.dim) || (Mode == VectorSortMode.z && a.dim < 3))
                return 0;
            double am = 0, bm = 0;
            switch (Mode)
            {
                case VectorSortMode.x: am = a[0]; bm = b[0]; break;
                case VectorSortMode.y: am = a[1]; bm = b[1]; break;
                case VectorSortMode.z: am = a[2]; bm = b[2]; break;
                // Squared lengths sort in the same order as lengths and skip the square root.
                case VectorSortMode.norm: am = a.NormSqr; bm = b.NormSqr; break;
            }
            if (am == bm) return 0;
            if (Dir == VectorSortDir.Up)
                return am > bm ? 1 : -1;
            else
                return am > bm ? -1 : 1;
        }
    }
    #endregion
    #endregion
}
