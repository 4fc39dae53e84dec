/*
 * Shows an error report dialog whose text and layout come from ExceptData. Load fills every
 * caption through GetCustomText. UpdateLayout shows or hides the e-mail and reproduce panels and
 * resizes the form to match. Both send buttons validate and store the typed e-mail, record the
 * restart choice and the send flag in OutData, then pass ExceptData to DialogLauncher.RunSend
 * before closing. The details link closes with DialogResult.Retry.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using PridaDex.Options;

namespace PridaDex.Dialogs.Main.MsStyle
{
    public partial class MSDialog : BaseDialog
    {
        public MSDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ExceptData is assigned before UpdateLayout because the layout reads OutData.SendError
        /// and InData options from it.
        /// </summary>
        public MSDialog(ExceptionData logData)
        {
            InitializeComponent();
            ExceptData = logData;

            UpdateLayout();
        }

        /// <summary>
        /// Returns false only when the e-mail panel is visible and a non-empty address fails the
        /// pattern; the user sees an error box first, and callers then leave the dialog open. An
        /// empty address passes and is still saved, so it replaces the stored one.
        /// </summary>
        private bool SaveUserEmail()
        {
            // A hidden panel means no address was asked for, so nothing is checked or saved.
            if (!EmailAddressPanel.Visible)
                return true;

            if (!String.IsNullOrEmpty(Email.Text))
            {
                // Accepts local@domain, where the domain is either dot-separated labels ending in
                // two or more letters or a bracketed four-part numeric address.
                if (!Regex.IsMatch(Email.Text,
                    @"^(([^<>()[\]\\.,;:\s@\""]+(\.[^<>()[\]\\.,;:\s@\""]+)*)|(\"".+\""))@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\])|(([a-zA-Z\-0-9]+\.)+[a-zA-Z]{2,}))$"))
                {
                    System.Windows.Forms.MessageBox.Show(ExceptData.InData.Options.GetCustomText(PridaDex.MessageType.mtInvalidEmailMsg),
                                    ExceptData.InData.Options.GetCustomText(PridaDex.MessageType.mtErrorMsgCaption),
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }

            // UpdateLayout reads this same file to prefill the box, so the address carries over to
            // the next dialog.
            XmlFileData fileData = new XmlFileData(NorteRenMisc.GetRealFileName("Advanced.xml"));
            fileData["UserEmail"] = Email.Text;
            fileData.Save();

            ExceptData.OutData.UserEmail = Email.Text;
            // Writes the saved address into log item "3.3" of the last log entry, at index Count -
            // 1.
            ExceptData.InData.Log.SetSingleLineItemValue("3.3", fileData["UserEmail"], ExceptData.InData.Log.Count - 1);

            return true;
        }

        /// <summary>
        /// This is the vertical space the control takes, margins included. For example, a height of
        /// 20 with top and bottom margins of 3 gives 26.
        /// </summary>
        public int ControlHeight(Control control)
        {
            return control.Height + control.Margin.Top + control.Margin.Bottom;
        }

        public void UpdateLayout()
        {
            this.SuspendLayout();
            
            //Restart
            bool showRestart = ArrangeRestartControl(Restart);

            //ErrorMessage
            ArrangeErrorControl(ErrorMessage);
            // Scales the one-line height by the line count, so 13 pixels and 3 lines give 39.
            // ContentsResized may later set the exact content height.
            ErrorMessage.Height = ErrorMessage.Height * ErrorMessage.Lines.Length;
            
            //SendErrorReport
            ArrangeSendControl(SendErrorReport, null);

            // The e-mail panel is shown only when sending is already enabled in OutData.
            bool IsSendOptionVisible = ExceptData.OutData.SendError;
            bool showReproduceText = 0 != (ExceptData.InData.Options.LogOptions &
                LogOptions.loAppendReproduceText);

            XmlFileData fileData = new XmlFileData(NorteRenMisc.GetRealFileName("Advanced.xml"));

            EmailAddressPanel.Visible = IsSendOptionVisible;
            Email.Text = fileData["UserEmail"];

            //ReproduceText
            ReproduceTextPanel.Visible = showReproduceText;

            //CustomButton
            ArrangeHelpControl(Help);

            // Half the width difference is one side border, and the height difference minus two
            // side borders is the title bar. For example, Width 316 with client width 300 gives 8;
            // Height 500 with client height 450 gives 50 - 16 = 34 taken off.
            int borderWidth = (this.Width - this.ClientSize.Width) / 2;
            int borderHeight = this.Height - this.ClientSize.Height - 2 * borderWidth;

            this.Height -= borderHeight;

            // Each hidden panel's full height, margins included, is taken off the form, and a
            // shown restart box adds its own height.
            if (!IsSendOptionVisible)
                this.Height -= ControlHeight(EmailAddressPanel);

            if (!showReproduceText)
                this.Height -= ControlHeight(ReproduceTextPanel);

            if (showRestart)
                this.Height += ControlHeight(Restart);

            this.ResumeLayout();
        }

        /// <summary>
        /// Sets Retry, the only DialogResult this file assigns, and then closes.
        /// </summary>
        private void errorDetailsLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            //operate with error details
            this.DialogResult = DialogResult.Retry;
            this.Close();
        }

        /// <summary>
        /// Makes the given colour transparent in the error bitmap, then sets every caption from the
        /// options' custom texts.
        /// </summary>
        private void exceptionDialogSimple_Load(object sender, EventArgs e)
        {
            ((Bitmap)(ErrorImage.Image)).MakeTransparent(Color.FromArgb(255, 251, 82));

            Text = ExceptData.InData.Options.GetCustomText(PridaDex.MessageType.mtDialog_Caption);

            // With tbRestart the checkbox gets the restart caption; with any other value it gets
            // the terminate caption.
            if (ExceptData.InData.Options.TerminateBtnOperation == TerminateBtnOperation.tbRestart)
                Restart.Text = ExceptData.InData.Options.GetCustomText(PridaDex.MessageType.mtMSDialog_RestartCaption);
            else
                Restart.Text = ExceptData.InData.Options.GetCustomText(PridaDex.MessageType.mtMSDialog_TerminateCaption);

            Help.Text = ExceptData.InData.Options.GetCustomText(PridaDex.MessageType.mtDialog_CustomButtonCaption);

            SendErrorReport.Visible = IsSendOptionShowed();
            SendErrorReport.Text = ExceptData
                .InData
                .Options.GetCustomText(PridaDex.MessageType.mtMSDialog_SendButtonCaption);

            // When sending is not offered, this button becomes a plain OK button.
            if (IsSendOptionShowed())
                DontSend.Text = ExceptData
                    .InData
                    .Options.GetCustomText(PridaDex.MessageType.mtMSDialog_NoSendButtonCaption);
            else
                DontSend.Text = ExceptData
                    .InData
                    .Options.GetCustomText(PridaDex.MessageType.mtDialog_OKButtonCaption);

            TopMessage.Text = ExceptData.InData.Options.GetCustomText(PridaDex.MessageType.mtMSDialog_ErrorMsgCaption);
            ErrorReportInfoTitle.Text = ExceptData
                .InData
                .Options.GetCustomText(PridaDex.MessageType.mtMSDialog_PleaseCaption);
            ErrorReportInfo.Text = ExceptData
                .InData
                .Options.GetCustomText(PridaDex.MessageType.mtMSDialog_DescriptionCaption);
            ErrorDetailsLinkTitle.Text = ExceptData
                .InData
                .Options.GetCustomText(PridaDex.MessageType.mtMSDialog_SeeDetailsCaption);
            ErrorDetailsLink.Text = ExceptData
                .InData
                .Options.GetCustomText(PridaDex.MessageType.mtMSDialog_SeeClickCaption);
            ReproduceTitle.Text = ExceptData
                .InData
                .Options.GetCustomText(PridaDex.MessageType.mtMSDialog_HowToReproduceCaption);
            EmailTitle.Text = ExceptData
                .InData
                .Options.GetCustomText(PridaDex.MessageType.mtMSDialog_EmailCaption);
        }

        /// <summary>
        /// When sending is not offered, the click runs the send path instead, so SendError becomes
        /// true and the reproduce text is copied.
        /// </summary>
        private void dontSend_Click(object sender, EventArgs e)
        {
            if (!IsSendOptionShowed())
            {
                sendErrorReport_Click(sender, e);
                return;
            }

            if (!SaveUserEmail())
                return;

            // Hides the form before RunSend is called and closes it afterwards.
            this.Hide();

            // TerminateOrRestart is overwritten only when the box is checked; otherwise OutData
            // keeps its earlier value.
            if (Restart.Checked)
                ExceptData.OutData.TerminateOrRestart = ExceptData.InData.Options.TerminateBtnOperation;

            ExceptData.OutData.SendError = false;
            DialogLauncher.RunSend(ExceptData);

            this.Close();
        }

        private void sendErrorReport_Click(object sender, EventArgs e)
        {
            if (!SaveUserEmail())
                return;

            this.Hide();

            if (Restart.Checked)
                ExceptData.OutData.TerminateOrRestart = ExceptData.InData.Options.TerminateBtnOperation;

            ExceptData.OutData.SendError = true;
            ExceptData.OutData.ReproduceText = Reproduce.Text;
            DialogLauncher.RunSend(ExceptData);

            this.Close();
        }

        /// <summary>
        /// Sets the box to its content height and grows the form by the same amount; for example,
        /// 39 to 52 adds 13. When the box shrinks, the form keeps its size.
        /// </summary>
        private void errorMessage_ContentsResized(object sender, ContentsResizedEventArgs e)
        {
            int oldControlHeight = ((RichTextBox)sender).Height;
            int newControlHeight = e.NewRectangle.Height;
            ((RichTextBox)sender).Height = newControlHeight;

            int controlHeightIncrease = newControlHeight - oldControlHeight;
            if (controlHeightIncrease > 0)
                this.Height += controlHeightIncrease;
        }

        /// <summary>
        /// The dialog closes only when CallCustomButtonClickNotify returns true.
        /// </summary>
        private void help_Click(object sender, EventArgs e)
        {
            if (ExceptionHandler.CallCustomButtonClickNotify())
                this.Close();
        }
    }
}
