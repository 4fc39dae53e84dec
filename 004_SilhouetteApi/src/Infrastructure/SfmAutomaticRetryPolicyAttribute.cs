/*
 * Hangfire job filter that retries a failed job up to NumRetries times. The first wait is 60
 * seconds and each wait after that is twice the one before. It holds a configured
 * AutomaticRetryAttribute and forwards state election and the apply and unapply callbacks to it
 * unchanged, so Hangfire's own retry logic does the work.
 */
using System;
using Hangfire;
using Hangfire.Common;
using Hangfire.States;
using Hangfire.Storage;

namespace Silhouette.Api.Infrastructure
{
    public class SfmAutomaticRetryPolicyAttribute : JobFilterAttribute, IElectStateFilter, IApplyStateFilter
    {
        /// <summary>
        /// Public and static, so other code can read the same count that the constructor applies.
        /// </summary>
        public static readonly int NumRetries = 13;
        private readonly AutomaticRetryAttribute retryAttribute;

        public SfmAutomaticRetryPolicyAttribute()
        {
            retryAttribute = new AutomaticRetryAttribute();

            retryAttribute.Attempts = NumRetries;
            // Once all attempts are used up, the job stays in the Failed state rather than being
            // deleted.
            retryAttribute.OnAttemptsExceeded = AttemptsExceededAction.Fail;

            // (initial wait 60s, then 120s, 240s, 480s, 960s, 1920s, 3840s, 7680s, 15360s, 30720s, 61440s, 122880s, 245760s (~2.84 days) )
            // https://github.com/HangfireIO/Hangfire/blob/a1d034362c4e812d84c30077ef9a7a409e1aa71f/src/Hangfire.Core/Server/Performer/DelayedJobScheduler.cs#L129
            // https://github.com/HangfireIO/Hangfire/blob/975fc9c38c99f4e6551d444d8e364c7928a2b19e/src/Hangfire.Core/Server/AutomaticRetryAttribute.Processing.cs#L317
            retryAttribute.DelayInSecondsByAttemptFunc = retryAttempt => (int)(Math.Pow(2, retryAttempt - 1) * 60);
        }

        /// <summary>
        /// During election the wrapped attribute either turns a failure into a scheduled retry or
        /// lets the failure stand.
        /// </summary>
        public void OnStateElection(ElectStateContext context)
        {
            retryAttribute.OnStateElection(context);
        }

        public void OnStateApplied(ApplyStateContext context, IWriteOnlyTransaction transaction)
        {
            retryAttribute.OnStateApplied(context, transaction);
        }

        public void OnStateUnapplied(ApplyStateContext context, IWriteOnlyTransaction transaction)
        {
            retryAttribute.OnStateUnapplied(context, transaction);
        }
    }
}
