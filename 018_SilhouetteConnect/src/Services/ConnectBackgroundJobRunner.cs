namespace Silhouette.Connect.Services
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq.Expressions;
    using System.Threading;
    using System.Threading.Tasks;
    using Castle.MicroKernel;
    using Castle.MicroKernel.Lifestyle;
    using Silhouette.Api;

    /// <summary>
    /// Background jobs run in this process: each job gets a Windsor scope of its own, resolves its service from
    /// the container and runs on the thread pool. A job can be deleted until it starts.
    /// </summary>
    public class ConnectBackgroundJobRunner : IBackgroundJobRunner
    {
        /// <summary>
        /// Jobs queued but not yet started. An entry leaves either through Delete or when its job
        /// starts, and only the first TryRemove succeeds, so a job is either deleted or run, never
        /// both.
        /// </summary>
        private readonly ConcurrentDictionary<string, CancellationTokenSource> pendingJobs = new ConcurrentDictionary<string, CancellationTokenSource>();
        private readonly IKernel kernel;

        public ConnectBackgroundJobRunner(IKernel kernel)
        {
            this.kernel = kernel ?? throw new ArgumentNullException(nameof(kernel));
        }

        public string Enqueue<T>(Expression<Func<T, Task>> methodCall)
        {
            // Compiled on every enqueue; the expression is only used as a delegate.
            Func<T, Task> job = methodCall.Compile();
            return this.Start<T>(job);
        }

        public string Enqueue<T>(Expression<Action<T>> methodCall)
        {
            Action<T> job = methodCall.Compile();
            // A synchronous job is wrapped as an already completed task.
            return this.Start<T>(service =>
            {
                job(service);
                return Task.CompletedTask;
            });
        }

        public bool Delete(string jobId)
        {
            // The null check is needed because ConcurrentDictionary throws on a null key.
            if (jobId != null && this.pendingJobs.TryRemove(jobId, out CancellationTokenSource cancellation))
            {
                // Also stops Task.Run from starting the delegate if it has not been scheduled yet.
                // A job that is already running never sees this token.
                cancellation.Cancel();
                return true;
            }

            return false;
        }

        private string Start<T>(Func<T, Task> job)
        {
            var jobId = Guid.NewGuid().ToString();
            var cancellation = new CancellationTokenSource();
            // Registered before Task.Run, or the job's own TryRemove could miss it and skip the
            // job.
            this.pendingJobs[jobId] = cancellation;

            Task.Run(async () =>
            {
                // A job deleted before it starts is not run.
                if (!this.pendingJobs.TryRemove(jobId, out _))
                {
                    return;
                }

                try
                {
                    // Each job has its own scope, so scoped components, such as the database,
                    // belong to this job and are disposed when it ends.
                    using (this.kernel.BeginScope())
                    {
                        var service = this.kernel.Resolve<T>();
                        try
                        {
                            await job(service).ConfigureAwait(false);
                        }
                        finally
                        {
                            this.kernel.ReleaseComponent(service);
                        }
                    }
                }
                catch (Exception exception)
                {
                    Log.Error($"Background job {jobId} ({typeof(T).Name}) failed", exception);
                }
            }, cancellation.Token);

            // Returned at once; the job may already be running or finished.
            return jobId;
        }
    }
}
