// Stand-in for DotNetMatrix.GeneralMatrix (DotNetMatrix is on no registry): a dense real matrix kept as
// jagged rows; the decompositions hand on to MathNet.Numerics.
using System;
using MathNet.Numerics.LinearAlgebra;

namespace DotNetMatrix
{
    [Serializable]
    public class GeneralMatrix : ICloneable
    {
        private readonly double[][] A;
        private readonly int m;
        private readonly int n;

        public GeneralMatrix(int m, int n)
        {
            this.m = m;
            this.n = n;
            A = new double[m][];
            for (int i = 0; i < m; i++)
                A[i] = new double[n];
        }

        public GeneralMatrix(int m, int n, double s) : this(m, n)
        {
            for (int i = 0; i < m; i++)
                for (int j = 0; j < n; j++)
                    A[i][j] = s;
        }

        /// <summary>Uses the given rows as they are (no copy).</summary>
        public GeneralMatrix(double[][] A)
        {
            m = A.Length;
            n = m == 0 ? 0 : A[0].Length;
            for (int i = 0; i < m; i++)
                if (A[i].Length != n)
                    throw new ArgumentException("All rows must have the same length.");
            this.A = A;
        }

        /// <summary>Builds an m-row matrix from a one-dimensional array packed by columns.</summary>
        public GeneralMatrix(double[] vals, int m) : this(m, m == 0 ? 0 : vals.Length / m)
        {
            if (m != 0 && m * n != vals.Length)
                throw new ArgumentException("Array length must be a multiple of m.");
            for (int i = 0; i < m; i++)
                for (int j = 0; j < n; j++)
                    A[i][j] = vals[i + j * m];
        }

        private static GeneralMatrix Create(double[][] A)
        {
            var X = new GeneralMatrix(A.Length, A.Length == 0 ? 0 : A[0].Length);
            for (int i = 0; i < X.m; i++)
                System.Array.Copy(A[i], X.A[i], X.n);
            return X;
        }

        internal static GeneralMatrix FromMathNet(Matrix<double> M)
        {
            var X = new GeneralMatrix(M.RowCount, M.ColumnCount);
            for (int i = 0; i < X.m; i++)
                for (int j = 0; j < X.n; j++)
                    X.A[i][j] = M[i, j];
            return X;
        }

        internal Matrix<double> ToMathNet()
        {
            return Matrix<double>.Build.Dense(m, n, (i, j) => A[i][j]);
        }

        public int RowDimension => m;

        public int ColumnDimension => n;

        /// <summary>The matrix's own rows (not a copy).</summary>
        public double[][] Array => A;

        public double[] ColumnPackedCopy
        {
            get
            {
                var vals = new double[m * n];
                for (int i = 0; i < m; i++)
                    for (int j = 0; j < n; j++)
                        vals[i + j * m] = A[i][j];
                return vals;
            }
        }

        public double[] RowPackedCopy
        {
            get
            {
                var vals = new double[m * n];
                for (int i = 0; i < m; i++)
                    for (int j = 0; j < n; j++)
                        vals[i * n + j] = A[i][j];
                return vals;
            }
        }

        public GeneralMatrix Copy()
        {
            return Create(A);
        }

        public object Clone()
        {
            return Copy();
        }

        public double GetElement(int i, int j)
        {
            return A[i][j];
        }

        public void SetElement(int i, int j, double s)
        {
            A[i][j] = s;
        }

        /// <summary>Submatrix of rows i0..i1 and columns j0..j1, both inclusive.</summary>
        public GeneralMatrix GetMatrix(int i0, int i1, int j0, int j1)
        {
            var X = new GeneralMatrix(i1 - i0 + 1, j1 - j0 + 1);
            for (int i = i0; i <= i1; i++)
                for (int j = j0; j <= j1; j++)
                    X.A[i - i0][j - j0] = A[i][j];
            return X;
        }

        /// <summary>Writes X into rows i0..i1 and columns j0..j1, both inclusive.</summary>
        public void SetMatrix(int i0, int i1, int j0, int j1, GeneralMatrix X)
        {
            for (int i = i0; i <= i1; i++)
                for (int j = j0; j <= j1; j++)
                    A[i][j] = X.A[i - i0][j - j0];
        }

        public GeneralMatrix Transpose()
        {
            var X = new GeneralMatrix(n, m);
            for (int i = 0; i < m; i++)
                for (int j = 0; j < n; j++)
                    X.A[j][i] = A[i][j];
            return X;
        }

        public GeneralMatrix Add(GeneralMatrix B)
        {
            CheckMatrixDimensions(B);
            var X = new GeneralMatrix(m, n);
            for (int i = 0; i < m; i++)
                for (int j = 0; j < n; j++)
                    X.A[i][j] = A[i][j] + B.A[i][j];
            return X;
        }

        public GeneralMatrix Subtract(GeneralMatrix B)
        {
            CheckMatrixDimensions(B);
            var X = new GeneralMatrix(m, n);
            for (int i = 0; i < m; i++)
                for (int j = 0; j < n; j++)
                    X.A[i][j] = A[i][j] - B.A[i][j];
            return X;
        }

        /// <summary>Element-by-element product.</summary>
        public GeneralMatrix ArrayMultiply(GeneralMatrix B)
        {
            CheckMatrixDimensions(B);
            var X = new GeneralMatrix(m, n);
            for (int i = 0; i < m; i++)
                for (int j = 0; j < n; j++)
                    X.A[i][j] = A[i][j] * B.A[i][j];
            return X;
        }

        public GeneralMatrix Multiply(double s)
        {
            var X = new GeneralMatrix(m, n);
            for (int i = 0; i < m; i++)
                for (int j = 0; j < n; j++)
                    X.A[i][j] = s * A[i][j];
            return X;
        }

