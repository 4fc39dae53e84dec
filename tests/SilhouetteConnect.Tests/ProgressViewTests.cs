using System;
using System.Linq;
using System.Windows.Forms;
using Silhouette.Connect.UI.Views;
using Xunit;

namespace Silhouette.Connect.Tests
{
    /// <summary>
    /// A progress view runs its process on a worker thread and offers it a token that its Cancel button cancels.
    /// </summary>
    public class ProgressViewTests
    {
        [Fact]
        public void A_process_run_after_a_canceled_one_starts_uncanceled()
        {
            bool? canceled = null;
            UiThread.Run(() =>
            {
                using (var view = new RunningView())
                {
                    view.Run();
                    view.Controls.OfType<Button>().Single().PerformClick();

                    canceled = view.Run();
                }
            }, TimeSpan.FromSeconds(20));

            Assert.False(canceled);
        }

        private sealed class RunningView : ProgressView
        {
            /// <summary>Runs a process that reports whether its token is canceled.</summary>
            public bool Run()
            {
                var canceled = false;
                ExecuteProcessOnBackgroundThread(() => canceled = CancellationToken.IsCancellationRequested);
                return canceled;
            }
        }
    }
}
