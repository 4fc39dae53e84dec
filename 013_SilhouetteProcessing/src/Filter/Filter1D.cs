namespace Silhouette.Processing.Filter
{
    using DotNetMatrix;
    using System;
    using System.Linq;

    /// <summary>
    /// Methods for 1d filters.
    /// </summary>
    public static class Filter1D
    {
        /// <summary>
        /// Median filter for 1d array.
        /// </summary>
        /// <param name="inputVector">the array to filter</param>
        /// <returns>filtered array</returns>
        public static double Median(double[] inputVector)
        {
            // An empty input makes the even branch index -1 and throw.
            var sortedVector = inputVector.OrderBy(x => x).ToArray();
            if (sortedVector.Length%2==1)
            {
                return sortedVector[sortedVector.Length / 2];
            }
            else
            {
                // With an even count, the median is the mean of the two middle values; for
                // {1,2,3,10} that is 2.5.
                return (sortedVector[sortedVector.Length / 2 - 1] + sortedVector[sortedVector.Length / 2])/2.0;
            }
        }

        /// <summary>
        /// Sigmoid function on an array.
        /// </summary>
        /// <param name="x">values to be sigmoided</param> 
        public static double[] Sigmoid(float[] x)
        {
            double[] y = new double[x.Length];
            for (int i = 0; i < x.Length; i++)
            {
                y[i] = Sigmoid(x[i]);
            }
            return y;
        }

        /// <summary>
        /// Sigmoid function on one item.
        /// </summary>
        /// <param name="x">values to be sigmoided</param> 
        public static double Sigmoid(float x)
        {
            return 1.0 / (1.0 + Math.Exp(-x));
        }

        /// <summary>
        /// 1d smoothing operation.
        /// </summary>
        /// <param name="inputVector">the vector to be smoothed.</param>
        /// <param name="filterSize">the size of the filter to be applied, odd number is only allowed</param>
        /// <param name="filterOrder">the order of the filter to be applied</param>
        /// <param name="circular">should circular convolution be applied? i.e., treat the vector as if it was rolled into a cirlce</param>
        /// <returns>smoothed vector</returns>
        /// <exception cref="ArgumentException">Invalie filter size/order</exception>
        public static double[] Smooth(double[] inputVector, int filterSize, int filterOrder, bool circular)
        {
            // Only the sizes and orders listed in the switch are accepted; any other odd
            // combination still throws below.
            if (filterSize % 2 != 1)
            {
                // odd sized filters only for now
                throw new ArgumentException("Filter size must be odd");
            }

            // filter choices
            double[] filter;
            // Tuple.Create builds a System.Tuple, which these positional patterns deconstruct.
            switch (Tuple.Create(filterSize, filterOrder))
            {
                case (1, 1): filter = new[] { 1.0 }; break;
                case (3, 1): filter = new[] { 1.0 / 3.0, 1.0 / 3.0, 1.0 / 3.0 }; break;  //  box filter
                case (11, 1): filter = new[] { 1.0 / 11.0, 1.0 / 11.0, 1.0 / 11.0, 1.0 / 11.0, 1.0 / 11.0, 1.0 / 11.0, 1.0 / 11.0, 1.0 / 11.0, 1.0 / 11.0, 1.0 / 11.0, 1.0 / 11.0 }; break;
                // The order 3 and 5 kernels are symmetric and sum to 1, so a constant input passes
                // through unchanged.
                case (11, 3): filter = new[] { -0.0839160839160839, 0.02097902097902099, 0.10256410256410256, 0.16083916083916083, 0.19580419580419578, 0.20745920745920743, 0.19580419580419578, 0.16083916083916083, 0.10256410256410256, 0.02097902097902099, -0.0839160839160839 }; break;
                case (21, 3): filter = new[] { -0.05590062111801242, -0.0248447204968944, 0.0029421379535796016, 0.02745995423340962, 0.048708728342595625, 0.06668846028113765, 0.08139915004903564, 0.09284079764628965, 0.10101340307289966, 0.10591696632886566, 0.10755148741418766, 0.10591696632886566, 0.10101340307289966, 0.09284079764628965, 0.08139915004903564, 0.06668846028113765, 0.048708728342595625, 0.02745995423340962, 0.0029421379535796016, -0.0248447204968944, -0.05590062111801242 }; break;
                case (31, 3): filter = new[] { -0.041055718475073305, -0.026392961876832835, -0.012741429871574478, -0.00010112245929820574, 0.011527960359995953, 0.022145818586308014, 0.031752452219637975, 0.04034786125998584, 0.0479320457073516, 0.05450500556173525, 0.06006674082313681, 0.06461725149155627, 0.06815653756699362, 0.07068459904944888, 0.07220143593892202, 0.07270704823541307, 0.07220143593892202, 0.07068459904944888, 0.06815653756699362, 0.06461725149155627, 0.06006674082313681, 0.05450500556173525, 0.0479320457073516, 0.04034786125998584, 0.031752452219637975, 0.022145818586308014, 0.011527960359995953, -0.00010112245929820574, -0.012741429871574478, -0.026392961876832835, -0.041055718475073305 }; break;
                case (21, 5): filter = new[] { 0.044720496894410044, -0.024844720496894346, -0.05001634521085316, -0.04315135665250078, -0.015152971943926272, 0.024529354075726408, 0.06789992885025863, 0.10841682210641691, 0.140991865853893, 0.16199065438532387, 0.1692325442762917, 0.16199065438532387, 0.140991865853893, 0.10841682210641691, 0.06789992885025863, 0.024529354075726408, -0.015152971943926272, -0.04315135665250078, -0.05001634521085316, -0.024844720496894346, 0.044720496894410044 }; break;
                default: throw new ArgumentException("Filter size and/or order not supported.");
            }

            // input/output
            double[] outputVector = new double[inputVector.Length];

            // pad the input vector
            int halfSize = (filterSize-1) / 2;
            int len = inputVector.Length;
            // Padding by halfSize on each side lets every output sample use the full kernel.
            double[] vector = new double[len+2*halfSize];

            // start of vector
            for (int i = 0; i < halfSize; i++)
            {
                if (circular)
                {
                    // Circular padding wraps the end of the vector around, which needs len >=
                    // halfSize or the index goes negative.
                    vector[i] = inputVector[len-halfSize + i];
                }
                else
                {
                    // Without wrapping, the end samples are repeated, so the outline ends are not
                    // pulled towards zero.
                    vector[i] = inputVector[0];
                }
            }
            for (int i = 0; i < len; i++)
            {
                vector[halfSize+i] = inputVector[i];
            }
            for (int i = 0; i < halfSize; i++)
            {
                if (circular)
                {
                    vector[halfSize+len+i] = inputVector[i];
                }
                else
                {
                    vector[halfSize+len+i] = inputVector[len-1];
                }
            }

            // apply the filter
            for (int j = 0; j < len; j++)
            {
                double sum = 0;
                for (int i = 0; i < filterSize; i++)
                {
                    // The kernel is applied without flipping, which is the same as convolution
                    // because every kernel here is symmetric.
                    double x = vector[j + i];
                    double f = filter[i];
                    double d = x * f;
                    sum += d;
                }
                outputVector[j] = sum;
            }

            return outputVector;
        }
    }


}
