/*
 * A progress monitor with no user interface: it ignores task and progress messages, answers every
 * error prompt with false, and exposes a cancellation token that can never be cancelled. Its one
 * working member blocks the calling thread until the cancel flag reports that the process has
 * finished.
 */
using System.Threading;
using Silhouette.Common.Threading;

namespace Silhouette.Api.Admin.License;

public class LicenseAsyncProcessProgressMonitor: IAsyncProcessProgressMonitor
{
    public void TaskStarted(string title)
    {
    }
    
    public void TaskStopped()
    {
    }

    public void TaskUpdate(string message)
    {
    }

    public void TaskUpdate(string title, string message)
    {
    }

    public void TaskUpdate(string title, string message, int progressBarTotal)
    {
    }

    public void TaskUpdateProgress(int newProgressBarValue, string progressMessage)
    {
    }

    public bool WaitForAsyncProcessToComplete(CancelFlag cf)
    {
        // Polls roughly every millisecond with no timeout, so the method returns only after
        // ProcessFinished becomes true, and then it always returns true.
        while(!cf.ProcessFinished)
        {
            Thread.Sleep(1);
        }

        return true;
    }
    
    public bool ShowErrorPrompt(string title, string message)
    {
        return false;
    }

    public void ShowErrorMessage(string title, string message)
    {
    }

    public CancellationToken CancellationToken => CancellationToken.None;
}