        public GeneralMatrix Multiply(GeneralMatrix B)
        {
            if (B.m != n)
                throw new ArgumentException("GeneralMatrix inner dimensions must agree.");
            var X = new GeneralMatrix(m, B.n);
            for (int i = 0; i < m; i++)
            {
                var Ai = A[i];
                var Xi = X.A[i];
                for (int k = 0; k < n; k++)
                {
                    double a = Ai[k];
                    if (a == 0.0)
                        continue;
                    var Bk = B.A[k];
                    for (int j = 0; j < B.n; j++)
                        Xi[j] += a * Bk[j];
                }
            }
            return X;
        }

        /// <summary>Largest element.</summary>
        public double Max
        {
            get
            {
                double max = double.MinValue;
                for (int i = 0; i < m; i++)
                    for (int j = 0; j < n; j++)
                        max = Math.Max(max, A[i][j]);
                return max;
            }
        }

        /// <summary>Elements inside the box whose mask element equals maskIndex.</summary>
        public double[] GetElements(GeneralMatrix mask, double maskIndex, BoundingBox boundingBox)
        {
            var elements = new System.Collections.Generic.List<double>();
            for (int i = boundingBox.MinM; i <= boundingBox.MaxM; i++)
                for (int j = boundingBox.MinN; j <= boundingBox.MaxN; j++)
                    if (mask.A[i][j] == maskIndex)
                        elements.Add(A[i][j]);
            return elements.ToArray();
        }

        /// <summary>Sum of all elements.</summary>
        public double Sum()
        {
            double sum = 0;
            for (int i = 0; i < m; i++)
                for (int j = 0; j < n; j++)
                    sum += A[i][j];
            return sum;
        }

        /// <summary>1 where the element equals value, else 0.</summary>
        public GeneralMatrix Mask(double value)
        {
            var X = new GeneralMatrix(m, n);
            for (int i = 0; i < m; i++)
                for (int j = 0; j < n; j++)
                    X.A[i][j] = A[i][j] == value ? 1.0 : 0.0;
            return X;
        }

        /// <summary>Raw image moment: the sum of element * row^p * column^q.</summary>
        public double Moment(int p, int q)
        {
            double sum = 0;
            for (int i = 0; i < m; i++)
                for (int j = 0; j < n; j++)
                    sum += A[i][j] * Math.Pow(i, p) * Math.Pow(j, q);
            return sum;
        }

        /// <summary>Each element raised to the power s.</summary>
        public static GeneralMatrix operator ^(GeneralMatrix m1, double s)
        {
            var X = new GeneralMatrix(m1.m, m1.n);
            for (int i = 0; i < m1.m; i++)
                for (int j = 0; j < m1.n; j++)
                    X.A[i][j] = Math.Pow(m1.A[i][j], s);
            return X;
        }

        /// <summary>1 where the element is greater than s, else 0.</summary>
        public static GeneralMatrix operator >(GeneralMatrix m1, double s)
        {
            var X = new GeneralMatrix(m1.m, m1.n);
            for (int i = 0; i < m1.m; i++)
                for (int j = 0; j < m1.n; j++)
                    X.A[i][j] = m1.A[i][j] > s ? 1.0 : 0.0;
            return X;
        }

        /// <summary>1 where the element is less than s, else 0.</summary>
        public static GeneralMatrix operator <(GeneralMatrix m1, double s)
        {
            var X = new GeneralMatrix(m1.m, m1.n);
            for (int i = 0; i < m1.m; i++)
                for (int j = 0; j < m1.n; j++)
                    X.A[i][j] = m1.A[i][j] < s ? 1.0 : 0.0;
            return X;
        }

        public static GeneralMatrix operator +(GeneralMatrix m1, GeneralMatrix m2)
        {
            return m1.Add(m2);
        }

        public static GeneralMatrix operator -(GeneralMatrix m1, GeneralMatrix m2)
        {
            return m1.Subtract(m2);
        }

        public static GeneralMatrix operator *(GeneralMatrix m1, GeneralMatrix m2)
        {
            return m1.Multiply(m2);
        }

        public static GeneralMatrix operator *(GeneralMatrix m1, double s)
        {
            return m1.Multiply(s);
        }

        public static GeneralMatrix operator *(double s, GeneralMatrix m1)
        {
            return m1.Multiply(s);
        }

        public QRDecomposition QRD()
        {
            return new QRDecomposition(this);
        }

        /// <summary>Singular value decomposition; wantU / wantV choose which singular vectors are computed.</summary>
        public SingularValueDecomposition SVD(bool wantU, bool wantV)
        {
            return new SingularValueDecomposition(this, wantU, wantV);
        }

        /// <summary>Solution of A*X = B: exact for a square matrix, least squares otherwise.</summary>
        public GeneralMatrix Solve(GeneralMatrix B)
        {
            return m == n ? new LUDecomposition(this).Solve(B) : QRD().Solve(B);
        }

        /// <summary>Inverse, or pseudo-inverse (least squares) when the matrix is not square.</summary>
        public GeneralMatrix Inverse()
        {
            return Solve(Identity(m, m));
        }

        public double Determinant()
        {
            return ToMathNet().Determinant();
        }

        private static GeneralMatrix Identity(int m, int n)
        {
            var X = new GeneralMatrix(m, n);
            for (int i = 0; i < Math.Min(m, n); i++)
                X.A[i][i] = 1.0;
            return X;
        }

        private void CheckMatrixDimensions(GeneralMatrix B)
        {
            if (B.m != m || B.n != n)
                throw new ArgumentException("GeneralMatrix dimensions must agree.");
        }
    }
}
