namespace Silhouette.Common.Threading
{
    using System.Threading;

    public interface IAsyncProcessProgressMonitor
    {
        /// <summary>
        /// The various different progress bar functions. Many of these functions can run concurrently (in different sections of the code)
        /// so will need to be user friendly about how it handles threading... use mutex/critical sections or delegates\BeginInvoke
        /// </summary>
        /// <param name="title">The main title to display (e.g. Saving "SomePatient") </param>
        void TaskStarted(string title);
        void TaskStopped();
        void TaskUpdate(string message);
        void TaskUpdate(string title, string message);
        void TaskUpdate(string title, string message, int progressBarTotal);
        void TaskUpdateProgress(int newProgressBarValue, string progressMessage);

        bool WaitForAsyncProcessToComplete(CancelFlag cf);
        System.Threading.CancellationToken CancellationToken { get; }

        bool ShowErrorPrompt(string title, string message);
        void ShowErrorMessage(string title, string message);
    }
}
