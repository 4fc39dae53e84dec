using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PridaDex.Dialogs.Main.MsStyle;
using Xunit;

namespace PridaDex.Tests
{
    public class DialogTests : ReportTest
    {
        [Fact]
        public void MsStyle_dialog_sends_the_report_by_smtp_with_the_hosts_hooks_firing()
        {
            using (var smtp = new SmtpListener())
            using (var norteRen = new NorteRen())
            using (var driver = new DialogDriver())
            {
                var actions = new System.Collections.Generic.List<EurekaActionType>();
                norteRen.ExceptionActionNotify += (Exception error, NorteRenOptions options, EurekaActionType action, ref bool execute) => actions.Add(action);
                Options.ExceptionDialogType = ExceptionDialogType.edtMSClassic;
                Options.EMailSendMode = EmailSendMode.esmSMTPClient;
                Options.SMTPHost = "127.0.0.1";
                Options.SMTPPort = (ushort)smtp.Port;
                Options.EMailAddresses = "support@example.test";
                Options.EMailSubject = "Crash: %_EM%";
                driver.On<MSDialog>(d => DialogDriver.Click(d, "SendErrorReport"));

                Report("disk full");

                Assert.True(driver.Done, string.Join(",", driver.Seen));
                Assert.Single(smtp.Messages);
                Assert.Contains("Subject: Crash: disk full", smtp.Messages[0]);
                Assert.Contains("filename=\"ErrorReport.zip\"", smtp.Messages[0]);
                Assert.Contains("RCPT TO:<support@example.test>", smtp.Commands);
                Assert.Contains(EurekaActionType.SendEmail, actions);
                Assert.Contains(EurekaActionType.BeforeSaveExceptionToSharedFolder, actions);
                Assert.Contains(EurekaActionType.AfterSaveExceptionToSharedFolder, actions);
                Assert.Contains("disk full", LogText());
            }
        }
    }
}
