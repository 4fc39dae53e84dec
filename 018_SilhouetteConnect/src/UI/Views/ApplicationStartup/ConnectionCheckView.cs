/*
 * Checks whether the sync service can be reached when this progress view is shown, stores the
 * outcome in Result and then returns to the previous view. ServiceCheck is built from the stored
 * service and proxy URLs, and its Ping runs inside ExecuteProcessOnBackgroundThread. The ping
 * result selects the navigation flag and whether an error box is shown.
 */
using System;
using Silhouette.Connect.Properties;
using Silhouette.Synchronisation;

namespace Silhouette.Connect.UI.Views.ApplicationStartup
{
    public class ConnectionCheckView : ProgressView
    {
        /// <summary>
        /// Assigned before MoveToPreviousView is called, so the outcome is set when control leaves
        /// this view.
        /// </summary>
        public PingResult Result { get; set; }

        private string serviceUrl;
        private string proxyUrl;

        /// <summary>
        /// The base progress view gets a fixed maximum of 100; the URLs are only stored here, and
        /// the check runs later on display.
        /// </summary>
        public ConnectionCheckView(string url, string proxyUrl) : base(Resources.ConnectionCheckViewTitle, Resources.ConnectionCheckInitialMessage, string.Empty, 100)
        {
            serviceUrl = url;
            this.proxyUrl = proxyUrl;
        }

        protected override void OnDisplayedToUser()
        {
            try
            {
                IServiceCheck serviceCheck = new ServiceCheck(serviceUrl, proxyUrl);
                // UnknownError remains the result if the background delegate never assigns a
                // value.
                var result = PingResult.UnknownError;
                ExecuteProcessOnBackgroundThread(() =>
                {
                    result = serviceCheck.Ping(this);
                });

                // The exception is logged only for a non-successful result where the check
                // recorded one.
                if (result != PingResult.Succeeded && serviceCheck.GetLastException() != null)
                {
                    Log.InfoFormat("Sync check error result: {0} Exception: {1}", result, serviceCheck.GetLastException());
                }

                Result = result;

                switch (result)
                {
                    // Only success passes true; cancel and every failure pass false, and only
                    // failures show an error box.
                    case PingResult.Succeeded:
                        Shell.MoveToPreviousView(true);
                        break;
                    case PingResult.UserCanceled:
                        Shell.MoveToPreviousView(false);
                        break;
                    default:
                        Log.InfoFormat("Sync Url Connection Check Error: '{0}' Url: '{1}'", result, serviceUrl);
                        this.ErrorMessageBox(Resources.ConnectionCheckFailedWithError, "Connection Error");
                        Shell.MoveToPreviousView(false);
                        break;
                }
            }
            catch (Exception exception)
            {
                // Any exception, including one from constructing ServiceCheck, ends like a failed
                // ping: logged, error box shown, back with false.
                Log.Error(string.Empty, exception);
                this.ErrorMessageBox(Resources.ConnectionCheckFailedWithError, Resources.SilhouetteConnect);
                Shell.MoveToPreviousView(false);
            }
        }
    }
}
