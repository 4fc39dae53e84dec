using System;
using DotNetMatrix;

namespace Silhouette.Processing.ImageFilter
{
	/// <summary>
	/// Defines series of image filter operations
	/// </summary>
	public static class Filter2D
	{
		/// <summary>
		/// Otsus the threshold.
		/// </summary>
		/// <param name="image">The image.</param>
		/// <param name="mask">The mask - null allowed</param>
		/// <param name="boundingBox">The bounding box to process - optional - null means whole image is processed</param>
		/// <returns>the threshold value calculated</returns>
		/// <remarks>Otsu, N. (1979). "A threshold selection method from gray-level histograms". IEEE Trans. Sys., Man., Cyber. 9 (1): 62–66. doi:10.1109/TSMC.1979.4310076</remarks>
		public static double OtsuThreshold(GeneralMatrix image, GeneralMatrix mask = null, BoundingBox boundingBox = null)
		{
			int numBins = 256;

			// histogram will have one bin per value; sequentially 0-255, IE N=256 entries
			int[] histo = new int[numBins];

			// same length as above
			double[] histogramNorm = new double[numBins];

			double pixelMin = Double.MaxValue;
			double pixelMax = Double.MinValue;
			int imPixels = 0;

			int mIdxStart = 0;
			int mIdxEnd = image.RowDimension - 1;
			int nIdxStart = 0;
			int nIdxEnd = image.ColumnDimension - 1;

			if (boundingBox != null)
			{
				// Bounds are clamped into the image and are inclusive at both ends.
				mIdxStart = Math.Min(Math.Max(boundingBox.MinM, 0), image.RowDimension - 1);
				mIdxEnd = Math.Min(Math.Max(boundingBox.MaxM, 0), image.RowDimension - 1);
				nIdxStart = Math.Min(Math.Max(boundingBox.MinN, 0), image.ColumnDimension - 1);
				nIdxEnd = Math.Min(Math.Max(boundingBox.MaxN, 0), image.ColumnDimension - 1);
			}

			// First pass loop over image and calculate the histogram
			for (int m = mIdxStart; m <= mIdxEnd; m++)
			{
				for (int n = nIdxStart; n <= nIdxEnd; n++)
				{
					// only proceed if this point is to be included
					if (mask == null || mask.GetElement(m, n) > 0)
					{
						double tmp = image.GetElement(m, n);

						// find min and max of vals
						pixelMin = Math.Min(pixelMin, tmp);
						pixelMax = Math.Max(pixelMax, tmp);
						// imPixels counts only included pixels and normalises the histogram below.
						imPixels++;
					}
				}
			}

			double span = pixelMax - pixelMin;
			// Dividing by 256 maps pixelMax to bin 256, which the clamp folds into 255. Example:
			// min 0, max 512 gives step 2, so 100 goes to bin 50 and 512 to 255.
			double step = span / 256.0f;

			for (int m = mIdxStart; m <= mIdxEnd; m++)
			{
				for (int n = nIdxStart; n <= nIdxEnd; n++)
				{
					// only proceed if this point is to be included
					if (mask == null || mask.GetElement(m, n) > 0)
					{
						// map the value into the range 0-255 and clamp
						double tmp = image.GetElement(m, n);
						// Convert.ToInt32 rounds to nearest, with halves going to the even
						// integer, rather than truncating.
						int binIdx = step > 0 ? Convert.ToInt32((tmp - pixelMin) / step) : 0;
						binIdx = Math.Min(binIdx, 255);
						binIdx = Math.Max(binIdx, 0);

						// increment that bin count
						histo[binIdx]++;
					}
				}
			}

			// compute normalised histo
			double mean = 0; // this is used to compute the mean of the entire distribution
			for (int i = 0; i < numBins; i++)
			{
				histogramNorm[i] = (double)histo[i] / (double)imPixels;
				// mean is measured in bin indices, not pixel values.
				mean += (histogramNorm[i] * i);
			}

			// loop over bins - calc weight w (prob of pixel in class), avg of prob in class, and probability
			double maximumOmega = double.MinValue;

			// omega is the share of pixels in bins below i, beta the share at or above i, and
			// avgBeta the mean bin index of the lower share.
			double omega = 0;
			double beta = 1;
			double avgBeta = 0;
			int threshold = 0;

			// for each bin compute omega, omegaBar and then sigmaB
			for (int i = 0; i < 256; i++)
			{
				double omeg = omega;
				double por = beta;
				double avg = avgBeta;
				double avgNorm = (mean - (avg * omeg)) / por; // avg norm is the avg if we didnt include the value at index i

				// compute sigma B
				double sigmaB = omeg * (1 - omeg) * Math.Pow(avg - avgNorm, 2.0d);
				// sigmaB is the between-class variance for a split at bin i; only a strictly
				// larger value replaces the best, so ties keep the lower i.
				if (sigmaB > maximumOmega)
				{
					maximumOmega = sigmaB;
					threshold = i;
				}

				// This must run before omega is updated: multiplying by the old omega turns the
				// lower-class mean back into a sum so the new bin can be added.
				avgBeta = avgBeta * omega;
				omega = omega + histogramNorm[i];
				beta = beta - histogramNorm[i];

				avgBeta = avgBeta + (i * histogramNorm[i]);
				// While no pixels have been counted, avgBeta stays 0 instead of dividing by zero.
				if (omega != 0)
				{
					avgBeta = avgBeta / omega;
				}
			}

			// convert the 'threshold' (which is for the range 0-255) to the normal value
			return (span * threshold) / 255.0f + pixelMin;
		}
	}
}
