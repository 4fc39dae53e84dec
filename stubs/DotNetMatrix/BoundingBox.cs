// Stand-in for DotNetMatrix.BoundingBox (DotNetMatrix is on no registry): an inclusive box of matrix
// rows (M) and columns (N).
namespace DotNetMatrix
{
    public class BoundingBox
    {
        public int MinM { get; set; }
        public int MaxM { get; set; }
        public int MinN { get; set; }
        public int MaxN { get; set; }

        public BoundingBox()
        {
        }

        public BoundingBox(int minM, int maxM, int minN, int maxN)
        {
            MinM = minM;
            MaxM = maxM;
            MinN = minN;
            MaxN = maxN;
        }
    }
}
