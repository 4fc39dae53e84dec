using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PridaDex.Dialogs.Main.MessageBox;
using PridaDex.Dialogs.Main.MsStyle;
using PridaDex.Dialogs.Main.NorteRen;
using Xunit;

namespace PridaDex.Tests
{
    /// <summary>
    /// The exception dialogs, shown by HandleException as the program calls it and answered from
    /// a timer.
    /// </summary>
    public class DialogTests : ReportTest
    {
        private void SendBySmtp(SmtpListener smtp)
        {
            // Points the report's mail at the local listener. The tests then check the recipient
            // and commands the listener received.
            Options.EMailSendMode = EmailSendMode.esmSMTPClient;
            Options.SMTPHost = "127.0.0.1";
            Options.SMTPPort = (ushort)smtp.Port;
            Options.EMailAddresses = "support@example.test";
        }

        [Fact]
        public void MsStyle_dialog_sends_the_report_by_smtp_with_the_hosts_hooks_firing()
        {
            using (var smtp = new SmtpListener())
            using (var norteRen = new NorteRen())
            using (var driver = new DialogDriver())
            {
                var actions = new List<EurekaActionType>();
                // Records every action the host is told of, in order. execute is left as it is, so
                // each action goes ahead.
                norteRen.ExceptionActionNotify += (Exception error, NorteRenOptions options, EurekaActionType action, ref bool execute) => actions.Add(action);
                SendBySmtp(smtp);
                Options.ExceptionDialogType = ExceptionDialogType.edtMSClassic;
                // From the assertion below, the subject "Crash: %_EM%" with the message "disk
                // full" is expected to arrive as "Crash: disk full".
                Options.EMailSubject = "Crash: %_EM%";
                Options.SMTPUserID = "reporter";
                Options.SMTPPassword = "secret";
                // Steps are queued before Report, so the timer finds the dialog once its modal
                // loop is running.
                driver.On<MSDialog>(d => DialogDriver.Click(d, "SendErrorReport"));

                Report("disk full");

                // On failure, the message lists the forms that did appear.
                Assert.True(driver.Done, string.Join(",", driver.Seen));
                Assert.Single(smtp.Messages);
                Assert.Contains("Subject: Crash: disk full", smtp.Messages[0]);
                Assert.Contains("filename=\"ErrorReport.zip\"", smtp.Messages[0]);
                Assert.Contains("RCPT TO:<support@example.test>", smtp.Commands);
                // The password must appear Base64-encoded from its ASCII bytes in the client's
                // commands: "secret" becomes "c2VjcmV0".
                Assert.Contains(Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("secret")), smtp.Commands);
                // 018 stops its own logging around the log save and allows the e-mail.
                Assert.Contains(EurekaActionType.SendEmail, actions);
                // The Before action must come earlier in the list than the After action.
                Assert.True(actions.IndexOf(EurekaActionType.BeforeSaveExceptionToSharedFolder) < actions.IndexOf(EurekaActionType.AfterSaveExceptionToSharedFolder));
                Assert.Contains("disk full", LogText());
            }
        }

        [Fact]
        public void MessageBox_style_shows_the_error_then_saves_the_log()
        {
            using (var driver = new DialogDriver())
            {
                Options.ExceptionDialogType = ExceptionDialogType.edtMessageBox;
                // Answers the message box with its first button.
                driver.OnMessageBox();

                Report("printer jammed");

                Assert.True(driver.Done, string.Join(",", driver.Seen));
                // Single fails when no message box, or more than one, was answered.
                Assert.Contains("printer jammed", driver.MessageBoxTexts.Single());
                Assert.Contains("printer jammed", LogText());
            }
        }

