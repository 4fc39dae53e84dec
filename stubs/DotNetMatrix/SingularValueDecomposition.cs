// Stand-in for DotNetMatrix.SingularValueDecomposition (DotNetMatrix is on no registry): hands on to
// MathNet.Numerics. GetU and GetV return the full left and right singular vectors.
using System;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;

namespace DotNetMatrix
{
    [Serializable]
    public class SingularValueDecomposition
    {
        private readonly Svd<double> svd;
        private readonly bool wantU;
        private readonly bool wantV;

        public SingularValueDecomposition(GeneralMatrix Arg, bool wantU, bool wantV)
        {
            this.wantU = wantU;
            this.wantV = wantV;
            svd = Arg.ToMathNet().Svd(wantU || wantV);
        }

        public GeneralMatrix GetU()
        {
            return wantU ? GeneralMatrix.FromMathNet(svd.U) : null;
        }

        public GeneralMatrix GetV()
        {
            return wantV ? GeneralMatrix.FromMathNet(svd.VT.Transpose()) : null;
        }
    }
}
