/*
 * Drives the sign-in screen: it shows the system identification and banner, runs an asynchronous
 * login with a timeout and user cancel, and acts on the result. A click on the login button checks
 * the SQL instance, then the login call runs while the state field drives which buttons and panels
 * the screen shows. Its result goes through a switch. Success makes sure the database is
 * initialised, runs backup and cleanup steps, and moves to the browser view. A sync-required
 * result runs a sync first, and failures show a message or exit the application. Each state change
 * goes through SetState, which redraws the whole screen from the state field.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using log4net;
using Silhouette.Connect.Authentication;
using Silhouette.Connect.Cef.Handlers;
using Silhouette.Connect.Configuration;
using Silhouette.Connect.Infrastructure.Logging;
using Silhouette.Connect.Services;
using Silhouette.Connect.Sync;
using Silhouette.Connect.Sync.Old;
using Silhouette.Connect.UI.Components;
using Silhouette.Connect.Properties;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared;
using Silhouette.Shared.Diagnostics;
using Silhouette.Shared.Security;
using AuthenticationManager = Silhouette.Connect.Authentication.AuthenticationManager;
using static System.String;

namespace Silhouette.Connect.UI.Views
{
    public class LoginView : ShellView
    {
        /// <summary>
        /// Seconds after which the login's cancellation source cancels on its own; a cancel from
        /// this timer ends in the TimedOut state rather than Ready.
        /// </summary>
        private const int LoginTimeoutSeconds = 130;
        private readonly IAuthenticationManager authenticationManager;
        private readonly IDatabaseBackupUtility databaseBackupUtility;
        private readonly IDirectoryManager directoryManager;
        private readonly IClinicalDataHelper clinicalDataHelper;
        private readonly IDatabaseInstanceManager databaseInstanceManager;
        private readonly IAboutAndHelpService aboutAndHelpService;
        private readonly ILoginAttemptLogger loginAttemptLogger;
        /// <summary>
        /// Non-null only while LoginAsync is running; the cancel handler uses a null-conditional
        /// call because a click can arrive after it has been disposed and cleared.
        /// </summary>
        private CancellationTokenSource loginCancellationTokenSource;
        /// <summary>
        /// Current screen state; change it only through SetState so the controls stay in step with
        /// it.
        /// </summary>
        private LoginViewState state;

        private IContainer components;
        private TableLayoutPanel tlpMainLayout;
        private Panel pnlHeader;
        private PictureBox pbGaltetecLogo;
        private PictureBox pbCustomerLogo;
        private Panel pnlFooter;
        private Label lblVersion;
        private Label lblCopyright;
        private TableLayoutPanel tlpBody;
        private NinePatchPanel pnlVerticalLine;
        private TableLayoutPanel tplNotifications;
        private Label lblInstanceIdentification;
        private TableLayoutPanel tlpLogin;
        private Panel pnlLoginControls;
        private LoginTimedOut ctlLoginTimedOut;
        private LoginInProgress ctlLoginProgress;
        private Panel pnlButtons;
        private NinePatchButton btnExit;
        private NinePatchButton btnLogin;
        private Label lblPleaseWait;
        private NinePatchPanel pnlSystemUsageInfo;
        private TableLayoutPanel tlpSystemUsageInfo;
        private Panel pnlLogoContainer;
        private PictureBox pbLogo;
        private LinkLabel lnkHelp;
        private TextBox txtLoginBanner;

        private static readonly ILog
            Log = LogManager.GetLogger(typeof(LoginView));

        public LoginView(
            IAuthenticationManager authenticationManager,
            IDatabaseBackupUtility databaseBackupUtility,
            IDirectoryManager directoryManager,
            IClinicalDataHelper clinicalDataHelper,
            IDatabaseInstanceManager databaseInstanceManager,
            IAboutAndHelpService aboutAndHelpService,
            ILoginAttemptLogger loginAttemptLogger)
        {
            this.authenticationManager = authenticationManager;
            this.databaseBackupUtility = databaseBackupUtility;
            this.directoryManager = directoryManager;
            this.clinicalDataHelper = clinicalDataHelper;
            this.databaseInstanceManager = databaseInstanceManager;
            this.aboutAndHelpService = aboutAndHelpService;
            this.loginAttemptLogger = loginAttemptLogger;

            InitializeComponent();

            lblPleaseWait.Text = Resources.PleaseWaitLabelText;
            ctlLoginTimedOut.Dock = DockStyle.Fill;
            btnExit.Text = Resources.ExitButtonLabel;
            btnLogin.Text = Resources.LogOnApplicationButtonLabel;
            lnkHelp.Text = Resources.LoginView_HelpLinkText;
            lblVersion.Text = string.Format(
                Resources.SilhouetteConnectVersion, "4.20 (build 28)");

            CancelButton = null;
        }

        /// <summary>
        /// Reads the configuration table only when the database is initialised. Otherwise, or when
        /// that read throws, the identification falls back to a segment of the sync URL if sync is
        /// enabled, and to the resource default if not. It runs on every state change, so the
        /// configuration is read again each time.
        /// </summary>
        private void ShowSystemUseNotification()
        {
            var instanceIdentification = Resources.DefaultSystemIdentification;

            var loginBannerText = Empty;

            if (DatabaseInitialiser.Initialised)
            {
                var configurationRepository = new ConfigurationRepository();
                try
                {
                    var configurations = configurationRepository.GetAll();

                    var productIdentification = configurations.FirstOrDefault(
                        (Silhouette.DataAccess.Domain.Configuration cfg) => (cfg.Name == "login-screen.product-identification"));
                    if (productIdentification != null)
                    {
                        instanceIdentification = productIdentification.Value;
                    }

                    var loginBanner = configurations.FirstOrDefault(
                        (Silhouette.DataAccess.Domain.Configuration cfg) => (cfg.Name == "login-screen.banner-text"));
                    if (loginBanner != null)
                    {
                        loginBannerText = loginBanner.Value;
                    }
                }
                catch (Exception exception)
                {
                    Log.Warn("An error occurred while retrieving Silhouette's configuration.", exception);
                    // If reading the configuration fails, the identification comes from the sync
                    // URL when sync is enabled, and the banner stays empty.
                    if (MachineSettings.Instance.SyncEnabled)
                    {
                        instanceIdentification = GetSystemIdFromSyncUrl();
                    }
                }
            }
            else if (MachineSettings.Instance.SyncEnabled)
            {
                instanceIdentification = GetSystemIdFromSyncUrl();
            }

            lblInstanceIdentification.Text = instanceIdentification;
            // A multiline TextBox breaks lines only on CRLF, so bare LF line ends in the stored
            // banner are widened.
            txtLoginBanner.Text = loginBannerText.Replace("\n", "\r\n");
        }

        /// <summary>
        /// Takes the second-to-last path segment. For a path of /x/site1/sync, Segments holds "/",
        /// "x/", "site1/" and "sync", so "site1/" is picked and trimmed to "site1".
        /// </summary>
        private string GetSystemIdFromSyncUrl()
        {
            var syncUri = new Uri(MachineSettings.Instance.SyncUrl);
            var systemId = syncUri.Segments[syncUri.Segments.Length - 2];
            return systemId.Trim('/');
        }

        public override bool CanBeLocked => false;
        public override bool RequiresExitConfirmation => false;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The camera controller is released while this screen is shown and set up again only after
        /// a successful login. The logo is reloaded each time, and the screen always starts in
        /// Ready.
        /// </summary>
        protected override void OnDisplayingToUser(object obj)
        {
            CameraControllerInstance.DisposeCameraControllerIfRequired();

            SetCustomerLogo();

            SetState(LoginViewState.Ready);
        }

        private void SetState(LoginViewState newState)
        {
            state = newState;
            UpdateUi();
        }

        /// <summary>
        /// Exit, Login and Help are enabled only in Ready and TimedOut, so they stay disabled while
        /// logging in, cancelling, syncing or upgrading the database.
        /// </summary>
        private void UpdateUi()
        {
            ShowSystemUseNotification();

            btnExit.Enabled = state == LoginViewState.Ready || state == LoginViewState.TimedOut;
            btnLogin.Enabled = state == LoginViewState.Ready || state == LoginViewState.TimedOut;
            lnkHelp.Enabled = state == LoginViewState.Ready || state == LoginViewState.TimedOut;

            lblPleaseWait.Visible = state == LoginViewState.UpgradingDatabase;
            ctlLoginProgress.Visible = state == LoginViewState.LoggingIn;
            ctlLoginTimedOut.Visible = state == LoginViewState.TimedOut;

            btnLogin.Text = state == LoginViewState.LoggingIn
                ? Resources.LoggingOnApplicationButtonLabel
                : Resources.LogOnApplicationButtonLabel;
        }

        private void SetCustomerLogo()
        {
            // The previous logo is disposed before it is replaced, so showing the screen again
            // does not leave old images behind.
            pbCustomerLogo.Image?.Dispose();
            pbCustomerLogo.Image = null;

            var customerLogo = directoryManager.GetCustomerLogoPath();
            if (File.Exists(customerLogo))
            {
                Image image;
                // The pixels are copied into a new bitmap so the file-backed one can be disposed
                // at once; a GDI+ bitmap loaded from a file keeps that file open while it lives.
                using (var source = new Bitmap(customerLogo))
                {
                    image = new Bitmap(source);
                }

                pbCustomerLogo.Image = image;
            }

            pbCustomerLogo.Visible = (pbCustomerLogo.Image != null);
        }

        private void CtlLoginProgressOnOpenBrowser(object sender, EventArgs e)
        {
            if (state == LoginViewState.LoggingIn)
            {
                authenticationManager.ReopenBrowser();
            }
        }

        /// <summary>
        /// The state moves to CancellingLogin before the cancel is sent. ProcessLoginResult then
        /// sees that the cancel came from the user and returns to Ready instead of showing the
        /// timed-out panel.
        /// </summary>
        private void CtlLoginProgressOnCancel(object sender, EventArgs e)
        {
            if (state == LoginViewState.LoggingIn)
            {
                SetState(LoginViewState.CancellingLogin);
                loginCancellationTokenSource?.Cancel();
            }
        }

        private void LnkHelp_LinkClicked(
            object sender, LinkLabelLinkClickedEventArgs e)
        {
            Shell.MoveToView(new AboutView(
                aboutAndHelpService,
                new BrowserRequestHandler(new ProcessProxy(), aboutAndHelpService)));
        }

        private void BtnExit_Click(object sender, EventArgs e)
        {
            Shell.ExitApplication();
        }

        /// <summary>
        /// The SQL instance is checked before any login starts; if it is not running, an error box
        /// is shown and the state is left unchanged.
        /// </summary>
        private async void BtnLogon_Click(object sender, EventArgs e)
        {
            if (!databaseInstanceManager.EnsureSqlInstanceIsRunning())
            {
                this.ErrorMessageBox(Resources.SqlEngineUnavailable, Resources.SilhouetteConnect);
                return;
            }

            await HandleLogonClick();
        }

        /// <summary>
        /// A cancel that surfaces as OperationCanceledException, whether from the timeout or from
        /// the user, is turned into the Cancelled result, so both reach the same branch of
        /// ProcessLoginResult.
        /// </summary>
        private async Task HandleLogonClick()
        {
            AuthenticationManager.LoginResult result;
            try
            {
                result = await LoginAsync();
            }
            catch (OperationCanceledException)
            {
                result = AuthenticationManager.LoginResult.Cancelled;
            }
            ProcessLoginResult(result);
        }

        private async Task<AuthenticationManager.LoginResult> LoginAsync()
        {
            try
            {
                loginCancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(LoginTimeoutSeconds));
                SetState(LoginViewState.LoggingIn);
                var result = await authenticationManager.LoginAsync(loginCancellationTokenSource.Token);

                // A token that is cancelled while the call still returns a non-success result is
                // reported as Cancelled, so a failure caused by the cancel is not shown as an
                // error.
                if ((result != AuthenticationManager.LoginResult.Success) && loginCancellationTokenSource.IsCancellationRequested)
                {
                    Log.WarnFormat("Login result was {0} but user has cancelled request.", result);
                    result = AuthenticationManager.LoginResult.Cancelled;
                }

                return result;
            }
            finally
            {
                // Disposing and clearing here, on success, failure or exception, turns a later
                // cancel click into a no-op.
                loginCancellationTokenSource.Dispose();
                loginCancellationTokenSource = null;
            }
        }

        /// <summary>
        /// Every path ends with SetState(Ready), except a timer-driven cancel, which ends in
        /// TimedOut. A sync-required result passes through SyncingDatabase first, which keeps the
        /// buttons disabled during the sync. Any enum value that is not listed throws.
        /// </summary>
        private void ProcessLoginResult(AuthenticationManager.LoginResult result)
        {
            var finalState = LoginViewState.Ready;

            switch (result)
            {
                case AuthenticationManager.LoginResult.Success:
                    ProcessSuccessfulLoginResult();
                    break;
                case AuthenticationManager.LoginResult.SilhouetteCentralNotReachable:
                case AuthenticationManager.LoginResult.SilhouetteTokenServiceNotReachable:
                case AuthenticationManager.LoginResult.Timeout:
                    ShowErrorMessage("SilhouetteCentral is currently unavailable. Please contact the system administrator.");

                    break;
                case AuthenticationManager.LoginResult.SyncRequired:
                    SetState(LoginViewState.SyncingDatabase);
                    ProcessSyncRequiredLoginResult();
                    break;
                case AuthenticationManager.LoginResult.Cancelled:
                    // The state is still LoggingIn only if the user did not press cancel, so the
                    // cancel came from the login timeout.
                    if (state == LoginViewState.LoggingIn)
                    {
                        finalState = LoginViewState.TimedOut;
                    }
                    break;
                case AuthenticationManager.LoginResult.Failed:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(result), result, null);
            }

            SetState(finalState);
        }

        /// <summary>
        /// If the sync does not succeed, the application exits rather than returning to the login
        /// screen.
        /// </summary>
        private void ProcessSyncRequiredLoginResult()
        {
            var syncCompleted = PerformDatabaseSyncRecovery();

            if (syncCompleted)
            {
                SilhouetteIdentity.Current.SetSilhouetteAuthorizationClaims();
                ProcessSuccessfulLoginResult();
            }
            else
            {
                Log.Info("PerformDatabaseSyncRecovery failed. Exiting application.");
                Shell.ExitApplication();
            }
        }

        /// <summary>
        /// Only when the database is usable does the code back up, clean up data, let the login
        /// attempt logger catch up, set up the camera and move to the browser view. Otherwise it
        /// warns the user and exits.
        /// </summary>
        private void ProcessSuccessfulLoginResult()
        {
            if (EnsureDatabaseInitialised())
            {
                databaseBackupUtility.PerformBackupIfRequired();
                CleanUpExportedSeriesData();
                CleanUpOldInstanceData();
                loginAttemptLogger.CatchUp();
                CameraControllerInstance.InitialiseCameraControllerIfRequired();
                Shell.MoveToView(new WebBrowserPage(aboutAndHelpService));
            }
            else
            {
                this.MessageBox(Resources.DatabaseUnusable, Resources.DatabaseError, MessageBoxIcon.Warning);
                Shell.ExitApplication();
            }
        }

        /// <summary>
        /// The result is read back from DatabaseInitialiser.Initialised, not from the call. An
        /// exception from initialisation is logged and swallowed, and it shows up only as false.
        /// </summary>
        private bool EnsureDatabaseInitialised()
        {
            if (!DatabaseInitialiser.Initialised)
            {
                Log.Warn("Database is not initialsed, but it should be.");
                var oldState = state;
                SetState(LoginViewState.UpgradingDatabase);
                // Initialisation runs synchronously on the UI thread, so the screen is repainted
                // first to show the please-wait label before the thread blocks.
                Refresh();
                try
                {
                    DatabaseUtilities.InitialiseDatabase();
                }
                catch (Exception exception)
                {
                    Log.Error("Error initialising database", exception);
                }
                finally
                {
                    // The earlier state is restored even if initialisation throws, so the screen
                    // does not stay on the please-wait label.
                    SetState(oldState);
                }
            }

            return (DatabaseInitialiser.Initialised);
        }

        private bool PerformDatabaseSyncRecovery()
        {
            var syncViewLauncher = new SyncViewLauncher(this);
            var result = syncViewLauncher.Sync(null, false);
            return (result == SyncStepResult.Succeeded);
        }

        private void ShowErrorMessage(string errorMessage)
        {
            Log.InfoFormat("Showing error message: '{0}'", errorMessage);
            this.ErrorMessageBox(errorMessage, Resources.UnableToLoginTitle);
        }

        /// <summary>
        /// Exported clinical data is cleaned up only when sync is disabled.
        /// </summary>
        private void CleanUpExportedSeriesData()
        {
            if (MachineSettings.Instance.SyncEnabled)
            {
                return;
            }

            clinicalDataHelper.CleanUpExportedClinicalData();
        }

        private void CleanUpOldInstanceData()
        {
            clinicalDataHelper.CleanUpOldInstanceData();
        }

        /// <summary>
        /// The main layout has four rows: a 106-pixel header with two logos, the body that fills
        /// the rest, a 70-pixel button row and a 50-pixel footer. The body is split 50% / 10 px /
        /// 50% into notifications on the left, a divider line, and the login panels on the right.
        /// </summary>
        private void InitializeComponent()
        {
            tlpMainLayout = new TableLayoutPanel();
            pnlHeader = new Panel();
            pbGaltetecLogo = new PictureBox();
            pbCustomerLogo = new PictureBox();
            tlpBody = new TableLayoutPanel();
            tplNotifications = new TableLayoutPanel();
            pnlLogoContainer = new Panel();
            pbLogo = new PictureBox();
            pnlSystemUsageInfo = new NinePatchPanel();
            tlpSystemUsageInfo = new TableLayoutPanel();
            lblInstanceIdentification = new Label();
            txtLoginBanner = new TextBox();
            lnkHelp = new LinkLabel();
            pnlVerticalLine = new NinePatchPanel();
            tlpLogin = new TableLayoutPanel();
            pnlLoginControls = new Panel();
            ctlLoginProgress = new LoginInProgress();
            ctlLoginTimedOut = new LoginTimedOut();
            pnlButtons = new Panel();
            lblPleaseWait = new Label();
            btnExit = new NinePatchButton();
            btnLogin = new NinePatchButton();
            pnlFooter = new Panel();
            lblCopyright = new Label();
            lblVersion = new Label();
            tlpMainLayout.SuspendLayout();
            pnlHeader.SuspendLayout();
            ((ISupportInitialize)pbGaltetecLogo).BeginInit();
            ((ISupportInitialize)pbCustomerLogo).BeginInit();
            tlpBody.SuspendLayout();
            tplNotifications.SuspendLayout();
            pnlLogoContainer.SuspendLayout();
            ((ISupportInitialize)pbLogo).BeginInit();
            pnlSystemUsageInfo.SuspendLayout();
            tlpSystemUsageInfo.SuspendLayout();
            tlpLogin.SuspendLayout();
            pnlLoginControls.SuspendLayout();
            pnlButtons.SuspendLayout();
            pnlFooter.SuspendLayout();
            SuspendLayout();
            //
            // tlpMainLayout
            //
            tlpMainLayout.ColumnCount = 1;
            tlpMainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tlpMainLayout.Controls.Add(pnlHeader, 0, 0);
            tlpMainLayout.Controls.Add(tlpBody, 0, 1);
            tlpMainLayout.Controls.Add(pnlButtons, 0, 2);
            tlpMainLayout.Controls.Add(pnlFooter, 0, 3);
            tlpMainLayout.Dock = DockStyle.Fill;
            tlpMainLayout.Location = new Point(0, 0);
            tlpMainLayout.Margin = new Padding(5, 4, 5, 4);
            tlpMainLayout.Name = "tlpMainLayout";
            tlpMainLayout.RowCount = 4;
            tlpMainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 106F));
            tlpMainLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tlpMainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 70F));
            tlpMainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            tlpMainLayout.Size = new Size(941, 862);
            tlpMainLayout.TabIndex = 0;
            //
            // pnlHeader
            //
            pnlHeader.BackColor = Color.Transparent;
            pnlHeader.Controls.Add(pbGaltetecLogo);
            pnlHeader.Controls.Add(pbCustomerLogo);
            pnlHeader.Dock = DockStyle.Fill;
            pnlHeader.Location = new Point(5, 4);
            pnlHeader.Margin = new Padding(5, 4, 5, 4);
            pnlHeader.Name = "pnlHeader";
            pnlHeader.Size = new Size(931, 98);
            pnlHeader.TabIndex = 2;
            //
            // pbGaltetecLogo
            //
            pbGaltetecLogo.Image = Resources.galtetec_medical_logo;
            pbGaltetecLogo.Location = new Point(0, 0);
            pbGaltetecLogo.Margin = new Padding(5, 4, 5, 4);
            pbGaltetecLogo.Name = "pbGaltetecLogo";
            pbGaltetecLogo.Padding = new Padding(17, 14, 0, 0);
            pbGaltetecLogo.Size = new Size(276, 98);
            pbGaltetecLogo.TabIndex = 3;
            pbGaltetecLogo.TabStop = false;
            //
            // pbCustomerLogo
            //
            pbCustomerLogo.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            pbCustomerLogo.Location = new Point(654, 0);
            pbCustomerLogo.Margin = new Padding(5, 4, 5, 4);
            pbCustomerLogo.Name = "pbCustomerLogo";
            pbCustomerLogo.Size = new Size(276, 98);
            pbCustomerLogo.SizeMode = PictureBoxSizeMode.Zoom;
            pbCustomerLogo.TabIndex = 1;
            pbCustomerLogo.TabStop = false;
            //
            // tlpBody
            //
            tlpBody.ColumnCount = 3;
            tlpBody.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tlpBody.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 10F));
            tlpBody.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tlpBody.Controls.Add(tplNotifications, 0, 0);
            tlpBody.Controls.Add(pnlVerticalLine, 1, 0);
            tlpBody.Controls.Add(tlpLogin, 2, 0);
            tlpBody.Dock = DockStyle.Fill;
            tlpBody.Location = new Point(5, 110);
            tlpBody.Margin = new Padding(5, 4, 5, 4);
            tlpBody.Name = "tlpBody";
            tlpBody.RowCount = 1;
            tlpBody.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tlpBody.Size = new Size(931, 628);
            tlpBody.TabIndex = 4;
            //
            // tplNotifications
            //
            tplNotifications.ColumnCount = 1;
            tplNotifications.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tplNotifications.Controls.Add(pnlLogoContainer, 0, 0);
            tplNotifications.Controls.Add(pnlSystemUsageInfo, 0, 1);
            tplNotifications.Controls.Add(lnkHelp, 0, 2);
            tplNotifications.Dock = DockStyle.Fill;
            tplNotifications.Location = new Point(5, 4);
            tplNotifications.Margin = new Padding(5, 4, 5, 4);
            tplNotifications.Name = "tplNotifications";
            tplNotifications.Padding = new Padding(10);
            tplNotifications.RowCount = 3;
            tplNotifications.RowStyles.Add(new RowStyle(SizeType.Absolute, 170F));
            tplNotifications.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tplNotifications.RowStyles.Add(new RowStyle());
            tplNotifications.Size = new Size(450, 620);
            tplNotifications.TabIndex = 4;
            //
            // pnlLogoContainer
            //
            pnlLogoContainer.Controls.Add(pbLogo);
            pnlLogoContainer.Dock = DockStyle.Fill;
            pnlLogoContainer.Location = new Point(13, 13);
            pnlLogoContainer.Name = "pnlLogoContainer";
            pnlLogoContainer.Size = new Size(424, 164);
            pnlLogoContainer.TabIndex = 20;
            //
            // pbLogo
            //
            pbLogo.Anchor = AnchorStyles.None;
            pbLogo.Image = Resources.SilhouetteConnect_Logo_with_long_tagline_2021;
            pbLogo.Location = new Point(18, 0);
            pbLogo.Margin = new Padding(20);
            pbLogo.MaximumSize = new Size(390, 130);
            pbLogo.Name = "pbLogo";
            pbLogo.Size = new Size(390, 130);
            pbLogo.SizeMode = PictureBoxSizeMode.Zoom;
            pbLogo.TabIndex = 18;
            pbLogo.TabStop = false;
            //
            // pnlSystemUsageInfo
            //
            pnlSystemUsageInfo.BackColor = Color.Transparent;
            pnlSystemUsageInfo.Controls.Add(tlpSystemUsageInfo);
            pnlSystemUsageInfo.Dock = DockStyle.Fill;
            pnlSystemUsageInfo.Location = new Point(10, 180);
            pnlSystemUsageInfo.Margin = new Padding(0);
            pnlSystemUsageInfo.Name = "pnlSystemUsageInfo";
            pnlSystemUsageInfo.Size = new Size(430, 387);
            pnlSystemUsageInfo.Style = PanelStyle.Rounded;
            pnlSystemUsageInfo.TabIndex = 19;
            //
            // tlpSystemUsageInfo
            //
            tlpSystemUsageInfo.ColumnCount = 1;
            tlpSystemUsageInfo.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tlpSystemUsageInfo.Controls.Add(lblInstanceIdentification, 0, 0);
            tlpSystemUsageInfo.Controls.Add(txtLoginBanner, 0, 1);
            tlpSystemUsageInfo.Dock = DockStyle.Fill;
            tlpSystemUsageInfo.Location = new Point(0, 0);
            tlpSystemUsageInfo.Margin = new Padding(0);
            tlpSystemUsageInfo.Name = "tlpSystemUsageInfo";
            tlpSystemUsageInfo.Padding = new Padding(0, 0, 0, 10);
            tlpSystemUsageInfo.RowCount = 2;
            tlpSystemUsageInfo.RowStyles.Add(new RowStyle(SizeType.Absolute, 55F));
            tlpSystemUsageInfo.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tlpSystemUsageInfo.Size = new Size(430, 387);
            tlpSystemUsageInfo.TabIndex = 19;
            //
            // lblInstanceIdentification
            //
            lblInstanceIdentification.AutoEllipsis = true;
            lblInstanceIdentification.BackColor = Color.Transparent;
            lblInstanceIdentification.Dock = DockStyle.Fill;
            lblInstanceIdentification.Font = new Font("Verdana", 16F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblInstanceIdentification.Location = new Point(5, 0);
            lblInstanceIdentification.Margin = new Padding(5, 0, 5, 0);
            lblInstanceIdentification.Name = "lblInstanceIdentification";
            lblInstanceIdentification.Size = new Size(420, 55);
            lblInstanceIdentification.TabIndex = 17;
            lblInstanceIdentification.Text = "(lblInstanceIdentification)";
            lblInstanceIdentification.TextAlign = ContentAlignment.MiddleCenter;
            //
            // txtLoginBanner
            //
            txtLoginBanner.BackColor = SystemColors.Control;
            txtLoginBanner.BorderStyle = BorderStyle.None;
            txtLoginBanner.Dock = DockStyle.Fill;
            txtLoginBanner.Location = new Point(3, 58);
            txtLoginBanner.Multiline = true;
            txtLoginBanner.Name = "txtLoginBanner";
            txtLoginBanner.ReadOnly = true;
            txtLoginBanner.ScrollBars = ScrollBars.Vertical;
            txtLoginBanner.Size = new Size(424, 316);
            txtLoginBanner.TabIndex = 0;
            txtLoginBanner.TabStop = false;
            txtLoginBanner.Text = "(txtLoginBanner)";
            //
            // lnkHelp
            //
            lnkHelp.AutoSize = true;
            lnkHelp.Dock = DockStyle.Fill;
            lnkHelp.Location = new Point(10, 587);
            lnkHelp.Margin = new Padding(0, 20, 0, 5);
            lnkHelp.Name = "lnkHelp";
            lnkHelp.Size = new Size(430, 18);
            lnkHelp.TabIndex = 19;
            lnkHelp.TabStop = true;
            lnkHelp.Text = "(lnkHelp)";
            lnkHelp.TextAlign = ContentAlignment.MiddleCenter;
            lnkHelp.LinkClicked += LnkHelp_LinkClicked;
            //
            // pnlVerticalLine
            //
            pnlVerticalLine.Dock = DockStyle.Left;
            pnlVerticalLine.Location = new Point(460, 0);
            pnlVerticalLine.Margin = new Padding(0);
            pnlVerticalLine.Name = "pnlVerticalLine";
            pnlVerticalLine.Size = new Size(3, 628);
            pnlVerticalLine.Style = PanelStyle.VerticalLeft;
            pnlVerticalLine.TabIndex = 1;
            //
            // tlpLogin
            //
            tlpLogin.ColumnCount = 1;
            tlpLogin.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tlpLogin.Controls.Add(pnlLoginControls, 0, 1);
            tlpLogin.Dock = DockStyle.Fill;
            tlpLogin.Location = new Point(475, 5);
            tlpLogin.Margin = new Padding(5);
            tlpLogin.Name = "tlpLogin";
            tlpLogin.Padding = new Padding(10);
            tlpLogin.RowCount = 2;
            tlpLogin.RowStyles.Add(new RowStyle(SizeType.Absolute, 170F));
            tlpLogin.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tlpLogin.Size = new Size(451, 618);
            tlpLogin.TabIndex = 5;
            //
            // pnlLoginControls
            //
            pnlLoginControls.Controls.Add(ctlLoginProgress);
            pnlLoginControls.Controls.Add(ctlLoginTimedOut);
            pnlLoginControls.Dock = DockStyle.Top;
            pnlLoginControls.Location = new Point(20, 190);
            pnlLoginControls.Margin = new Padding(10);
            pnlLoginControls.Name = "pnlLoginControls";
            pnlLoginControls.Size = new Size(411, 408);
            pnlLoginControls.TabIndex = 1;
            //
            // ctlLoginProgress
            //
            ctlLoginProgress.Dock = DockStyle.Top;
            ctlLoginProgress.Font = new Font("Verdana", 11F);
            ctlLoginProgress.Location = new Point(0, 0);
            ctlLoginProgress.Margin = new Padding(7, 6, 7, 6);
            ctlLoginProgress.Name = "ctlLoginProgress";
            ctlLoginProgress.Size = new Size(411, 172);
            ctlLoginProgress.TabIndex = 0;
            ctlLoginProgress.Visible = false;
            ctlLoginProgress.Cancel += CtlLoginProgressOnCancel;
            ctlLoginProgress.OpenBrowser += CtlLoginProgressOnOpenBrowser;
            //
            // ctlLoginTimedOut
            //
            ctlLoginTimedOut.Dock = DockStyle.Bottom;
            ctlLoginTimedOut.Font = new Font("Verdana", 11.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            ctlLoginTimedOut.Location = new Point(0, 200);
            ctlLoginTimedOut.Margin = new Padding(7, 6, 7, 6);
            ctlLoginTimedOut.Name = "ctlLoginTimedOut";
            ctlLoginTimedOut.Size = new Size(411, 208);
            ctlLoginTimedOut.TabIndex = 1;
            ctlLoginTimedOut.Visible = false;
            //
            // pnlButtons
            //
            pnlButtons.Controls.Add(lblPleaseWait);
            pnlButtons.Controls.Add(btnExit);
            pnlButtons.Controls.Add(btnLogin);
            pnlButtons.Dock = DockStyle.Fill;
            pnlButtons.Location = new Point(5, 746);
            pnlButtons.Margin = new Padding(5, 4, 5, 4);
            pnlButtons.Name = "pnlButtons";
            pnlButtons.Size = new Size(931, 62);
            pnlButtons.TabIndex = 5;
            //
            // lblPleaseWait
            //
            lblPleaseWait.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lblPleaseWait.Location = new Point(201, 5);
            lblPleaseWait.Margin = new Padding(0);
            lblPleaseWait.Name = "lblPleaseWait";
            lblPleaseWait.Size = new Size(527, 56);
            lblPleaseWait.TabIndex = 8;
            lblPleaseWait.Text = "(lblPleaseWait)";
            lblPleaseWait.TextAlign = ContentAlignment.MiddleCenter;
            lblPleaseWait.Visible = false;
            //
            // btnExit
            //
            btnExit.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnExit.DisabledImage = Resources.icon_exit_small_disabled;
            btnExit.Image = Resources.icon_exit_small;
            btnExit.ImageAlign = ContentAlignment.MiddleLeft;
            btnExit.Location = new Point(0, 5);
            btnExit.Margin = new Padding(33, 28, 33, 28);
            btnExit.Name = "btnExit";
            btnExit.Padding = new Padding(20, 17, 20, 17);
            btnExit.PaddingImageTextSpacing = 8;
            btnExit.RepeatInterval = 128;
            btnExit.Selected = false;
            btnExit.Size = new Size(197, 56);
            btnExit.Style = ButtonStyle.Grey;
            btnExit.TabIndex = 7;
            btnExit.Text = "(btnExit)";
            btnExit.TextAlign = ContentAlignment.MiddleLeft;
            btnExit.UseVisualStyleBackColor = true;
            btnExit.Click += BtnExit_Click;
            //
            // btnLogin
            //
            btnLogin.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnLogin.DisabledImage = Resources.icon_logon_large_disabled;
            btnLogin.Image = Resources.icon_logon_large;
            btnLogin.ImageAlign = ContentAlignment.MiddleLeft;
            btnLogin.Location = new Point(733, 5);
            btnLogin.Margin = new Padding(33, 28, 33, 28);
            btnLogin.Name = "btnLogin";
            btnLogin.Padding = new Padding(20, 17, 20, 17);
            btnLogin.PaddingImageTextSpacing = 8;
            btnLogin.RepeatInterval = 128;
            btnLogin.Selected = false;
            btnLogin.Size = new Size(197, 56);
            btnLogin.Style = ButtonStyle.Blue;
            btnLogin.TabIndex = 6;
            btnLogin.Tag = "";
            btnLogin.Text = "(btnLogin)";
            btnLogin.TextAlign = ContentAlignment.MiddleLeft;
            btnLogin.TextImageRelation = TextImageRelation.ImageBeforeText;
            btnLogin.UseVisualStyleBackColor = true;
            btnLogin.Click += BtnLogon_Click;
            //
            // pnlFooter
            //
            pnlFooter.BackColor = Color.FromArgb(238, 238, 238);
            pnlFooter.Controls.Add(lblCopyright);
            pnlFooter.Controls.Add(lblVersion);
            pnlFooter.Dock = DockStyle.Fill;
            pnlFooter.Font = new Font("Verdana", 11.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            pnlFooter.Location = new Point(5, 816);
            pnlFooter.Margin = new Padding(5, 4, 5, 4);
            pnlFooter.Name = "pnlFooter";
            pnlFooter.Size = new Size(931, 42);
            pnlFooter.TabIndex = 3;
            //
            // lblCopyright
            //
            lblCopyright.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            lblCopyright.AutoSize = true;
            lblCopyright.Font = new Font("Arial", 11.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblCopyright.ForeColor = Color.FromArgb(119, 119, 119);
            lblCopyright.Location = new Point(5, 12);
            lblCopyright.Margin = new Padding(5, 0, 5, 0);
            lblCopyright.Name = "lblCopyright";
            lblCopyright.Size = new Size(173, 17);
            lblCopyright.TabIndex = 2;
            lblCopyright.Text = "© GALTETEC Medical Limited";
            lblCopyright.TextAlign = ContentAlignment.MiddleLeft;
            //
            // lblVersion
            //
            lblVersion.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            lblVersion.Font = new Font("Arial", 11.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblVersion.ForeColor = Color.FromArgb(119, 119, 119);
            lblVersion.Location = new Point(221, 12);
            lblVersion.Margin = new Padding(5, 0, 5, 0);
            lblVersion.Name = "lblVersion";
            lblVersion.Size = new Size(703, 18);
            lblVersion.TabIndex = 3;
            lblVersion.Text = "(lblVersion)";
            lblVersion.TextAlign = ContentAlignment.MiddleRight;
            //
            // LoginView
            //
            AutoScaleDimensions = new SizeF(10F, 18F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tlpMainLayout);
            Font = new Font("Verdana", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            Margin = new Padding(5, 4, 5, 4);
            Name = "LoginView";
            Size = new Size(941, 862);
            tlpMainLayout.ResumeLayout(false);
            pnlHeader.ResumeLayout(false);
            ((ISupportInitialize)pbGaltetecLogo).EndInit();
            ((ISupportInitialize)pbCustomerLogo).EndInit();
            tlpBody.ResumeLayout(false);
            tplNotifications.ResumeLayout(false);
            tplNotifications.PerformLayout();
            pnlLogoContainer.ResumeLayout(false);
            ((ISupportInitialize)pbLogo).EndInit();
            pnlSystemUsageInfo.ResumeLayout(false);
            tlpSystemUsageInfo.ResumeLayout(false);
            tlpSystemUsageInfo.PerformLayout();
            tlpLogin.ResumeLayout(false);
            pnlLoginControls.ResumeLayout(false);
            pnlButtons.ResumeLayout(false);
            pnlFooter.ResumeLayout(false);
            pnlFooter.PerformLayout();
            ResumeLayout(false);
        }

        /// <summary>
        /// Only Ready and TimedOut enable the buttons. LoggingIn shows the progress panel,
        /// UpgradingDatabase shows the please-wait label and TimedOut shows the timed-out panel.
        /// SyncingDatabase and CancellingLogin only keep input disabled.
        /// </summary>
        private enum LoginViewState
        {
            Ready,
            LoggingIn,
            UpgradingDatabase,
            SyncingDatabase,
            CancellingLogin,
            TimedOut
        }
    }
}
