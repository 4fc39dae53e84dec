// Stand-in for DotNetMatrix.QRDecomposition (DotNetMatrix is on no registry): Householder QR from
// MathNet.Numerics, thin form (Q is m x n, R is n x n).
using System;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;

namespace DotNetMatrix
{
    [Serializable]
    public class QRDecomposition
    {
        private readonly QR<double> qr;

        public QRDecomposition(GeneralMatrix A)
        {
            qr = A.ToMathNet().QR(QRMethod.Thin);
        }

        public bool FullRank => qr.IsFullRank;

        public GeneralMatrix Q => GeneralMatrix.FromMathNet(qr.Q);

        public GeneralMatrix R => GeneralMatrix.FromMathNet(qr.R);

        public GeneralMatrix Solve(GeneralMatrix B)
        {
            if (!FullRank)
                throw new SystemException("Matrix is rank deficient.");
            return GeneralMatrix.FromMathNet(qr.Solve(B.ToMathNet()));
        }
    }
}
