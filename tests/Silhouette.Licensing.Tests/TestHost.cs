using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Silhouette.Common.Threading;
using Silhouette.License;

namespace Silhouette.Licensing.Tests
{
    /// <summary>
    /// Licence provider host for the tests: keeps the licence in a file of its own and records the
    /// progress calls it receives.
    /// </summary>
    internal sealed class TestHost : ILicenseProviderServiceHost, IAsyncProcessProgressMonitor
    {
        public TestHost()
        {
            // No file exists at this path, so GetCurrentLicense gives a trial until UpdateLicense
            // writes one.
            LicenseFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lic");
        }

        public string LicenseFilePath { get; }

        /// <summary>
        /// Tests check that UpdateLicense is absent and that TaskStopped comes last.
        /// </summary>
        public List<string> Calls { get; } = new List<string>();

        public IAsyncProcessProgressMonitor ProgressMonitor => this;

        public SilhouetteLicense GetCurrentLicense()
        {
            return new SilhouetteConnectLicense(LicenseFilePath);
        }

        public SilhouetteLicense LoadLicense(string path)
        {
            return new SilhouetteConnectLicense(path);
        }

        public void UpdateLicense(string newLicenseFilename)
        {
            Calls.Add("UpdateLicense");
            LicenseHelper.UpdateLicense(LicenseFilePath, newLicenseFilename);
        }

        public void TaskStarted(string title) => Calls.Add("TaskStarted " + title);

        public void TaskStopped() => Calls.Add("TaskStopped");

        public void TaskUpdate(string message) => Calls.Add("TaskUpdate " + message);

        /// <summary>
        /// The overloads record only the message, so assertions hold whichever overload the service
        /// calls.
        /// </summary>
        public void TaskUpdate(string title, string message) => Calls.Add("TaskUpdate " + message);

        public void TaskUpdate(string title, string message, int progressBarTotal) => Calls.Add("TaskUpdate " + message);

        public void TaskUpdateProgress(int newProgressBarValue, string progressMessage)
        {
        }

        /// <summary>
        /// Waits up to ten seconds, then reports the wait as cancelled.
        /// </summary>
        public bool WaitForAsyncProcessToComplete(CancelFlag cf)
        {
            // The flag is polled every millisecond. A false return after ten seconds is
            // indistinguishable from a cancelled wait.
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!cf.ProcessFinished)
            {
                if (DateTime.UtcNow > deadline)
                {
                    return false;
                }

                Thread.Sleep(1);
            }

            return true;
        }

        /// <summary>
        /// The token is never cancelled, so the service always runs to completion.
        /// </summary>
        public CancellationToken CancellationToken => CancellationToken.None;

        public bool ShowErrorPrompt(string title, string message) => false;

        public void ShowErrorMessage(string title, string message)
        {
        }
    }
}
