/*
 * Blocks the shell until an online login finishes. It starts in the in-progress state and listens
 * for OnlineLoginCompletedEvent. When that event arrives, the handler waits until the view has
 * been displayed, then, on the UI thread, either returns to the previous view on success or shows
 * the login and logout buttons with an error. Logging out publishes a cancellation event, awaits
 * any tasks listeners attached to it, then logs out and moves to the login view.
 */
using Silhouette.Common.EventAggregation;
using Silhouette.Connect.Authentication;
using Silhouette.Connect.Properties;
using System;
using System.Linq;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Silhouette.Connect.UI.Views
{
    public partial class LoginBlockingView : ShellView, IResizeableShellView, IListener<OnlineLoginCompletedEvent>
    {
        private readonly IAuthenticationManager authenticationManager;
        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// Set in OnDisplayedToUser; Handle blocks on it so the completion event does not act
        /// before the view is shown.
        /// </summary>
        private readonly ManualResetEvent initializationResetEvent;

        public LoginBlockingView(IAuthenticationManager authenticationManager, IEventAggregator eventAggregator)
        {
            this.initializationResetEvent = new ManualResetEvent(false);

            this.authenticationManager = authenticationManager ?? throw new ArgumentNullException(nameof(authenticationManager));
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            // Subscribing before InitializeComponent is fine because Handle waits for display
            // first; OnHidingFromUser removes the subscription.
            this.eventAggregator.Subscribe<OnlineLoginCompletedEvent>(this);

            InitializeComponent();

            lblVersion.Text = String.Format(Silhouette.Connect.Properties.Resources.SilhouetteConnectVersion, AppVersion.VERSION + " (build " + AppVersion.BUILD + ")");
            ctlLoginInProgress.LoginMessage = Silhouette.Connect.Properties.Resources.LoginBlockingView_Message;
            ctlLoginInProgress.CancelButtonText = Silhouette.Connect.Properties.Resources.LogOffApplicationButtonLabel;
            ctlLoginInProgress.OpenBrowser += CtlLoginInProgress_OpenBrowser;
            ctlLoginInProgress.Cancel += CtlLoginInProgress_Logout;

            btnLogin.Text = Silhouette.Connect.Properties.Resources.LogOnApplicationButtonLabel;
            btnLogout.Text = Silhouette.Connect.Properties.Resources.LogOffApplicationButtonLabel;
            lblErrorMessage.Text = Silhouette.Connect.Properties.Resources.LoginBlockingView_GenericError;

            ShowControlGroup(ControlGroup.LoginProgress);

            this.CancelButton = null; // Disables the ESC key
        }

        /// <summary>
        /// Both btnLogout's Click and the progress control's Cancel run this handler. Switching to
        /// LoggingOut first disables both buttons, so no second logout can start while clean-up
        /// tasks are awaited.
        /// </summary>
        private async void CtlLoginInProgress_Logout(object sender, EventArgs e)
        {
            ShowControlGroup(ControlGroup.LoggingOut);

            var onlineLoginCancelledEvent = new OnlineLoginCancelledEvent();
            eventAggregator.Publish(onlineLoginCancelledEvent);
            // Listeners may add tasks to BlockingTasks during Publish; the code awaits only when
            // at least one was added.
            if (onlineLoginCancelledEvent.BlockingTasks.Any())
            {
                // NOTE: This can be used to allow code to perform its own clean up e.g. backups
                try
                {
                    await Task.WhenAll(onlineLoginCancelledEvent.BlockingTasks);
                }
                catch (Exception)
                {
                    // A failed clean-up task does not prevent logging off.
                }
            }
            
            // Logout runs whether the clean-up tasks succeeded or threw.
            this.authenticationManager.Logout();

            Shell.MoveToLoginView();
        }

        private void CtlLoginInProgress_OpenBrowser(object sender, EventArgs e)
        {
            this.authenticationManager.ReopenBrowser();
        }

        private async void BtnLogin_Click(object sender, EventArgs e)
        {
            ShowControlGroup(ControlGroup.LoginProgress);

            // The outcome is not read here; it arrives later through OnlineLoginCompletedEvent and
            // is handled in Handle.
            await authenticationManager.LoginAsync(CancellationToken.None);
        }

        protected override void OnDisplayedToUser()
        {
            // A ManualResetEvent stays signalled, so this releases a Handle call already waiting
            // and lets later calls pass at once.
            this.initializationResetEvent.Set();
            base.OnDisplayedToUser();
        }

        protected override void OnHidingFromUser()
        {
            eventAggregator.Unsubscribe<OnlineLoginCompletedEvent>(this);            
            base.OnHidingFromUser();
        }

        /// <summary>
        /// Takes the whole client area it is offered.
        /// </summary>
        public Size CalculateDesiredSize(Size maxClientArea)
        {
            return maxClientArea;
        }

        /// <summary>
        /// This may run off the UI thread, so all control and shell work is marshalled through
        /// BeginInvokeIfRequired.
        /// </summary>
        void IListener<OnlineLoginCompletedEvent>.Handle(OnlineLoginCompletedEvent receivedEvent)
        {
            // Wait for max of 10 seconds to allow LoginBlockingView to be fully initalized, else clean-up
            var result = this.initializationResetEvent.WaitOne(TimeSpan.FromSeconds(10));
            // If the view was not displayed within 10 seconds, the login is abandoned: the user is
            // logged out and sent to the login view.
            if (!result)
            {
                this.BeginInvokeIfRequired(new Action(() =>
                {
                    this.authenticationManager.Logout();

                    Shell.MoveToLoginView();
                }));
                return;
            }

            // If the event has been raised on a seperate thread, it will return the execution 
            // immediately to the caller
            this.BeginInvokeIfRequired(new Action(() =>
            {
                // On failure the buttons are shown enabled, together with the generic error label,
                // so the user can retry or log out.
                if (!receivedEvent.Success)
                {
                    ShowControlGroup(ControlGroup.LoginLogoutButton);
                    return;
                }

                Shell.MoveToPreviousView(0);
            }));
        }

        /// <summary>
        /// LoginProgress shows only the progress control. Both other groups show the buttons and
        /// error label, but the buttons are enabled only for LoginLogoutButton.
        /// </summary>
        private void ShowControlGroup(ControlGroup group)
        {
            if (group == ControlGroup.LoginProgress)
            {
                ctlLoginInProgress.Visible = true;

                btnLogin.Visible = false;
                btnLogout.Visible = false;
                lblErrorMessage.Visible = false;
            }
            else if (group == ControlGroup.LoginLogoutButton || group == ControlGroup.LoggingOut)
            {
                ctlLoginInProgress.Visible = false;

                btnLogin.Visible = true;
                btnLogout.Visible = true;
                lblErrorMessage.Visible = true;

                btnLogin.Enabled = (group == ControlGroup.LoginLogoutButton);
                btnLogout.Enabled = (group == ControlGroup.LoginLogoutButton);
            }
        }

        private enum ControlGroup
        {
            LoginProgress = 0,
            LoginLogoutButton,
            LoggingOut
        }
    }
}
