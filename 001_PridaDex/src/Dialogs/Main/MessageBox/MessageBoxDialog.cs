/*
 * Presents an exception as a compact message-box-style form. The data constructor stores
 * ExceptData and calls UpdateLayout, whose base-class Arrange helpers set which optional controls
 * appear; the Load handler then applies custom captions and trims the layout. OK copies the
 * checkbox states into OutData, optionally asks for reproduce steps, sends through
 * DialogLauncher.RunSend and closes. Restart only records the choices and the terminate/restart
 * operation, while Details closes with Cancel and records nothing. The message box grows the form
 * as its text needs more height.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Web;

namespace PridaDex.Dialogs.Main.MessageBox
{
    public class MessageBoxDialog : PridaDex.Dialogs.Main.BaseDialog
    {
        #region Controls
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox ErrorImage;
        private System.Windows.Forms.RichTextBox ErrorMessageTop;
        private System.Windows.Forms.Panel BottomPanel;
        private System.Windows.Forms.CheckBox CopyToClipboard;
        private System.Windows.Forms.CheckBox SendErrorReportAttachScreenshot;
        private System.Windows.Forms.CheckBox SendErrorReport;
        private System.Windows.Forms.Button OK;
        private System.Windows.Forms.Button Help;
        private System.Windows.Forms.Button Restart;

        private System.Windows.Forms.Button Details;
        private System.Windows.Forms.LinkLabel SupportURL;
        #endregion

        /// <summary>
        /// Builds only the designer controls; ExceptData must be assigned before the form loads,
        /// because the Load handler reads it.
        /// </summary>
        public MessageBoxDialog()
        {
            InitializeComponent();
        }

        public MessageBoxDialog(ExceptionData exceptData)
        {
            InitializeComponent();
            ExceptData = exceptData;
            UpdateLayout();
        }

        #region Properties
        public System.Windows.Forms.Button _Help
        {
            get {
                return Help;
            }
            set {
                Help = value;
            }
        }

        public System.Windows.Forms.Button __OK
        {
            get {
                return OK;
            }
            set {
                OK = value;
            }
        }

        public System.Windows.Forms.Button __Restart
        {
            get {
                return Restart;
            }
            set {
                Restart = value;
            }
        }

        /// <summary>
        /// The setter applies the same rule as SendErrorReport_CheckedChanged: the screenshot
        /// option is enabled only while sending is checked.
        /// </summary>
        public bool CheckBox_SendChecked
        {
            get {
                return SendErrorReport.Checked;
            }
            set {
                SendErrorReport.Checked = value;
                SendErrorReportAttachScreenshot.Enabled = SendErrorReport.Checked;
            }
        }

        public bool CheckBox_AttachScreenshotChecked
        {
            get {
                return SendErrorReportAttachScreenshot.Checked;
            }
            set {
                SendErrorReportAttachScreenshot.Checked = value;
            }
        }

        public bool CheckBox_CopyToClipboardChecked
        {
            get {
                return CopyToClipboard.Checked;
            }
            set {
                CopyToClipboard.Checked = value;
            }
        }
        #endregion
        /// <summary>
        /// Sets the caption and message first, then lets the base-class Arrange helpers decide
        /// visibility and placement of each optional control.
        /// </summary>
        public void UpdateLayout()
        {
            this.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_Caption);

            // Text
            ErrorMessageTop.Text = ExceptData.InData.ErrorMessage;

            ArrangeRestartControl(Restart);
            ArrangeHelpControl(Help);
            ArrangeSupportControl(SupportURL);
            ArrangeCopyControl(CopyToClipboard);
            ArrangeSendControl(SendErrorReport, SendErrorReportAttachScreenshot);
            ArrangeScreenshotControl(SendErrorReportAttachScreenshot);
        }

        #region Message Events
        /// <summary>
        /// Pixels of the listed colour in the error image become transparent; the cast assumes the
        /// image is a Bitmap.
        /// </summary>
        private void ExceptionDialogAdvancedMessageBox_Load(object sender, EventArgs e)
        {
            ((Bitmap)ErrorImage.Image).MakeTransparent(Color.FromArgb(255, 251, 82));
            // Top Text
            ErrorMessageTop.SelectionStart = 0;
            // Selecting the whole text makes the centre alignment apply to every paragraph, not
            // just the caret position.
            ErrorMessageTop.SelectionLength = ErrorMessageTop.Text.Length;
            ErrorMessageTop.SelectionAlignment = HorizontalAlignment.Center;

            // Other Controls
            this.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_Caption);

            // One button serves both operations; its caption follows TerminateBtnOperation, which
            // Restart_Click later copies into OutData.
            if (ExceptData.InData.Options.TerminateBtnOperation == TerminateBtnOperation.tbRestart) {
                Restart.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_RestartButtonCaption);
            } else {
                Restart.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_TerminateButtonCaption);
            }

            // Restart (see ArrangeRestartControl procedure)
            // Help (see ArrangeHelpControl procedure)
            if (!Restart.Visible) {
                // When Restart is hidden, Help takes its position so no gap remains in the button
                // row.
                Help.Left = Restart.Left;
            }
            Help.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_CustomButtonCaption);

            OK.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_OKButtonCaption);
            Details.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_DetailsButtonCaption) + " >>";

            // SendErrorReport (see ArrangeSendControl procedure)
            SendErrorReport.Visible = IsSendOptionShowed();
            SendErrorReport.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_SendMessage);

            // SendErrorReportAttachScreenshot (see ArrangeScreenshotControl procedure)
            SendErrorReportAttachScreenshot.Visible = IsSendScreenshotOptionShowed();
            SendErrorReportAttachScreenshot.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_ScreenshotMessage);

            // SupportURL (see  ArrangeSupportControl procedure)

            // CopyToClipboard (see  ArrangeCopyControl procedure)
            CopyToClipboard.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_CopyMessage);

            // Uses the non-short-circuit &; when neither the screenshot option nor a support URL
            // is shown, the panel shrinks by one checkbox height (a 17-pixel checkbox makes it 17
            // pixels shorter).
            if (!IsSendScreenshotOptionShowed() & string.IsNullOrEmpty(ExceptData.InData.Options.SupportURL)) {
                this.BottomPanel.Height -= this.SendErrorReportAttachScreenshot.Height;
            }
        }

        // Button "Details" << Show detailed exception info >>
        private void Details_Click(object sender, EventArgs e)
        {
            // Closes with Cancel without writing OutData or sending anything.
            this.Visible = false;
            DialogResult = DialogResult.Cancel;
            this.Close();
        }

        // Button "Close" << Close window and send error >>
        private void OK_Click(object sender, EventArgs e)
        {
            // Hiding first keeps this form out of view while the reproduce dialog and sending run;
            // when RunSend sends inline, Close runs only after the send finishes.
            this.Hide();
            // Properties ///////////////////////////////////////////////////
            ExceptData.OutData.CopyToClipboard = CopyToClipboard.Checked;
            ExceptData.OutData.SendError = SendErrorReport.Checked;
            ExceptData.OutData.SendScreenshot = SendErrorReportAttachScreenshot.Checked;

            // Show dialog if LogOptions enabled
            if ((ExceptData.InData.Options.LogOptions & LogOptions.loShowDialog) != 0) {
                RequestDialog ShowLogDialogRequest = new RequestDialog(ExceptData.InData.Options.GetCustomText(MessageType.mtReproduceDialog_Caption), ExceptData.InData.Options.GetCustomText(MessageType.mtReproduceDialog_Request), ExceptData.InData.Options.GetCustomText(MessageType.mtReproduceDialog_OKButtonCaption));
                ShowLogDialogRequest.ShowDialog();
                ExceptData.OutData.ReproduceText = ShowLogDialogRequest.ReproduceText;
            }

            // Send and Wait if necessary
            DialogLauncher.RunSend(ExceptData);
            this.Close();
        }

        /// <summary>
        /// Nothing is sent here; only the choices and the terminate/restart operation are stored,
        /// and DialogLauncher.ManageFilterRestart acts on any value other than tbNone.
        /// </summary>
        private void Restart_Click(object sender, EventArgs e)
        {
            // Properties ///////////////////////////////////////////////////
            ExceptData.OutData.CopyToClipboard = CopyToClipboard.Checked;
            ExceptData.OutData.SendError = SendErrorReport.Checked;
            ExceptData.OutData.SendScreenshot = SendErrorReportAttachScreenshot.Checked;
            ExceptData.OutData.TerminateOrRestart = ExceptData.InData.Options.TerminateBtnOperation;

            this.Close();
        }

        /// <summary>
        /// The form only grows: with prevH 40 and newH 70 it gains 30 pixels, while newH 30 shrinks
        /// the text box and leaves the form unchanged.
        /// </summary>
        private void ErrorMessageTop_ContentsResized(object sender, ContentsResizedEventArgs e)
        {
            int prevH = ((RichTextBox)sender).Height;
            int newH = e.NewRectangle.Height;
            ((RichTextBox)sender).Height = newH;
            int delta = newH - prevH; // positive >> increase, negative >> decrease
            if (delta > 0) {
                this.Height += delta;
            }
        }

        private void SendErrorReport_CheckedChanged(object sender, EventArgs e)
        {
            SendErrorReportAttachScreenshot.Enabled = SendErrorReport.Checked;
        }

        /// <summary>
        /// The form closes only when the custom-button notify returns true; otherwise it stays
        /// open.
        /// </summary>
        private void Help_Click(object sender, EventArgs e)
        {
            if (ExceptionHandler.CallCustomButtonClickNotify())
            {
                this.Close();
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer
        /// <summary>
        /// Layout, sizes and texts come from the form's resources through ApplyResources, keyed by
        /// the RunTimeResource names that also become the control names.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageBoxDialog));
            this.ErrorImage = new System.Windows.Forms.PictureBox();
            this.ErrorMessageTop = new System.Windows.Forms.RichTextBox();
            this.BottomPanel = new System.Windows.Forms.Panel();
            this.CopyToClipboard = new System.Windows.Forms.CheckBox();
            this.SendErrorReportAttachScreenshot = new System.Windows.Forms.CheckBox();
            this.SendErrorReport = new System.Windows.Forms.CheckBox();
            this.OK = new System.Windows.Forms.Button();
            this.Help = new System.Windows.Forms.Button();
            this.Restart = new System.Windows.Forms.Button();
            this.Details = new System.Windows.Forms.Button();
            this.SupportURL = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.ErrorImage)).BeginInit();
            this.BottomPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // ErrorImage
            // 
            this.ErrorImage.Image = PridaDex.Properties.Resources.Error;
            resources.ApplyResources(this.ErrorImage, RunTimeResource.EI);
            this.ErrorImage.Name = RunTimeResource.EI;
            this.ErrorImage.TabStop = false;
            // 
            // ErrorMessageTop
            // 
            resources.ApplyResources(this.ErrorMessageTop, RunTimeResource.EMT);
            this.ErrorMessageTop.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.ErrorMessageTop.Name = RunTimeResource.EMT;
            this.ErrorMessageTop.ReadOnly = true;
            this.ErrorMessageTop.TabStop = false;
            this.ErrorMessageTop.ContentsResized += new System.Windows.Forms.ContentsResizedEventHandler(this.ErrorMessageTop_ContentsResized);
            // 
            // BottomPanel
            // 
            this.BottomPanel.Controls.Add(this.CopyToClipboard);
            this.BottomPanel.Controls.Add(this.SendErrorReportAttachScreenshot);
            this.BottomPanel.Controls.Add(this.SendErrorReport);
            this.BottomPanel.Controls.Add(this.OK);
            this.BottomPanel.Controls.Add(this.Help);
            this.BottomPanel.Controls.Add(this.Restart);
            this.BottomPanel.Controls.Add(this.Details);
            this.BottomPanel.Controls.Add(this.SupportURL);
            resources.ApplyResources(this.BottomPanel, RunTimeResource.BP);
            this.BottomPanel.Name = RunTimeResource.BP;
            // 
            // CopyToClipboard
            // 
            resources.ApplyResources(this.CopyToClipboard, RunTimeResource.CTC);
            this.CopyToClipboard.Name = RunTimeResource.CTC;
            this.CopyToClipboard.UseVisualStyleBackColor = true;
            // 
            // SendErrorReportAttachScreenshot
            // 
            resources.ApplyResources(this.SendErrorReportAttachScreenshot, RunTimeResource.SERAS);
            this.SendErrorReportAttachScreenshot.Name = RunTimeResource.SERAS;
            this.SendErrorReportAttachScreenshot.UseVisualStyleBackColor = true;
            // 
            // SendErrorReport
            // 
            resources.ApplyResources(this.SendErrorReport, RunTimeResource.SER);
            this.SendErrorReport.Name = RunTimeResource.SER;
            this.SendErrorReport.UseVisualStyleBackColor = true;
            this.SendErrorReport.CheckedChanged += new System.EventHandler(this.SendErrorReport_CheckedChanged);
            // 
            // OK
            // 
            resources.ApplyResources(this.OK, RunTimeResource.OK);
            this.OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OK.Name = RunTimeResource.OK;
            this.OK.UseVisualStyleBackColor = true;
            this.OK.Click += new System.EventHandler(this.OK_Click);
            // 
            // Help
            // 
            resources.ApplyResources(this.Help, RunTimeResource.HELP);
            this.Help.Name = RunTimeResource.HELP;
            this.Help.UseVisualStyleBackColor = true;
            this.Help.Click += new System.EventHandler(this.Help_Click);
            // 
            // Restart
            // 
            resources.ApplyResources(this.Restart, RunTimeResource.RESTART);
            this.Restart.Name = RunTimeResource.RESTART;
            this.Restart.UseVisualStyleBackColor = true;
            this.Restart.Click += new System.EventHandler(this.Restart_Click);
            // 
            // Details
            // 
            resources.ApplyResources(this.Details, RunTimeResource.DETAILS);
            this.Details.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Details.Name = RunTimeResource.DETAILS;
            this.Details.UseVisualStyleBackColor = true;
            this.Details.Click += new System.EventHandler(this.Details_Click);
            // 
            // SupportURL
            // 
            resources.ApplyResources(this.SupportURL, RunTimeResource.SURL);
            this.SupportURL.Name = RunTimeResource.SURL;
            this.SupportURL.TabStop = true;
            // 
            // MessageBoxDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.BottomPanel);
            this.Controls.Add(this.ErrorMessageTop);
            this.Controls.Add(this.ErrorImage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = RunTimeResource.MBD;
            this.Load += new System.EventHandler(this.ExceptionDialogAdvancedMessageBox_Load);
            ((System.ComponentModel.ISupportInitialize)(this.ErrorImage)).EndInit();
            this.BottomPanel.ResumeLayout(false);
            this.BottomPanel.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