        [Fact]
        public void Detailed_dialog_asks_for_the_steps_and_copies_the_report_to_the_clipboard()
        {
            using (var driver = new DialogDriver())
            {
                Options.ExceptionDialogType = ExceptionDialogType.edtNorteRen;
                // The |= keeps the dialog options already set and adds detailed mode.
                Options.ExceptionDialogOptions |= ExceptionDialogOptions.edoShowInDetailedMode;
                // Assignment replaces every log option with this one flag, which the reproduce
                // text in the log depends on.
                Options.LogOptions = LogOptions.loAppendReproduceText;
                // The queue order means the request dialog step is only tried after this dialog's
                // OK has been posted.
                driver.On<NorteRenDialog>(d =>
                {
                    DialogDriver.Find<CheckBox>(d, "CopyToClipboard").Checked = true;
                    DialogDriver.Click(d, "OK");
                });
                driver.On<RequestDialog>(r =>
                {
                    DialogDriver.Find<TextBox>(r, "txtReproduce").Text = "Scan two boxes at once";
                    DialogDriver.Click(r, "OK");
                });

                Report("camera lost");

                Assert.True(driver.Done, string.Join(",", driver.Seen));
                string log = LogText();
                Assert.Contains("camera lost", log);
                Assert.Contains("Scan two boxes at once", log);
                // The Windows Forms clipboard needs the test thread to be STA; on another thread
                // GetText throws.
                Assert.Contains("camera lost", Clipboard.GetText());
            }
        }

        [Fact]
        public void Detailed_dialog_outside_detailed_mode_opens_the_message_box_dialog()
        {
            using (var driver = new DialogDriver())
            {
                Options.ExceptionDialogType = ExceptionDialogType.edtNorteRen;
                // Close matches the NorteRen dialog even when hidden, and it is only tried after
                // the message box dialog's OK.
                driver.On<MessageBoxDialog>(d => DialogDriver.Click(d, "OK")).Close<NorteRenDialog>();

                Report("scale offline");

                Assert.True(driver.Done, string.Join(",", driver.Seen));
                Assert.Contains("scale offline", LogText());
            }
        }

        [Fact]
        public void Dialog_closes_itself_after_the_set_seconds_and_sends_nothing()
        {
            // Every request gets an empty reply. The fake is only there to show that nothing was
            // uploaded.
            using (var web = new HttpFake(r => new HttpFake.Reply()))
            using (var driver = new DialogDriver())
            {
                Options.ExceptionDialogType = ExceptionDialogType.edtMSClassic;
                Options.WebSendMode = WebSendMode.wsmHTTP;
                Options.WebURL = web.Url + "upload.php";
                Options.WebPort = (ushort)web.Port;
                // No step is queued, so only the dialog's own one-second timer should close it,
                // long before the driver's 30-second deadline.
                Options.AutoCloseDialogSecs = 1;

                DateTime start = DateTime.Now;
                Report("timeout");

                // The 0.9 lower bound shows the dialog waited about the set second. The 20 upper
                // bound fails the test if the driver had to close it after 30 seconds.
                Assert.InRange((DateTime.Now - start).TotalSeconds, 0.9, 20);
                Assert.Contains("MSDialog", driver.Seen);
                Assert.DoesNotContain(web.Requests, r => r.Page == "upload.php");
                Assert.Contains("timeout", LogText());
            }
        }

        [Fact]
        public void Restart_chosen_in_the_dialog_is_asked_of_the_host_which_can_cancel_it()
        {
            using (var norteRen = new NorteRen())
            using (var driver = new DialogDriver())
            {
                var terminating = new List<TerminateBtnOperation>();
                ExceptionData seen = null;
                norteRen.ExceptionActionNotify += (Exception error, NorteRenOptions options, EurekaActionType action, ref bool execute) =>
                {
                    if (action == EurekaActionType.atTerminating)
                    {
                        // This relies on atTerminating arriving after the dialog step has set
                        // seen; before that, seen is null and this line throws.
                        terminating.Add(seen.OutData.TerminateOrRestart);
                        // Cancelled here, or the test host would restart.
                        execute = false;
                    }
                };
                Options.ExceptionDialogType = ExceptionDialogType.edtMSClassic;
                Options.TerminateBtnOperation = TerminateBtnOperation.tbRestart;
                Options.ErrorsNumberToShowTerminateBtn = 0;
                driver.On<MSDialog>(d =>
                {
                    seen = d.ExceptData;
                    DialogDriver.Find<CheckBox>(d, "Restart").Checked = true;
                    DialogDriver.Click(d, "DontSend");
                });

                Report();

                Assert.True(driver.Done, string.Join(",", driver.Seen));
                Assert.Equal(TerminateBtnOperation.tbRestart, seen.OutData.TerminateOrRestart);
                // Assert.Single also checks that the host was asked exactly once.
                Assert.Equal(TerminateBtnOperation.tbRestart, Assert.Single(terminating));
            }
        }
    }
}
