// Stand-in for DotNetMatrix.LUDecomposition (DotNetMatrix is on no registry): hands on to MathNet.Numerics.
using System;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;

namespace DotNetMatrix
{
    [Serializable]
    public class LUDecomposition
    {
        private readonly LU<double> lu;
        private readonly int n;

        public LUDecomposition(GeneralMatrix A)
        {
            n = A.ColumnDimension;
            lu = A.ToMathNet().LU();
        }

        public bool IsNonSingular => lu.Determinant != 0.0;

        public double Determinant()
        {
            return lu.Determinant;
        }

        public GeneralMatrix Solve(GeneralMatrix B)
        {
            if (!IsNonSingular)
                throw new SystemException("Matrix is singular.");
            return GeneralMatrix.FromMathNet(lu.Solve(B.ToMathNet()));
        }
    }
}
