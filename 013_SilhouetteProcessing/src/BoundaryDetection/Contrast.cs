/*
 * Computes statistics over the pixels of a matrix image and a contrast value normalised by the
 * value range. A pixel is used only where its mask element equals exactly 1. With no mask, every
 * pixel is used. A first pass gathers min, max, sum and count, and a second pass sums squared
 * deviations from the resulting mean. Contrast is the population standard deviation divided by max
 * minus min.
 */
using DotNetMatrix;
using Silhouette.Processing.BoundaryDetection.Logging;
using System;

namespace Silhouette.Processing.BoundaryDetection
{
    public static class Contrast
    {
        public class ROIStats
        {
            public double Contrast { get; set; }
            public double Min { get; set; }
            public double Max { get; set; }
            public double Mean { get; set; }
            public int Count { get; set; }
            public double StdDev { get; set; }
        }

        public static ROIStats NormStdDev(GeneralMatrix image, GeneralMatrix mask = null)
        {
            var res = new ROIStats();

            var A = new GeneralMatrix(image.RowDimension, image.ColumnDimension, 0);

            if (mask == null)
            {
                // An all-ones mask selects every pixel, so both passes cover the whole image.
                mask = new GeneralMatrix(image.RowDimension, image.ColumnDimension, 1);
            }

            var cols = image.ColumnDimension;
            var rows = image.RowDimension;

            // Starting at the opposite extremes lets the first selected value replace both Min and
            // Max.
            res.Min = Double.MaxValue;
            res.Max = Double.MinValue;
            res.Count = 0;

            double sum = 0;

            // calculate the mean
            for (var rowIdx = 0; rowIdx < rows; rowIdx++)
            {
                for (var colIdx = 0; colIdx < cols; colIdx++)
                {
                    if (mask.GetElement(rowIdx, colIdx) == 1)
                    {
                        var val = image.GetElement(rowIdx, colIdx);
                        res.Min = Math.Min(res.Min, val);
                        res.Max = Math.Max(res.Max, val);
                        sum += val;
                        res.Count++;
                    }
                }
            }

            // If no mask element equals 1, Count is 0 and this is 0/0, so Mean becomes NaN.
            res.Mean = sum / res.Count;

            // use the standard deviation around the mean as a contrast metric; normalise by dividing by the absolute difference between min and max
            var dist = res.Max - res.Min;

            double squareDiffSum = 0;

            for (var rowIdx = 0; rowIdx < rows; rowIdx++)
            {
                for (var colIdx = 0; colIdx < cols; colIdx++)
                {
                    if (mask.GetElement(rowIdx, colIdx) == 1)
                        squareDiffSum += Math.Pow(image.GetElement(rowIdx, colIdx) - res.Mean, 2);
                }
            }

            // Dividing by Count gives the population deviation. For example, values 2 and 4 give
            // mean 3, squared sum 2, StdDev 1 and range 2, so Contrast is 0.5.
            res.StdDev = Math.Sqrt(squareDiffSum / res.Count);
            // When all selected values are equal, both StdDev and dist are 0, so Contrast is NaN.
            res.Contrast = res.StdDev / dist;

            return res;
        }
    }
}
