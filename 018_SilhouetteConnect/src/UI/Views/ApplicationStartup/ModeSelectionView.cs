namespace Silhouette.Connect.UI.Views.ApplicationStartup
{
    using System;
    using System.Windows.Forms;
    using Silhouette.Common.Util;
    using Silhouette.Connect.Properties;
    using Silhouette.Connect.UI.Components;
    using Silhouette.ConnectLibrary.Utils;

    /// <summary>
    /// The view for selecting which mode SilhouetteConnect should be started in.
    /// </summary>
    public partial class ModeSelectionView : ShellView
    {
        /// <summary>
        /// Null means no mode is chosen yet. Save then keeps its disabled style and shows an error
        /// if clicked.
        /// </summary>
        private ModeSelectionOption? selectedOption;
        /// <summary>
        /// Starts false, so the delete-data option stays hidden until the user clicks the advanced
        /// link.
        /// </summary>
        private bool isDeleteDataOptionVisible;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModeSelectionView"/> class.
        /// </summary>
        /// <param name="hasClinicalData">True if the database already contains patients.</param>
        public ModeSelectionView(bool hasClinicalData)
        {
            this.InitializeComponent();

            this.lblTitle.Text = Resources.ModeSelectionViewTitle;
            this.lblVersion.Text = string.Format(Resources.SilhouetteConnectVersion, "4.20 (build 28)");

            this.btnStandalone.Text = Resources.ModeSelectionViewModeStandalone;
            this.btnSyncing.Text = Resources.ModeSelectionViewModeSyncing;
            this.btnReset.Text = Resources.ModeSelectionViewModeReset;
            this.grpSyncControls.Text = Resources.ModeSelectionViewSyncSettings;
            this.lblSyncUrl.Text = Resources.ModeSelectionViewSyncUrlLabel;
            this.lblSyncProxyUrl.Text = Resources.ModeSelectionViewProxyUrlLabel;
            this.lblSyncUseProxy.Text = Resources.ModeSelectionViewUseProxyLabel;
            this.lblResetDetails.Text = Resources.ModeSelectionViewModeResetDescription;
            // The descriptions depend on whether local patients exist, so the user knows what each
            // mode will do with them.
            if (hasClinicalData)
            {
                this.lblStandaloneDetail.Text = Resources.ModeSelectionViewModeStandaloneDescriptionData;
                this.lblSyncingDetail.Text = Resources.ModeSelectionViewModeSyncingDescriptionData;
            }
            else
            {
                this.lblStandaloneDetail.Text = Resources.ModeSelectionViewModeStandaloneDescriptionNoData;
                this.lblSyncingDetail.Text = Resources.ModeSelectionViewModeSyncingDescriptionNoData;
            }

            this.linkAdvanced.Text = Resources.ModeSelectionViewAdvancedButtonText;
        }

        #region ShellView Overrides

        /// <inheritdoc />
        protected override void OnDisplayingToUser(object obj)
        {
            // Reset state
            this.selectedOption = null;
            // Refresh the controls from the cleared selection before the base class shows the
            // view.
            this.UpdateUi();
            base.OnDisplayingToUser(obj);
        }

        #endregion ShellView Overrides

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Private Methods

        private void UpdateUi()
        {
            // Sync controls should be enabled while the SyncingMode is selected
            this.grpSyncControls.Enabled = this.selectedOption == ModeSelectionOption.Syncing;

            // The Proxy URL should be enabled if the "Use a Proxy Server" checkbox is checked
            this.txtProxyUrl.Enabled = this.chkUseProxyServer.Checked;

            // Delete-data radio button and its description label only show if toggled by user.
            if (this.isDeleteDataOptionVisible)
            {
                this.btnReset.Visible = true;
                this.lblResetDetails.Visible = true;
                this.linkAdvanced.Text = Resources.ModeSelectionViewHideButtonText;
            }
            else
            {
                this.btnReset.Visible = false;
                this.lblResetDetails.Visible = false;
                this.linkAdvanced.Text = Resources.ModeSelectionViewAdvancedButtonText;

                // Not default behaviour, but if the hidden radio option is checked, reset the UI.
                if (this.btnReset.Checked)
                {
                    // Unchecking raises CheckedChanged, which re-enters UpdateUi through
                    // Mode_CheckedChanged. By then btnReset is unchecked, so the nested call stops
                    // after one level.
                    this.btnReset.Checked = false;
                    // Clear the choice so hiding the advanced option can never leave DeleteData
                    // selected.
                    this.selectedOption = null;
                }
            }

            // Disable the Save button until a valid option is selected
            this.btnSave.Style = this.selectedOption != null ? ButtonStyle.Blue : ButtonStyle.Disabled;

            // Make sure all error indicators and tooltip text are being updated
            this.ValidateSyncControls();
        }

        #endregion Private Methods

        #region Event Handlers

        private void Mode_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires for the button being unchecked as well as the one being
            // checked. Recomputing from every button gives the same result whichever event comes
            // last.
            this.selectedOption = null;

            if (this.btnStandalone.Checked == true)
            {
                this.selectedOption = ModeSelectionOption.Standalone;
            }
            else if (this.btnSyncing.Checked == true)
            {
                this.selectedOption = ModeSelectionOption.Syncing;
            }
            else if (this.btnReset.Checked == true)
            {
                this.selectedOption = ModeSelectionOption.DeleteData;
            }

            this.UpdateUi();
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            // First, check to ensure a valid option is selected
            if (!this.selectedOption.HasValue)
            {
                // The Save button only changes style and can still be clicked, so an empty
                // selection is caught here.
                this.ErrorMessageBox(
                    Resources.ModeSelectionViewSaveMustSelectOption,
                    Resources.MessageBoxTitleError);
                return;
            }

            // Ready to return a valid result!

            // Special case: Syncing mode requires extra validation (URL)
            if (this.selectedOption == ModeSelectionOption.Syncing)
            {
                // Syncing is saved only after the connection check passes. The return stops the
                // generic result with null URLs from being saved as well.
                this.SaveSyncingMode();
                return;
            }

            // Standalone and DeleteData carry no server or proxy address.
            var result = new ModeSelectionResult(this.selectedOption.Value, syncUrl: null, proxyUrl: null);
            this.SaveResult(result);
        }

        private void SaveSyncingMode()
        {
            // Validate the sync url and proxy url and display error(s) if input is not valid
            var error = this.ValidateSyncControls();
            // Null or empty means both addresses passed. Any message blocks the save.
            if (!string.IsNullOrEmpty(error))
            {
                // Don't display tooltip as it only appears once per session.
                this.ErrorMessageBox(error, Resources.MessageBoxTitleError);
                return;
            }

            // Get the normalised synchronisation url.
            var normalisedSyncUrl = SynchronisationUrlInterpreter.GetSynchronisationUrl(this.txtSyncUrl.Text);

            // Check if we're using proxy
            var syncProxyUrl = this.chkUseProxyServer.Checked ? this.txtProxyUrl.Text : null;

            var connectionCheckView = new ConnectionCheckView(normalisedSyncUrl, syncProxyUrl);
            var showResult = this.Shell.ShowLightbox<bool>(connectionCheckView, LightboxStyle.Task);
            // On false, stay on this view so the user can correct the addresses and try again.
            if (showResult)
            {
                var result = new ModeSelectionResult(
                    ModeSelectionOption.Syncing,
                    normalisedSyncUrl,
                    syncProxyUrl);
                this.SaveResult(result);
            }
        }

        private void SaveResult(ModeSelectionResult result)
        {
            // The result goes to the previous view, which decides what to do with the chosen mode.
            this.Shell.MoveToPreviousView(result);
        }

        private void TxtSyncUrl_TextChanged(object sender, EventArgs e)
        {
            this.UpdateUi();
        }

        private void TxtProxyUrl_TextChanged(object sender, EventArgs e)
        {
            this.UpdateUi();
        }

        private void ChkUseProxyServer_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateUi();
        }

        /// <summary>
        /// Perform validation on the Sync URL and Proxy URL text boxes.
        /// </summary>
        /// <returns>If an error, the error string; otherwise, null if no error.</returns>
        private string ValidateSyncControls()
        {
            string error = null;
            if (this.selectedOption != ModeSelectionOption.Syncing)
            {
                // Cleanup
                this.lblSyncUrlErrorStar.Visible = false;
                this.lblProxyUrlError.Visible = false;
            }
            else
            {
                // Validate the URL
                var urlError = this.ValidateSyncUrl();
                var urlValid = string.IsNullOrWhiteSpace(urlError);
                if (!urlValid)
                {
                    // Set the tooltip text before the marker is shown, so it is never shown with a
                    // stale message.
                    this.toolTips.SetToolTip(this.lblSyncUrlErrorStar.InnerControl, urlError);
                    error = urlError;
                }

                // The marker is visible only while the sync URL fails validation.
                this.lblSyncUrlErrorStar.Visible = !urlValid;

                // Validate the Proxy URL if it's in use
                if (this.chkUseProxyServer.Checked == true)
                {
                    var proxyUrlError = this.ValidateProxyUrl();
                    var proxyUrlValid = string.IsNullOrEmpty(proxyUrlError);
                    if (!proxyUrlValid)
                    {
                        this.toolTips.SetToolTip(this.lblProxyUrlError.InnerControl, proxyUrlError);
                        // When both addresses fail, the proxy message replaces the URL message, so
                        // the message box shows only the proxy error while both markers stay
                        // visible.
                        error = proxyUrlError;
                    }

                    // With the proxy in use, its marker follows its own validation and does not
                    // depend on the sync URL result.
                    this.lblProxyUrlError.Visible = !proxyUrlValid;
                }
                else
                {
                    // Cleanup
                    this.lblProxyUrlError.Visible = false;
                }
            }

            return error;
        }

        /// <summary>
        /// Check the Proxy URL to ensure it is validly formed.
        /// </summary>
        /// <returns>If an error, the error string; otherwise, null if no error.</returns>
        private string ValidateProxyUrl()
        {
            // Ensure the URL isn't an empty string
            var value = this.txtProxyUrl.Text.Trim();
            // The text is trimmed first, so an entry of only spaces counts as empty.
            if (value.Length == 0)
            {
                return Resources.ProxyUrlCannotBeEmpty;
            }

            // Ensure the URL is well formed
            var isValid = true;
            // IsWellFormedUriString is stricter than TryCreate; for example, it rejects unescaped
            // spaces. The proxy address must pass both.
            if (!Uri.IsWellFormedUriString(value, UriKind.Absolute))
            {
                isValid = false;
            }
            else
            {
                // Ensure we can create a URL
                if (!Uri.TryCreate(value, UriKind.Absolute, out var url))
                {
                    isValid = false;
                }

                // Only accept HTTP addresses
                else if (string.Compare(url.Scheme, "http", StringComparison.OrdinalIgnoreCase) != 0)
                {
                    // Only the http scheme passes, so an https proxy address is rejected as well.
                    isValid = false;
                }
            }

            return isValid ? null : Resources.ProxyUrlNotValidUrl;
        }

        /// <summary>
        /// Check the Sync URL to ensure it is validly formed.
        /// </summary>
        /// <returns>If an error, the error string; otherwise, an empty string if no error.</returns>
        private string ValidateSyncUrl()
        {
            // Ensure the URL isn't an empty string
            var value = this.txtSyncUrl.Text.Trim();
            if (value.Length == 0)
            {
                return Resources.SyncUrlCannotBeEmpty;
            }

            // Normalise before parsing so these checks judge the same value that SaveSyncingMode
            // later passes to the connection check, not the raw text the user typed.
            value = SynchronisationUrlInterpreter.GetSynchronisationUrl(value);

            // Ensure the URL is well formed
            if (!Uri.TryCreate(value, UriKind.Absolute, out var url))
            {
                return Resources.SyncUrlNotValidUrl;
            }

            // Ensure URL is only HTTPS
            if (url.Scheme != "https")
            {
                return Resources.SyncUrlMustBeHttps;
            }

            // Success is an empty string here but null from ValidateProxyUrl; the caller tests
            // with IsNullOrWhiteSpace, so both count as no error.
            return string.Empty;
        }

        private void LinkAdvanced_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Hiding the option while it is selected also clears the selection; UpdateUi handles
            // that.
            this.isDeleteDataOptionVisible = !this.isDeleteDataOptionVisible;
            this.UpdateUi();
        }

        #endregion Event Handlers
    }
}
