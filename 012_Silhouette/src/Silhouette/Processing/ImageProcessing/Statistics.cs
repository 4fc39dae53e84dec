using System;
using System.Linq;

namespace Silhouette.Processing.ImageProcessing
{
	/// <summary>
	/// Defines a series for statistical meaures
	/// </summary>
	public static class Statistics
	{
		/// <summary>
		/// Compute Pearson's 2nd coefficient of skew.
		/// </summary>
		/// <param name="elems">The elements.</param>
		/// <returns>the result (in units of standard deviation)</returns>
		/// <remarks>see http://en.wikipedia.org/wiki/Coefficient_of_skewness </remarks>
		public static double PearsonsSecondCoefficientSkewness(double[] elems)
		{
			// Null or empty input gives NaN instead of throwing.
			if (elems == null || elems.Count() == 0)
			{
				return Double.NaN;
			}

			// Compute the mean of the entire array
			double mean = elems.Average();

			int numElems = elems.Length;

			// Compute sum square errors from the mean.
			double sumSqre = elems.Select(val => (val - mean) * (val - mean)).Sum();

			// Compute std dev
			double standardDeviation = Math.Sqrt(sumSqre / numElems);

			// skew = 3 * (mean - median) / std_deviation (Pearson's median skewness)
			double[] elemsSorted = elems.OrderBy(p => p).ToArray();
			// Averaging indices n/2 and (n-1)/2 gives the median for odd and even n: n=4 averages
			// sorted[2] and sorted[1], n=5 uses sorted[2] twice.
			double medianValue = (elemsSorted.ElementAt(numElems / 2) + elemsSorted.ElementAt((numElems - 1) / 2)) / 2;
			// The deviation divides by n, not n-1. Example: {1,2,3,10} has mean 4, median 2.5,
			// deviation about 3.54, skew about 1.27. All-equal values give 0/0 = NaN.
			return 3 * (mean - medianValue) / standardDeviation;
		}
	}
}
