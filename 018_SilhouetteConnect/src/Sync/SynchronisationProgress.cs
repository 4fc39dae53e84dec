using System;
using NodaTime;

namespace Silhouette.Connect.Sync
{
    public class SynchronisationProgress
    {
        /// <summary>
        /// Taken when the message is built, not when a client receives it.
        /// </summary>
        public Instant CreatedDateTimeUTC { get; } // Used when adding progress messages to web page (not displayed)
        public SyncStep Step { get; }
        public int? Progress { get; } // Used to update the progress bar for a step
        public SyncStepResult? Result { get; }
        public string Message { get; } // Used to display a custom message in the devices

        public SynchronisationProgress(SyncStep step, int? progress, SyncStepResult? result, string message)
        {
            // Null means no progress value; any given value must lie between 0 and 100 inclusive,
            // otherwise construction throws.
            if (progress != null)
            {
                if (progress.Value < 0 || progress.Value > 100)
                {
                    throw new ArgumentOutOfRangeException(nameof(progress), progress, "The progress value must be between or equal to 0 - 100");
                }
            }

            CreatedDateTimeUTC = SystemClock.Instance.GetCurrentInstant();
            Step = step;
            Progress = progress;
            Result = result;
            Message = message;
        }
    }
}
