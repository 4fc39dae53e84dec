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

        public SingularValueDecomposition(GeneralMatrix Arg) : this(Arg, true, true)
        {
        }

        public SingularValueDecomposition(GeneralMatrix Arg, bool wantU, bool wantV)
        {
            this.wantU = wantU;
            this.wantV = wantV;
            svd = Arg.ToMathNet().Svd(wantU || wantV);
        }

        /// <summary>The singular values, largest first.</summary>
        public double[] SingularValues => svd.S.ToArray();

        public GeneralMatrix GetU()
        {
            return wantU ? GeneralMatrix.FromMathNet(svd.U) : null;
        }

        public GeneralMatrix GetV()
        {
            return wantV ? GeneralMatrix.FromMathNet(svd.VT.Transpose()) : null;
        }

        public GeneralMatrix S
        {
            get
            {
                var s = svd.S;
                var X = new GeneralMatrix(s.Count, s.Count);
                for (int i = 0; i < s.Count; i++)
                    X.SetElement(i, i, s[i]);
                return X;
            }
        }

        public double Norm2() => svd.L2Norm;

        public double Condition() => svd.ConditionNumber;

        public int Rank() => svd.Rank;
    }
}
