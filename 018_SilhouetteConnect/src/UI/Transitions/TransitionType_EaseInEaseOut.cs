using System;

namespace Silhouette.Connect.UI.Transitions
{
    /// <summary>
    /// Accelerates over the first half of the given time and decelerates over the second.
    /// </summary>
    public class TransitionType_EaseInEaseOut : ITransitionType
    {
        private readonly double transitionTime;

        public TransitionType_EaseInEaseOut(int iTransitionTime)
        {
            // A zero time would make the elapsed fraction infinite or NaN.
            if (iTransitionTime <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(iTransitionTime), "Transition time must be greater than zero.");
            }

            transitionTime = iTransitionTime;
        }

        public void onTimer(int iTime, out double dPercentage, out bool bCompleted)
        {
            double elapsed = iTime / transitionTime;
            if (elapsed >= 1.0)
            {
                dPercentage = 1.0;
                bCompleted = true;
                return;
            }

            // At 0.25 of the time, 2 × 0.25² = 0.125; at 0.75, 1 − 2 × 0.25² = 0.875. Both halves
            // give 0.5 at the middle, so the curve has no jump.
            dPercentage = elapsed < 0.5
                ? 2.0 * elapsed * elapsed
                : 1.0 - 2.0 * (1.0 - elapsed) * (1.0 - elapsed);
            bCompleted = false;
        }
    }
}
