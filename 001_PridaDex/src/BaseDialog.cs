/*
 * Provides a base Windows Forms dialog for exception dialogs to build on. It holds the
 * ExceptionData for one error, and its Arrange methods set a given control's text, visibility and
 * checked state from that data's options and custom texts. ExceptData must be set before the
 * Arrange, Can and Is methods are called, because they dereference it without a null check. On
 * load it applies topmost mode and may start an auto-close timer, whose tick clears the user's
 * choices, runs the send step and closes the form. A static counter shared by all instances gates
 * the restart/terminate button.
 */
using System;
using System.Windows.Forms;

namespace PridaDex.Dialogs.Main
{
    public class BaseDialog : Form
    {
        private ExceptionData __ExceptData;
        public ExceptionData ExceptData
        {
            get { return __ExceptData; }
            set { __ExceptData = value; }
        }
        public BaseDialog() : base()
        {
            this.InitializeComponent();
            // Only the parameterless constructor counts dialogs, and message box dialogs are
            // excluded, so Times counts only the other dialogs built this way.
            if (!(this is PridaDex.Dialogs.Main.MessageBox.MessageBoxDialog))
                times++;
        }
        /// <summary>
        /// Unlike the parameterless constructor, this one leaves the shared counter unchanged.
        /// </summary>
        public BaseDialog(ExceptionData options) : base()
        {
            this.InitializeComponent();
            this.__ExceptData = options;
        }
        #region CreateParams
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams baseParams = base.CreateParams;
                // ORs one extra window class style bit into the base parameters and passes the
                // rest through unchanged.
                baseParams.ClassStyle |= 0x200;
                return baseParams;
            }
        }

        #endregion
        #region Other
        /// <summary>
        /// Static, so the count is shared by every BaseDialog subclass and is never reset here.
        /// </summary>
        private static int times = 0;
        public int Times
        {
            get { return times; }
        }
        /// <summary>
        /// True when a terminate operation is configured and Times has reached the threshold: with
        /// a threshold of 3, Times 2 gives false and Times 3 gives true.
        /// </summary>
        public bool CanShowRestartButton()
        {
            return ExceptData.InData.Options.TerminateBtnOperation != TerminateBtnOperation.tbNone &&
                !(Times < ExceptData.InData.Options.ErrorsNumberToShowTerminateBtn);
        }
        /// <summary>
        /// All three must hold: the show-send flag, SendError already set in OutData, and the
        /// launcher's CanSendAndSave check.
        /// </summary>
        public bool IsSendOptionShowed()
        {
            return ((ExceptionDialogOptions.edoShowSendOption & ExceptData.InData.Options.ExceptionDialogOptions) != 0) && 
                ExceptData.OutData.SendError && PridaDex.Dialogs.Main.DialogLauncher.CanSendAndSave(ExceptData);
        }
        public bool IsSendScreenshotOptionShowed()
        {
            return IsSendOptionShowed() && ((ExceptData.InData.Options.ExceptionDialogOptions & ExceptionDialogOptions.edoShowAttachScreenshotOption)!=0);
        }

        /// <summary>
        /// Repeats the CanShowRestartButton test. It then captions the control Restart for
        /// tbRestart and Terminate for any other operation, including tbNone, where the control is
        /// hidden anyway.
        /// </summary>
        public bool ArrangeRestartControl(Control control)
        {
            bool vis = ExceptData.InData.Options.TerminateBtnOperation != TerminateBtnOperation.tbNone &&
                !(Times < ExceptData.InData.Options.ErrorsNumberToShowTerminateBtn);
            switch (ExceptData.InData.Options.TerminateBtnOperation)
            {
                case (TerminateBtnOperation.tbRestart):
                    control.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_RestartButtonCaption);
                    break;
                default:
                    control.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_TerminateButtonCaption);
                    break;
            }
            control.Visible = vis;
            return vis;
        }
        public void ArrangeErrorControl(Control control)
        {
            // Caps the shown message at 4000 characters, so a 5000-character message displays only
            // its first 4000.
            control.Text = ExceptData.InData.ErrorMessage.Length > 4000 ? 
                ExceptData.InData.ErrorMessage.Substring(0, 4000) : ExceptData.InData.ErrorMessage;
        }
        public void ArrangeSendControl(Control control, Control secondControl)
        {
            control.Visible = this.IsSendOptionShowed();
            control.Text = ExceptData.InData.Options.GetCustomText( MessageType.mtDialog_SendMessage);
            // Only a CheckBox gets an initial checked state; other controls just get text and
            // visibility.
            if (control is CheckBox)
            {
                bool isChecked = !((ExceptionDialogOptions.edoSendCrashReportChecked & ExceptData.InData.Options.ExceptionDialogOptions) == 0);
                ((CheckBox)control).Checked = isChecked;
                // The second control is enabled only when the send box starts checked.
                secondControl.Enabled = isChecked;
            }
        }
        public void ArrangeScreenshotControl(Control control)
        {
            control.Visible = IsSendScreenshotOptionShowed();
            control.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_ScreenshotMessage);
            if (control is CheckBox)
            {
                ((CheckBox)control).Checked =
                    !((ExceptionDialogOptions.edoSendScreenshotChecked & ExceptData.InData.Options.ExceptionDialogOptions) == 0);
            }
        }
        public void ArrangeCopyControl(Control control)
        {
            control.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_CopyMessage);
            control.Visible = !((ExceptionDialogOptions.edoShowCopyOption & ExceptData.InData.Options.ExceptionDialogOptions) == 0);
        }
        public void ArrangeSupportControl(Control control)
        {
            control.Text = ExceptData.InData.Options.SupportURL;
            // The support control appears only when a support URL is configured.
            control.Visible = !String.IsNullOrEmpty(control.Text);
        }
        public void ArrangeHelpControl(Control control)
        {
            control.Visible =
                !((ExceptionDialogOptions.edoShowCustomHelpButton & ExceptData.InData.Options.ExceptionDialogOptions) == 0);
            control.Text = ExceptData.InData.Options.GetCustomText(
                                MessageType.mtDialog_CustomButtonCaption);
        }
        #endregion
        #region Load...
        private void BaseDialog_Load(object sender, EventArgs e)
        {
            // Without exception data, the dialog skips both topmost mode and the auto-close timer.
            if (ExceptData == null) return;
            this.TopMost = !((ExceptionDialogOptions.edoShowInTopMostMode & ExceptData.InData.Options.ExceptionDialogOptions) == 0);

            if (ExceptData.InData.Options.AutoCloseDialogSecs > 0)
            {
                // Converts seconds to milliseconds, so 30 seconds gives an interval of 30000.
                CloseTimer.Interval = ExceptData.InData.Options.AutoCloseDialogSecs * 1000;
                CloseTimer.Enabled = true;
            }
        }
        private void CloseTimer_Tick(object sender, EventArgs e)
        {
            // A hidden dialog is skipped, which also stops a later tick from repeating the send
            // once Hide below has run.
            if (!this.Visible) return;
            this.Hide();
            // An auto-close counts as no user choice: copying, error sending, the screenshot and
            // the reproduce text are all cleared before RunSend.
            ExceptData.OutData.CopyToClipboard = false;
            ExceptData.OutData.SendError = false;
            ExceptData.OutData.SendScreenshot = false;
            ExceptData.OutData.ReproduceText = "";
            PridaDex.Dialogs.Main.DialogLauncher.RunSend(ExceptData);
            this.Close();
        }
        #endregion

        #region Dispose & InitializeComponent
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(BaseDialog));
            this.CloseTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            this.CloseTimer.Tick += new System.EventHandler(this.CloseTimer_Tick);
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = RunTimeResource.BD;
            this.Load += new System.EventHandler(this.BaseDialog_Load);
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer CloseTimer;
        #endregion
    }
}
