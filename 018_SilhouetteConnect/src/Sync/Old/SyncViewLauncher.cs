/*
 * Runs a synchronisation as a modal lightbox over the shell and turns its outcome into messages
 * for the user. Each pass shows a new SyncView and maps the returned step result to an error box,
 * a Retry/Cancel prompt, or nothing. The loop repeats while the user chooses to retry or the view
 * reports missing data.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Silhouette.Connect.Configuration;
using Silhouette.Connect.Properties;
using Silhouette.Connect.UI;
using Silhouette.Connect.UI.Popups;

namespace Silhouette.Connect.Sync.Old
{
    public class SyncViewLauncher
    {
        private readonly ShellView parent;

        public SyncViewLauncher(ShellView parent)
        {
            this.parent = parent ?? throw new ArgumentNullException(nameof(parent));
        }

        public SyncStepResult Sync(Guid[] patientIds = null, bool downloadRemovedPatients = false)
        {
            // Starts false so the first SyncView is not told it is a retry; after that it carries
            // the user's answer from the previous pass into the next view.
            bool retry = false;
            SyncResult result;
            do
            {
                result = parent.Shell.ShowLightbox<SyncResult>(new SyncView(patientIds, downloadRemovedPatients, retry), LightboxStyle.Task);
                retry = HandleSyncResult(result);
            }
            while (retry || result.SyncStepResult == SyncStepResult.RetryDataMissing);

            return result.SyncStepResult;
        }

        /// <summary>
        /// Returns true only for the outcomes routed through RetrySync, and then only on the user's
        /// answer; every other outcome shows at most an error box and returns false.
        /// </summary>
        private bool HandleSyncResult(SyncResult result)
        {
            bool retry = false;
            switch (result.SyncStepResult)
            {
                case SyncStepResult.DatabaseMissingRestartRequired:
                    ErrorMessage(Resources.SyncErrorDatabaseNotRecoverable);
                    break;

                case SyncStepResult.Unsuccessful:
                case SyncStepResult.DownloadDatabaseFailed:
                case SyncStepResult.GenericError:
                    retry = RetrySync(Resources.SyncErrorGeneralError);
                    break;

                case SyncStepResult.UpgradeRequired:
                case SyncStepResult.UpgradeRequiredButNotPossible:
                    // A message sent by the server wins. Otherwise the resource text is formatted
                    // with the sync URL, with its "serviceview.asmx" part in any letter case
                    // replaced by "install", so a URL ending "/ServiceView.asmx" becomes one
                    // ending "/install".
                    ErrorMessage(result.ErrorMsg ?? string.Format(Resources.SyncErrorUpgradeRequired, 
                        new Regex(@"serviceview\.asmx", RegexOptions.IgnoreCase).Replace(MachineSettings.Instance.SyncUrl, "install")));
                    break;

                case SyncStepResult.AccountDisabled:
                    ErrorMessage(Resources.SyncErrorAccountDisabled);
                    break;

                case SyncStepResult.UserDoesNotHaveSyncPermission:
                    ErrorMessage(Resources.SyncErrorUserDoesNotHaveSyncPermission);
                    break;

                case SyncStepResult.IncorrectLogin:
                    ErrorMessage(Resources.SyncErrorIncorrectLogin);
                    break;

                case SyncStepResult.SilhouetteCentralUnlicensed:
                    ErrorMessage(Resources.SyncErrorCentralNotLicensed);
                    break;

                case SyncStepResult.SilhouetteCentralUnreachable:
                    retry = RetrySync(Resources.SyncErrorCentralNotReachable);
                    break;

                case SyncStepResult.Succeeded:
                    // No message as success
                    break;

                case SyncStepResult.RetryDataMissing:
                    // Retry automatically handled in calling loop
                    break;
            }

            return retry;
        }

        private void ErrorMessage(string message)
        {
            parent.ErrorMessageBox(message, Resources.SilhouetteConnect);
        }

        private bool RetrySync(string message)
        {
            return parent.QuestionPromptMessageBox(
                message,
                Resources.SilhouetteConnect,
                "Retry",
                "Cancel",
                MessageBoxIcon.Hand);
        }
    }
}
