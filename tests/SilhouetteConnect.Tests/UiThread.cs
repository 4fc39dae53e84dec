using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Silhouette.Connect.Tests
{
    /// <summary>
    /// The one thread the tests build and run Windows Forms on. Mono's Windows Forms posts every awaited
    /// continuation to the first thread that made a control, so views only work on that one thread.
    /// </summary>
    internal static class UiThread
    {
        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

        static UiThread()
        {
            var thread = new Thread(() =>
            {
                foreach (var action in Work.GetConsumingEnumerable())
                {
                    action();
                }
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>Runs <paramref name="action"/> there and waits for it, for at most <paramref name="timeout"/>.</summary>
        public static void Run(Action action, TimeSpan timeout)
        {
            Exception failure = null;
            using (var finished = new ManualResetEventSlim())
            {
                Work.Add(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        failure = e;
                    }
                    finally
                    {
                        finished.Set();
                    }
                });

                if (!finished.Wait(timeout))
                {
                    throw new TimeoutException("The UI thread did not finish in time.");
                }
            }

            if (failure != null)
            {
                ExceptionDispatchInfo.Capture(failure).Throw();
            }
        }
    }
}
