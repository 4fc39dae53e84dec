/*
 * A two-list screen where the user moves patients between the local device and the central server
 * before starting a sync. On display it loads local patients from the database, then searches the
 * central service on a background thread and fills the right-hand list on the UI thread, leaving
 * out entries already listed locally. Each move updates pins and the patientsFromCentralToConnect
 * id list, which the Sync button hands to SyncViewLauncher. An inactivity timer, restarted by
 * IdleDetector on user input, opens a full-screen hide lightbox. The isHiddenByPatternHidding flag
 * makes the hide and display callbacks skip disposal and reloading around that lightbox.
 */
using Silhouette.Common.EventAggregation;
using Silhouette.Common.Threading;
using Silhouette.Connect.Authentication;
using Silhouette.Connect.Infrastructure;
using Silhouette.Connect.UI.Components;
using Silhouette.Connect.Sync;
using Silhouette.Connect.Sync.Old;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Security;
using Silhouette.Synchronisation;
using Silhouette.Synchronisation.DataTypes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Silhouette.Connect.UI.Views
{
    using Configuration = Silhouette.DataAccess.Domain.Configuration;

	/// <summary>
	/// UI to select patients ready to be synced between Silhouette Connect &lt;--&gt; Central
	/// </summary>
	/// <seealso cref="Silhouette.Connect.UI.Views.ShellView" />
	/// <seealso cref="Silhouette.Common.Threading.IAsyncProcessHost" />
	public class PatientManagementView : ShellView, IAsyncProcessHost, IListener<OnlineLoginCancelledEvent>
	{
		/// <summary>
		/// Used to subscribe while the view is displayed and to unsubscribe on hide; the
		/// OnlineLoginCancelledEvent it delivers cancels the shared token.
		/// </summary>
		private readonly IEventAggregator eventAggregator;
		/// <summary>
		/// Wraps the central list control; it runs the central search in the background, its
		/// IsRunning state gates the transfer buttons, and it is exposed as the host's progress
		/// monitor.
		/// </summary>
		private readonly ProgressControl progressControl;
		/// <summary>
		/// Text shown on the hide screen; it comes from configuration or falls back to the resource
		/// default.
		/// </summary>
		private readonly string instanceIdentification;
		/// <summary>
		/// Registered as an application message filter only while the view is displayed, so input
		/// elsewhere does not restart the timer.
		/// </summary>
		private readonly IdleDetector idleDetector;
		/// <summary>
		/// Set by every move between lists and cleared once the central list has loaded; when true,
		/// the Cancel button asks for confirmation.
		/// </summary>
		private bool hasUnsavedChanges;
		/// <summary>
		/// Shared by the central search, the Cancel button and login-cancel events; it is recreated
		/// on each normal display and disposed on each normal hide.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource;
		/// <summary>
		/// True only while the hide lightbox covers the view; the display callback clears it at its
		/// end.
		/// </summary>
		private bool isHiddenByPatternHidding;

		private IContainer components;
		private NinePatchButton btnBack;
		private NinePatchButton btnSync;
		private PatientFilterControl pfOnThisDevice;
		private PatientFilterControl pfOnSilhouetteCentral;
		private Label label1;
		private Label label2;
		private TableLayoutPanel tableLayoutPanel1;
		private Panel panel1;
		private NinePatchButton btnAddSelected;
		private NinePatchButton btnCentralSelectAll;
		private NinePatchButton btnCentralDeselectAll;
		private NinePatchButton btnDeviceSelectAll;
		private NinePatchButton btnDeviceDeselectAll;
		private NinePatchButton btnRemoveSelected;
		private Panel panel2;
		private Panel panel3;
		private System.Windows.Forms.Timer tmrInactivityTracker;
		private TableLayoutPanel tableLayoutPanel2;
		private TableLayoutPanel tableLayoutPanel3;

		/// <summary>
		/// Ids of patients moved from the central list to the device list in this session and not
		/// yet moved back.
		/// </summary>
		private List<Guid> patientsFromCentralToConnect = new List<Guid>();

		/// <summary>
		/// Initializes a new instance of the <see cref="PatientManagementView"/> class.
		/// </summary>
		/// <param name="eventAggregator">The event aggregator.</param>
		/// <exception cref="ArgumentNullException">eventAggregator</exception>
		public PatientManagementView(IEventAggregator eventAggregator)
		{
			// Fails fast, because the hide and display callbacks use the aggregator without
			// checking it.
			if (eventAggregator == null) throw new ArgumentNullException(nameof(eventAggregator));

			this.eventAggregator = eventAggregator;

			// Must run before ProgressControl is built, since that wraps pfOnSilhouetteCentral,
			// which is created here.
			InitializeComponent();

			progressControl = new ProgressControl(pfOnSilhouetteCentral);

			(string, int) config = GetConfiguration();

			instanceIdentification = config.Item1;
			// Converts minutes to milliseconds; the default of 10 gives 10 * 60 * 1000 = 600000.
			tmrInactivityTracker.Interval = config.Item2 * 60 * 1000;

			idleDetector = new IdleDetector(); //component to detect mouse movements and keyboard inputs from User
			idleDetector.UserInteraction += ResetIdleHandler; //event bubbling from IdleDetector --> Current Screen to reset inactivity tracker
		}

		/// <summary>
		/// Runs on a background thread through progressControl. If the user lacks the
		/// manage-patients right, or the search returns null, it shows a message and leaves the
		/// view; otherwise it fills the central list on the UI thread.
		/// </summary>
		private async Task PopulateSilhouetteCentralUserList()
		{
			IShell shell = this.GetShell();

			if (!ClaimsPrincipal.Current.HasRights(ProductRights.CanManagePatients))
			{
				this.MessageBox(Properties.Resources.InsufficientManagePatientsRights, Properties.Resources.MessageBoxTitleError, MessageBoxIcon.Error);
				MoveToPreviousView();
				return;
			}

			IPatientSearch patientSearchService = shell.GetService<IPatientSearch>();

			// Searches with an empty prefix, passes the ids of every patient currently on the
			// device list, and uses the shared token so Cancel or a login cancel can stop it.
			SearchPrefixResponseMessage response = await patientSearchService.Search(progressControl, string.Empty, pfOnThisDevice.Patients.Select(x => x.Id).ToArray(), cancellationTokenSource.Token);

			SearchPrefixResponseMessage responseMessage = response;
			if (responseMessage == null)
			{
				this.MessageBox(Properties.Resources.ManagePatientsRetrievePatientsErrorMessage, Properties.Resources.ManagePatientsRetrievePatientsErrorTitle, MessageBoxIcon.Warning);
				MoveToPreviousView();
				return;
			}

			// UI controls may only be touched on their own thread, so the list update is posted
			// there without waiting.
			pfOnSilhouetteCentral.BeginInvoke(new Action(() =>
			{
				UpdateTransferButtons();

				List<PatientDetailsEx> patientsToDisplay = new List<PatientDetailsEx>();
				foreach (PatientDetails patientDetails in responseMessage.PatientList)
				{
					PatientDetailsEx patientDetailsEx = new PatientDetailsEx(patientDetails, ClaimsPrincipal.Current.HasRights(ProductRights.CanManagePatients));
					// Skips any entry that the device list already contains, according to
					// PatientDetailsEx equality.
					if (!pfOnThisDevice.Patients.Contains(patientDetailsEx))
					{
						patientsToDisplay.Add(patientDetailsEx);
					}
				}

				pfOnSilhouetteCentral.Patients = patientsToDisplay.ToArray();

				btnCentralDeselectAll.Enabled = true;
				btnCentralSelectAll.Enabled = true;
				// A freshly loaded list counts as clean, so Cancel leaves without a prompt until
				// the user moves a patient.
				hasUnsavedChanges = false;
				UpdateTransferButtons();
				// Sync stays disabled from the start of each display until this point.
				btnSync.Enabled = true;
			}));


		}



		/// <summary>
		/// Called when this view is being hidden from the user, usually because another view is about to be displayed.
		/// </summary>
		protected override void OnHidingFromUser()
		{
			eventAggregator.Unsubscribe<OnlineLoginCancelledEvent>(this);
			// Pairs with AddMessageFilter at the end of OnDisplayingToUser, so the detector stops
			// seeing input while the view is hidden.
			Application.RemoveMessageFilter(idleDetector);
			StopIdleTracking();

			// Don't dispose CTS if we are hiding by eg. Pattern Hiding, the CTS is disposed appropriately in this class only.
			if (!isHiddenByPatternHidding)
			{
				cancellationTokenSource?.Dispose();

				// This triggers the hiding animation, don't call it until you're done using CancellationTokenSource,
				// as it triggers OnHidingFromUser in the derived class.

				base.OnHidingFromUser();
				WebBrowserPage.HtmlPage.Relaod();
			}
		}

		/// <summary>
		/// Called when this view is being displayed to the user.
		/// </summary>
		/// <param name="obj">The object passed by the previous view.</param>
		protected override void OnDisplayingToUser(object obj)
		{
			// Make sure the current principal has everything passed to background threads
			System.Threading.Thread.CurrentPrincipal = SilhouetteIdentity.Current;
			// Subscribed on every display, including a return from the hide lightbox, to match the
			// unconditional unsubscribe on hide.
			eventAggregator.Subscribe<OnlineLoginCancelledEvent>(this);

			// Don't reload data when coming back from Pattern Hiding  
			if (!isHiddenByPatternHidding)
			{
				// Replaces the token from the previous display; a token cancelled there would
				// otherwise stop the new search at once.
				cancellationTokenSource?.Dispose();
				cancellationTokenSource = new CancellationTokenSource();

				btnSync.Enabled = false;

				// Get local patient list
				pfOnThisDevice.Patients = FindLocalPatients();

				// Get Silhouette Central patient list
				progressControl.ExecuteProcessOnBackgroundThreadSync(() => PopulateSilhouetteCentralUserList().Wait());				
			}
			// Cleared only after the check above, so that a return from the lightbox skips
			// reloading and the next normal display reloads again.
			isHiddenByPatternHidding = false;

			StartIdleTracking();
			btnSync.Focus();
			
			// Added last, after the timer has restarted, so that input resets a running timer.
			Application.AddMessageFilter(idleDetector);
		}

		/// <summary>
		/// Gets a value indicating whether or not the view is in a dirty state and should not be navigated away from without confirmation from the user.
		/// </summary>
		public override bool HasUnsavedChanges => hasUnsavedChanges;

		private void UpdateTransferButtons()
		{
			// thread principal for Update
			Thread.CurrentPrincipal = SilhouetteIdentity.Current;

			// The buttons are enabled only when no background process is running and at least one
			// patient is checked in the source list.
			btnAddSelected.Enabled = !progressControl.IsRunning && pfOnSilhouetteCentral.CheckedPatientCount > 0;
			btnRemoveSelected.Enabled = !progressControl.IsRunning && pfOnThisDevice.CheckedPatientCount > 0;
		}

		private PatientDetailsEx[] FindLocalPatients()
		{
			Thread.CurrentPrincipal = SilhouetteIdentity.Current;

			List<PatientDetailsEx> patientList = new List<PatientDetailsEx>();

			// A unit id to name map, built once and handed to each PatientDetailsEx rather than
			// queried per patient.
			Dictionary<Guid, string> unitNames = Unit.Select()
				.ToDictionary(x => x.id, x => x.name);

			foreach (Patient_rowdata patientData in Patient.SelectAllVisibleToCurrentUser())
			{
				Patient patient = Patient.Load(patientData);
				PatientDetailsEx patientDetails = new PatientDetailsEx(patient, unitNames, ClaimsPrincipal.Current.HasRights(ProductRights.CanManagePatients));
				patientList.Add(patientDetails);
			}

			return patientList.ToArray();
		}

		/// <summary>
		/// Gets the configuration for business name and inactivity timeout duration for showing Pattern Hiding screen.
		/// </summary>
		/// <returns></returns>
		private (string instanceIdentification, int timeout) GetConfiguration()
		{
			// Defaults used when a key is missing, its value is unparsable, or reading fails.
			string instanceIdentification = Properties.Resources.DefaultSystemIdentification;
			int timeout = 10;

			ConfigurationRepository configurationRepository = new ConfigurationRepository();

			try
			{
				var configList = configurationRepository.GetAll();

				// Looks up keys by exact name, and the first match wins if a name occurs more than
				// once.
				Configuration instanceIdentificationConfig = configList.FirstOrDefault(cfg => cfg.Name == "login-screen.product-identification");
				if (instanceIdentificationConfig != null)
				{
					instanceIdentification = instanceIdentificationConfig.Value;
				}

				Configuration timeoutConfig = configList.FirstOrDefault(cfg => cfg.Name == "pattern-hiding.timeout-minutes");
				// A value such as "abc" fails TryParse and keeps the 10-minute default.
				if (timeoutConfig != null && int.TryParse(timeoutConfig.Value, out int parsedTimeout))
				{
					timeout = parsedTimeout;
				}
			}
			catch (Exception ex)
			{
				// Errors are logged but not raised; any value read before the failure is kept.
				Log.Warn("An error occurred while retrieving Silhouette's configuration for Pattern Hiding screen.", ex);
			}

			return (instanceIdentification, timeout);
		}

		/// <summary>
		/// Changes the view to show the pattern hide screen.
		/// </summary>
		private void ShowPatternHidingScreen()
		{
			// Stop Idle tracking, UI should remain unchanged while showing Pattern Hide screen
			StopIdleTracking();

			// Don't dispose CTS and progressControl, call wait and retrieve patients when back from Pattern Hiding 
			isHiddenByPatternHidding = true;

			ApplicationHideView applicationHideView = new ApplicationHideView(instanceIdentification);
			this.GetShell().ShowLightbox<bool>(applicationHideView, LightboxStyle.FullScreen);

			// resume Idle tracking when returning from Pattern Hide screen, if this doesn't stop it will immediately go to Pattern hide screen.
			StartIdleTracking();
		}
		/// <summary>
		/// Start Idle Tracking timer
		/// </summary>
		private void StartIdleTracking() => tmrInactivityTracker.Start();
		/// <summary>
		/// Stop Idle Tracking timer
		/// </summary>
		private void StopIdleTracking() => tmrInactivityTracker.Stop();

		private void BtnBack_Click(object sender, EventArgs e)
		{
			// A confirmation is needed only after a move; the timer is paused so the lightbox
			// cannot open over the prompt.
			if (HasUnsavedChanges)
			{
				StopIdleTracking();  // Pause Idle Tracking when prompting for confirmation

				bool result = this.QuestionPromptMessageBox(Properties.Resources.PatientManagementUnsavedChanges,	// "You have unsaved changes. Leaving this screen will revert them."
															Properties.Resources.CancelPatientManagement,	// "Cancel Patient Management?"
															Properties.Resources.Yes,						// "Yes"
															Properties.Resources.No);                       // "No"

				if (!result)
				{
					StartIdleTracking();	// No => Resume Idle Tracking
					return;
				}
			}

			// Stops any central search still running before leaving the view.
			cancellationTokenSource.Cancel();

			Shell.MoveToPreviousView();
		}

		private void BtnSync_Click(object sender, EventArgs e)
		{
			SyncViewLauncher syncLauncher = new SyncViewLauncher(this);
			// Passes a copy of the collected central ids to the sync.
			SyncStepResult syncResult = syncLauncher.Sync(patientsFromCentralToConnect.ToArray(), true);
			// Success returns to the previous view, a missing database exits the app and a bad
			// login goes to the login view; the listed failure results keep the user on this
			// screen.
			switch (syncResult)
			{
				case SyncStepResult.Succeeded:
					Shell.MoveToPreviousView();
					break;
				case SyncStepResult.DatabaseMissingRestartRequired:
					Shell.ExitApplication();
					break;
				case SyncStepResult.IncorrectLogin:
					Shell.MoveToLoginView();
					break;
				default:
					// Reached only by a result value that none of the cases name.
					throw new ArgumentOutOfRangeException();
				// ReSharper disable RedundantCaseLabel
				case SyncStepResult.Unsuccessful:
				case SyncStepResult.UserCanceled:
				case SyncStepResult.UpgradeRequired:
				case SyncStepResult.UpgradeRequiredButNotPossible:
				case SyncStepResult.DownloadDatabaseFailed:
				case SyncStepResult.AccountDisabled:
				case SyncStepResult.UserDoesNotHaveSyncPermission:
				case SyncStepResult.SilhouetteCentralUnlicensed:
				case SyncStepResult.SilhouetteCentralUnreachable:
				case SyncStepResult.GenericError:
				case SyncStepResult.RetryDataMissing:
					// ReSharper restore RedundantCaseLabel
					break;
			}
		}

		private void BtnAddSelected_Click(object sender, EventArgs e)
		{
			MovePatientsBetweenLists(pfOnSilhouetteCentral.CheckedPatients, pfOnSilhouetteCentral, pfOnThisDevice);
		}

		private void BtnRemoveSelected_Click(object sender, EventArgs e)
		{
			MovePatientsBetweenLists(pfOnThisDevice.CheckedPatients, pfOnThisDevice, pfOnSilhouetteCentral);
		}

		/// <summary>
		/// Pins are toggled before either list changes, because TogglePinForPatients checks
		/// membership of the device list as it was before the move. Union and Except rely on
		/// PatientDetailsEx equality, and both lists are unchecked and reloaded.
		/// </summary>
		private void MovePatientsBetweenLists(IEnumerable<PatientDetailsEx> patients, PatientFilterControl from, PatientFilterControl to)
		{
			this.TogglePinForPatients(patients, from == pfOnSilhouetteCentral);
			to.Patients = to.Patients.Union(patients).ToArray();
			to.UncheckAllPatients();
			to.ReloadList();
			from.Patients = from.Patients.Except(patients).ToArray();
			from.UncheckAllPatients();
			from.ReloadList();
			hasUnsavedChanges = true;
		}

		private void TogglePinForPatients(IEnumerable<PatientDetailsEx> patients, bool centralToConnect)
		{
			PatientShortlistCriteriaRepository patientShortlistCriteriaRepository = new PatientShortlistCriteriaRepository();
			var staffUserId = ClaimsPrincipal.Current.GetStaffUserId();
			// When there is no staff user id, the method returns before recording anything, so
			// patientsFromCentralToConnect is left unchanged for this move.
			if (staffUserId == null)
			{
				// user logged as storeadmin which can not have a staffUserId
				return;
			}

			foreach (var patient in patients)
			{
				// A patient not yet on the device list has come from central: its id is recorded
				// and no pin is toggled.
				if (!pfOnThisDevice.Patients.Select(p => p.Id).Contains(patient.Id))
				{
					patientsFromCentralToConnect.Add(patient.Id);
					continue;
				}

				// Moving a device patient to central undoes an earlier record; Remove drops one
				// occurrence and does nothing if the id is absent.
				if (!centralToConnect)
				{
					patientsFromCentralToConnect.Remove(patient.Id);
				}
				// Central to device pins the patient for the staff user, and device to central
				// passes false.
				patientShortlistCriteriaRepository.TogglePin(staffUserId.Value, patient.Id, centralToConnect);
			}
		}

		private void BtnDeviceSelectAll_Click(object sender, EventArgs e)
		{
			pfOnThisDevice.CheckAllPatients();
		}

		private void BtnDeviceDeselectAll_Click(object sender, EventArgs e)
		{
			pfOnThisDevice.UncheckAllPatients();
		}

		private void BtnCentralSelectAll_Click(object sender, EventArgs e)
		{
			pfOnSilhouetteCentral.CheckAllPatients();
		}

		private void BtnCentralDeselectAll_Click(object sender, EventArgs e)
		{
			pfOnSilhouetteCentral.UncheckAllPatients();
		}

		private void PfOnSilhouetteCentral_PatientSelectionChanged(object sender, PatientEventArgs e)
		{
			UpdateTransferButtons();
		}

		private void PfOnThisDevice_PatientSelectionChanged(object sender, PatientEventArgs e)
		{
			UpdateTransferButtons();
		}

		/// <summary>
		/// Handle Tick event of Inactivity tracker. 
		/// Shows Pattern Hiding screen when Tick event happens, the code assumes that Idle tracking timer is stopped when showing Pattern Hiding screen.
		/// </summary>
		private void TmrInactivityTracker_Tick(object sender, EventArgs e)
		{
			// The timer fires once after a full interval with no user input, since
			// ResetIdleHandler restarts it on every input.
			ShowPatternHidingScreen();
		}

		/// <summary>
		/// Handle IdleDetector's UserInteraction event. To reset inactivity timer after Pattern Hide screen to make sure that it is not immediately shown once returning from Pattern Hide screen
		/// </summary>
		private void ResetIdleHandler(object sender, EventArgs e)
		{
			// Restarts the timer only if it is running, so input during the lightbox or the Cancel
			// prompt, while the timer is stopped, does not start it.
			if (tmrInactivityTracker.Enabled)
			{
				tmrInactivityTracker.Stop();
				tmrInactivityTracker.Start();
			}
		}

		// This implementation is ok because we are using it to wrap progressControl. 
		IAsyncProcessProgressMonitor IAsyncProcessHost.ProgressMonitor => progressControl;

		private void MoveToPreviousView()
		{
			if (InvokeRequired)
			{
				// Called from the background search, so the view change is marshalled to the UI
				// thread and waits there.
				Invoke(new Action(() => MoveToPreviousView()));
				return;
			}

			// stop and go back to the previous view
			Shell.MoveToPreviousView();
		}

		void IListener<OnlineLoginCancelledEvent>.Handle(OnlineLoginCancelledEvent receivedEvent)
		{
			// Cancels the central search if one is in progress; the null check covers an event
			// before the first display.
			cancellationTokenSource?.Cancel();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// The components container owns the inactivity timer, so this also disposes the timer.
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.btnBack = new Silhouette.Connect.UI.Components.NinePatchButton();
			this.btnSync = new Silhouette.Connect.UI.Components.NinePatchButton();
			this.pfOnThisDevice = new Silhouette.Connect.UI.Components.PatientFilterControl();
			this.pfOnSilhouetteCentral = new Silhouette.Connect.UI.Components.PatientFilterControl();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnRemoveSelected = new Silhouette.Connect.UI.Components.NinePatchButton();
			this.btnAddSelected = new Silhouette.Connect.UI.Components.NinePatchButton();
			this.panel2 = new System.Windows.Forms.Panel();
			this.btnDeviceDeselectAll = new Silhouette.Connect.UI.Components.NinePatchButton();
			this.btnDeviceSelectAll = new Silhouette.Connect.UI.Components.NinePatchButton();
			this.panel3 = new System.Windows.Forms.Panel();
			this.btnCentralDeselectAll = new Silhouette.Connect.UI.Components.NinePatchButton();
			this.btnCentralSelectAll = new Silhouette.Connect.UI.Components.NinePatchButton();
			this.tmrInactivityTracker = new System.Windows.Forms.Timer(this.components);
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel1.SuspendLayout();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel3.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.tableLayoutPanel3.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnBack
			// 
			this.btnBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnBack.DisabledImage = global::Silhouette.Connect.Properties.Resources.icon_cancel_disabled;
			this.btnBack.Image = global::Silhouette.Connect.Properties.Resources.icon_cancel;
			this.btnBack.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnBack.Location = new System.Drawing.Point(0, 19);
			this.btnBack.Margin = new System.Windows.Forms.Padding(0, 20, 0, 0);
			this.btnBack.Name = "btnBack";
			this.btnBack.Padding = new System.Windows.Forms.Padding(12);
			this.btnBack.PaddingImageTextSpacing = 8;
			this.btnBack.RepeatInterval = 128;
			this.btnBack.Selected = false;
			this.btnBack.Size = new System.Drawing.Size(192, 40);
			this.btnBack.Style = Silhouette.Connect.UI.Components.ButtonStyle.Grey;
			this.btnBack.TabIndex = 1;
			this.btnBack.Text = "&Cancel";
			this.btnBack.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnBack.UseVisualStyleBackColor = true;
			this.btnBack.Click += new System.EventHandler(this.BtnBack_Click);
			// 
			// btnSync
			// 
			this.btnSync.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSync.DisabledImage = global::Silhouette.Connect.Properties.Resources.icon_yes_disabled;
			this.btnSync.Image = global::Silhouette.Connect.Properties.Resources.icon_yes_white;
			this.btnSync.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnSync.Location = new System.Drawing.Point(304, 19);
			this.btnSync.Margin = new System.Windows.Forms.Padding(0, 20, 0, 0);
			this.btnSync.Name = "btnSync";
			this.btnSync.Padding = new System.Windows.Forms.Padding(12);
			this.btnSync.PaddingImageTextSpacing = 8;
			this.btnSync.RepeatInterval = 128;
			this.btnSync.Selected = false;
			this.btnSync.Size = new System.Drawing.Size(192, 40);
			this.btnSync.Style = Silhouette.Connect.UI.Components.ButtonStyle.Blue;
			this.btnSync.TabIndex = 3;
			this.btnSync.Text = "&Sync";
			this.btnSync.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnSync.UseVisualStyleBackColor = true;
			this.btnSync.Click += new System.EventHandler(this.BtnSync_Click);
			// 
			// pfOnThisDevice
			// 
			this.pfOnThisDevice.AllowMultiSelect = true;
			this.pfOnThisDevice.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pfOnThisDevice.Location = new System.Drawing.Point(5, 4);
			this.pfOnThisDevice.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
			this.pfOnThisDevice.Name = "pfOnThisDevice";
			this.pfOnThisDevice.Patients = null;
			this.pfOnThisDevice.ShowCheckboxes = true;
			this.pfOnThisDevice.Size = new System.Drawing.Size(491, 414);
			this.pfOnThisDevice.TabIndex = 0;
			this.pfOnThisDevice.PatientSelectionChanged += new System.EventHandler<Silhouette.Connect.UI.Components.PatientEventArgs>(this.PfOnThisDevice_PatientSelectionChanged);
			// 
			// pfOnSilhouetteCentral
			// 
			this.pfOnSilhouetteCentral.AllowMultiSelect = true;
			this.pfOnSilhouetteCentral.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pfOnSilhouetteCentral.Location = new System.Drawing.Point(5, 4);
			this.pfOnSilhouetteCentral.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
			this.pfOnSilhouetteCentral.Name = "pfOnSilhouetteCentral";
			this.pfOnSilhouetteCentral.Patients = null;
			this.pfOnSilhouetteCentral.ShowCheckboxes = true;
			this.pfOnSilhouetteCentral.Size = new System.Drawing.Size(492, 414);
			this.pfOnSilhouetteCentral.TabIndex = 0;
			this.pfOnSilhouetteCentral.PatientSelectionChanged += new System.EventHandler<Silhouette.Connect.UI.Components.PatientEventArgs>(this.PfOnSilhouetteCentral_PatientSelectionChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Verdana", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this.label1.Location = new System.Drawing.Point(5, 0);
			this.label1.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(419, 25);
			this.label1.TabIndex = 1;
			this.label1.Text = "Patients on this SilhouetteConnect";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Font = new System.Drawing.Font("Verdana", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this.label2.Location = new System.Drawing.Point(571, 0);
			this.label2.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(224, 25);
			this.label2.TabIndex = 2;
			this.label2.Text = "Available Patients";
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 3;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 65F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel1.Controls.Add(this.label2, 2, 1);
			this.tableLayoutPanel1.Controls.Add(this.label1, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.panel1, 1, 2);
			this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 2, 2);
			this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel3, 0, 2);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 3;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 28F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(1068, 512);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.btnRemoveSelected);
			this.panel1.Controls.Add(this.btnAddSelected);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(504, 28);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(59, 481);
			this.panel1.TabIndex = 6;
			// 
			// btnRemoveSelected
			// 
			this.btnRemoveSelected.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnRemoveSelected.DisabledImage = global::Silhouette.Connect.Properties.Resources.icon_next_small_disabled;
			this.btnRemoveSelected.Enabled = false;
			this.btnRemoveSelected.Image = global::Silhouette.Connect.Properties.Resources.icon_next_small;
			this.btnRemoveSelected.Location = new System.Drawing.Point(2, 214);
			this.btnRemoveSelected.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
			this.btnRemoveSelected.Name = "btnRemoveSelected";
			this.btnRemoveSelected.PaddingImageTextSpacing = 10;
			this.btnRemoveSelected.RepeatInterval = 128;
			this.btnRemoveSelected.Selected = false;
			this.btnRemoveSelected.Size = new System.Drawing.Size(54, 92);
			this.btnRemoveSelected.Style = Silhouette.Connect.UI.Components.ButtonStyle.Grey;
			this.btnRemoveSelected.TabIndex = 1;
			this.btnRemoveSelected.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnRemoveSelected.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
			this.btnRemoveSelected.UseVisualStyleBackColor = true;
			this.btnRemoveSelected.Click += new System.EventHandler(this.BtnRemoveSelected_Click);
			// 
			// btnAddSelected
			// 
			this.btnAddSelected.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAddSelected.DisabledImage = global::Silhouette.Connect.Properties.Resources.icon_back_small_disabled;
			this.btnAddSelected.Enabled = false;
			this.btnAddSelected.Image = global::Silhouette.Connect.Properties.Resources.icon_back_small;
			this.btnAddSelected.Location = new System.Drawing.Point(2, 114);
			this.btnAddSelected.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
			this.btnAddSelected.Name = "btnAddSelected";
			this.btnAddSelected.PaddingImageTextSpacing = 10;
			this.btnAddSelected.RepeatInterval = 128;
			this.btnAddSelected.Selected = false;
			this.btnAddSelected.Size = new System.Drawing.Size(54, 92);
			this.btnAddSelected.Style = Silhouette.Connect.UI.Components.ButtonStyle.Grey;
			this.btnAddSelected.TabIndex = 0;
			this.btnAddSelected.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnAddSelected.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
			this.btnAddSelected.UseVisualStyleBackColor = true;
			this.btnAddSelected.Click += new System.EventHandler(this.BtnAddSelected_Click);
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.btnDeviceDeselectAll);
			this.panel2.Controls.Add(this.btnDeviceSelectAll);
			this.panel2.Controls.Add(this.btnBack);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(3, 425);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(495, 59);
			this.panel2.TabIndex = 7;
			// 
			// btnDeviceDeselectAll
			// 
			this.btnDeviceDeselectAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDeviceDeselectAll.DisabledImage = null;
			this.btnDeviceDeselectAll.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnDeviceDeselectAll.Location = new System.Drawing.Point(391, 19);
			this.btnDeviceDeselectAll.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
			this.btnDeviceDeselectAll.Name = "btnDeviceDeselectAll";
			this.btnDeviceDeselectAll.Padding = new System.Windows.Forms.Padding(5);
			this.btnDeviceDeselectAll.PaddingImageTextSpacing = 8;
			this.btnDeviceDeselectAll.RepeatInterval = 128;
			this.btnDeviceDeselectAll.Selected = false;
			this.btnDeviceDeselectAll.Size = new System.Drawing.Size(104, 40);
			this.btnDeviceDeselectAll.Style = Silhouette.Connect.UI.Components.ButtonStyle.Grey;
			this.btnDeviceDeselectAll.TabIndex = 3;
			this.btnDeviceDeselectAll.Text = "Deselect All";
			this.btnDeviceDeselectAll.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnDeviceDeselectAll.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
			this.btnDeviceDeselectAll.UseVisualStyleBackColor = true;
			this.btnDeviceDeselectAll.Click += new System.EventHandler(this.BtnDeviceDeselectAll_Click);
			// 
			// btnDeviceSelectAll
			// 
			this.btnDeviceSelectAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDeviceSelectAll.DisabledImage = null;
			this.btnDeviceSelectAll.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnDeviceSelectAll.Location = new System.Drawing.Point(277, 18);
			this.btnDeviceSelectAll.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
			this.btnDeviceSelectAll.Name = "btnDeviceSelectAll";
			this.btnDeviceSelectAll.Padding = new System.Windows.Forms.Padding(5);
			this.btnDeviceSelectAll.PaddingImageTextSpacing = 8;
			this.btnDeviceSelectAll.RepeatInterval = 128;
			this.btnDeviceSelectAll.Selected = false;
			this.btnDeviceSelectAll.Size = new System.Drawing.Size(104, 40);
			this.btnDeviceSelectAll.Style = Silhouette.Connect.UI.Components.ButtonStyle.Grey;
			this.btnDeviceSelectAll.TabIndex = 2;
			this.btnDeviceSelectAll.Text = "Select All";
			this.btnDeviceSelectAll.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnDeviceSelectAll.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
			this.btnDeviceSelectAll.UseVisualStyleBackColor = true;
			this.btnDeviceSelectAll.Click += new System.EventHandler(this.BtnDeviceSelectAll_Click);
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.btnCentralDeselectAll);
			this.panel3.Controls.Add(this.btnSync);
			this.panel3.Controls.Add(this.btnCentralSelectAll);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel3.Location = new System.Drawing.Point(3, 425);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(496, 59);
			this.panel3.TabIndex = 8;
			// 
			// btnCentralDeselectAll
			// 
			this.btnCentralDeselectAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnCentralDeselectAll.DisabledImage = null;
			this.btnCentralDeselectAll.Enabled = false;
			this.btnCentralDeselectAll.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnCentralDeselectAll.Location = new System.Drawing.Point(114, 19);
			this.btnCentralDeselectAll.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
			this.btnCentralDeselectAll.Name = "btnCentralDeselectAll";
			this.btnCentralDeselectAll.Padding = new System.Windows.Forms.Padding(5);
			this.btnCentralDeselectAll.PaddingImageTextSpacing = 8;
			this.btnCentralDeselectAll.RepeatInterval = 128;
			this.btnCentralDeselectAll.Selected = false;
			this.btnCentralDeselectAll.Size = new System.Drawing.Size(104, 40);
			this.btnCentralDeselectAll.Style = Silhouette.Connect.UI.Components.ButtonStyle.Grey;
			this.btnCentralDeselectAll.TabIndex = 2;
			this.btnCentralDeselectAll.Text = "Deselect All";
			this.btnCentralDeselectAll.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnCentralDeselectAll.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
			this.btnCentralDeselectAll.UseVisualStyleBackColor = true;
			this.btnCentralDeselectAll.Click += new System.EventHandler(this.BtnCentralDeselectAll_Click);
			// 
			// btnCentralSelectAll
			// 
			this.btnCentralSelectAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnCentralSelectAll.DisabledImage = null;
			this.btnCentralSelectAll.Enabled = false;
			this.btnCentralSelectAll.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnCentralSelectAll.Location = new System.Drawing.Point(0, 19);
			this.btnCentralSelectAll.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
			this.btnCentralSelectAll.Name = "btnCentralSelectAll";
			this.btnCentralSelectAll.Padding = new System.Windows.Forms.Padding(5);
			this.btnCentralSelectAll.PaddingImageTextSpacing = 8;
			this.btnCentralSelectAll.RepeatInterval = 128;
			this.btnCentralSelectAll.Selected = false;
			this.btnCentralSelectAll.Size = new System.Drawing.Size(104, 40);
			this.btnCentralSelectAll.Style = Silhouette.Connect.UI.Components.ButtonStyle.Grey;
			this.btnCentralSelectAll.TabIndex = 1;
			this.btnCentralSelectAll.Text = "Select All";
			this.btnCentralSelectAll.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnCentralSelectAll.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
			this.btnCentralSelectAll.UseVisualStyleBackColor = true;
			this.btnCentralSelectAll.Click += new System.EventHandler(this.BtnCentralSelectAll_Click);
			// 
			// tmrInactivityTracker
			// 
			this.tmrInactivityTracker.Tick += new System.EventHandler(this.TmrInactivityTracker_Tick);
			// 
			// tableLayoutPanel2
			// 
			this.tableLayoutPanel2.ColumnCount = 1;
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel2.Controls.Add(this.pfOnSilhouetteCentral, 0, 0);
			this.tableLayoutPanel2.Controls.Add(this.panel3, 0, 1);
			this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel2.Location = new System.Drawing.Point(566, 25);
			this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			this.tableLayoutPanel2.RowCount = 2;
			this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 65F));
			this.tableLayoutPanel2.Size = new System.Drawing.Size(502, 487);
			this.tableLayoutPanel2.TabIndex = 8;
			// 
			// tableLayoutPanel3
			// 
			this.tableLayoutPanel3.ColumnCount = 1;
			this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel3.Controls.Add(this.pfOnThisDevice, 0, 0);
			this.tableLayoutPanel3.Controls.Add(this.panel2, 0, 1);
			this.tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel3.Location = new System.Drawing.Point(0, 25);
			this.tableLayoutPanel3.Margin = new System.Windows.Forms.Padding(0);
			this.tableLayoutPanel3.Name = "tableLayoutPanel3";
			this.tableLayoutPanel3.RowCount = 2;
			this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 65F));
			this.tableLayoutPanel3.Size = new System.Drawing.Size(501, 487);
			this.tableLayoutPanel3.TabIndex = 9;
			// 
			// PatientManagementView
			// 
			this.AcceptButton = this.btnSync;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.CancelButton = this.btnBack;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Font = new System.Drawing.Font("Verdana", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this.Margin = new System.Windows.Forms.Padding(0);
			this.Name = "PatientManagementView";
			this.Size = new System.Drawing.Size(1068, 512);
			this.Title = "Manage Patients";
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.tableLayoutPanel2.ResumeLayout(false);
			this.tableLayoutPanel3.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion
	}
}
