// Stand-in for DotNetMatrix.LUDecomposition (DotNetMatrix is on no registry): hands on to MathNet.Numerics.
using System;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;

namespace DotNetMatrix
{
    [Serializable]
    internal class LUDecomposition
    {
        private readonly LU<double> lu;

        public LUDecomposition(GeneralMatrix A)
        {
            lu = A.ToMathNet().LU();
        }

        public bool IsNonSingular => lu.Determinant != 0.0;

        public GeneralMatrix Solve(GeneralMatrix B)
        {
            if (!IsNonSingular)
                throw new SystemException("Matrix is singular.");
            return GeneralMatrix.FromMathNet(lu.Solve(B.ToMathNet()));
        }
    }
}
