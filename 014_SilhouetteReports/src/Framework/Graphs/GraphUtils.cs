/*
 * Picks an axis scale that spans a value range and zero in at most maxNumSteps ticks. SetScale
 * rounds the range outward to integers that include zero, uses a step of 0.2 or 1 for small
 * ranges, and otherwise grows an integer step until the steps above and below zero fit. The two
 * helpers count how many steps reach a value from zero, rounding up.
 */
using System;

namespace Silhouette.Reports.Framework.Graphs
{
    public static class GraphUtils
    {
        public static void SetScale(double minValue, double maxValue, int maxNumSteps,
                                    out float scaleStep, out int scaleMaxDepth,
                                    out int scaleMinDepth, out int stepsBelowZero)
        {
            // Rounding outward and clamping at zero means the range always contains zero; for
            // example, min -3.2 and max 17.5 become -4 and 18.
            var customMaxValue = Math.Max((int)Math.Ceiling(maxValue), 0);
            var customMinValue = Math.Min((int)Math.Floor(minValue), 0);

            // If both values are 0, then add 1 to max value and avoid a divide by 0 error below
            if (customMaxValue == customMinValue)
            {
                customMaxValue++;
            }

            int valueRange = customMaxValue - customMinValue;

            /* Use 0.2 step scale unless we are over a value of 1 or above */
            if (valueRange <= maxNumSteps - 1)
            {
                if (valueRange == 1)
                {
                    scaleStep = 0.2f;
                    stepsBelowZero = CalculateNumStepsEx(customMinValue, scaleStep);
                }
                else
                {
                    scaleStep = 1;
                    stepsBelowZero = CalculateNumSteps(customMinValue, (int)scaleStep);
                }

                scaleMaxDepth = customMaxValue;
                scaleMinDepth = customMinValue;
                return;
            }

            /* Keep adjusting the step size till we fit within the number of steps */
            int step = 0;
            
            int numStepsAbove;
            int numStepsBelow;
            do
            {
                // With -4, 18 and maxNumSteps 6, steps 1 to 4 need 22, 11, 8 and 6 ticks, while
                // step 5 needs 4 + 1 = 5 and stops, giving a scale of -5 to 20 with one step below
                // zero.
                step++;
                numStepsAbove = CalculateNumSteps(customMaxValue, step);
                numStepsBelow = CalculateNumSteps(customMinValue, step);
            } while (numStepsAbove + numStepsBelow > maxNumSteps - 1);

            scaleStep = step;
            scaleMaxDepth = CalculateNumSteps(customMaxValue, step) * step;
            scaleMinDepth = CalculateNumSteps(customMinValue, step) * -step;
            stepsBelowZero = numStepsBelow;
        }
        
        public static int CalculateNumSteps(int depth, int scaleStep)
        {
            if (scaleStep == 0) return 0;

            // Returns |depth| / scaleStep rounded up, so -4 with a step of 3 gives 2.
            if (depth % scaleStep == 0)
                return Math.Abs(depth / scaleStep);
            else
                return Math.Abs(depth / scaleStep) + 1;
        }

        public static int CalculateNumStepsEx(int depth, float scaleStep)
        {
            if (scaleStep == 0f)
                return 0;

            if (depth % scaleStep == 0)
                return Math.Abs((int)(depth / scaleStep));

            return Math.Abs((int)(depth / scaleStep)) + 1;
        }
    }
}
