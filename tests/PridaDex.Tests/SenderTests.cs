using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using PridaDex.Dialogs.Send;
using Xunit;

namespace PridaDex.Tests
{
    /// <summary>
    /// Zipping and sending the report from HandleException, with no exception dialog, to servers
    /// this test starts on 127.0.0.1.
    /// </summary>
    public class SenderTests : ReportTest
    {
        public SenderTests()
        {
            Options.ExceptionDialogType = ExceptionDialogType.edtNone;
        }

        /// <summary>
        /// The bytes of the multipart part whose file name is given.
        /// </summary>
        private static byte[] UploadedFile(string body, string fileName)
        {
            int start = body.IndexOf("filename=\"" + fileName + "\"");
            Assert.True(start >= 0, "no " + fileName + " in the upload");
            // The part's bytes start after the blank line ending its headers; +4 skips "\r\n\r\n".
            start = body.IndexOf("\r\n\r\n", start) + 4;
            // The part ends at the CRLF before the next boundary line.
            int end = body.IndexOf("\r\n--", start);
            // Latin-1 turns each character back into the byte HttpFake read it from.
            return Encoding.GetEncoding("iso-8859-1").GetBytes(body.Substring(start, end - start));
        }

        private static List<string> ZipEntries(byte[] zip, string password = null)
        {
            using (var file = new ZipFile(new MemoryStream(zip)))
            {
                // Null for archives that have no password.
                file.Password = password;
                var names = new List<string>();
                foreach (ZipEntry entry in file)
                {
                    names.Add(entry.Name);
                    // Reading every entry checks the archive (and the password) in full.
                    using (var s = file.GetInputStream(entry))
                        s.CopyTo(Stream.Null);
                }
                return names;
            }
        }

        private void SendTo(WebSendMode mode, string url, int port)
        {
            Options.WebSendMode = mode;
            Options.WebURL = url;
            Options.WebPort = (ushort)port;
        }

        [Fact]
        public void Http_upload_posts_the_zipped_log_xml_copy_and_screenshot_while_the_send_dialog_shows()
        {
            bool dialogOpen = false;
            using (var web = new HttpFake(r =>
            {
                // This runs on the server thread during the upload; |= keeps the flag true once
                // the dialog has been seen.
                dialogOpen |= Application.OpenForms.OfType<SendDialog>().Any();
                return new HttpFake.Reply();
            }))
            using (var norteRen = new NorteRen())
            {
                // The test assembly is attached, so its file name must turn up in the zip.
                norteRen.AttachedFilesRequest += (error, options, files) => files.Add(typeof(SenderTests).Assembly.Location);
                norteRen.CustomWebFieldsRequest += (error, options, fields) => fields.Add("machine", "scanner-7");
                SendTo(WebSendMode.wsmHTTP, web.Url + "reports/upload.php", web.Port);
                Options.CommonSendOptions = CommonSendOptions.sndShowSendDialog | CommonSendOptions.sndSendScreenshot | CommonSendOptions.sndSendXMLLogCopy;
                // Without this password the zip entries cannot be read.
                Options.ZipPassword = "zip-secret";

                Report("belt stopped");

                var upload = web.Requests.Single(r => r.Page == "reports/upload.php");
                Assert.Equal("POST", upload.Method);
                // The custom field arrives as its own form part.
                Assert.Contains("name=\"machine\";\r\n\r\nscanner-7", upload.Body);
                var entries = ZipEntries(UploadedFile(upload.Body, "ErrorReport.zip"), "zip-secret");
                Assert.Contains(Path.GetFileName(typeof(SenderTests).Assembly.Location), entries);
                Assert.Contains(entries, e => e.EndsWith(".el"));
                Assert.Contains(entries, e => e.EndsWith(".xml"));
                Assert.Contains("Screenshot.png", entries);
                Assert.True(dialogOpen);
                // The send dialog closes after the upload; the pause and DoEvents let the close go
                // through before the check.
                System.Threading.Thread.Sleep(200);
                Application.DoEvents();
                Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is SendDialog);
            }
        }

        [Fact]
        public void Xml_copy_of_the_log_is_well_formed_when_the_message_has_markup()
        {
            using (var web = new HttpFake(r => new HttpFake.Reply()))
            {
                SendTo(WebSendMode.wsmHTTP, web.Url + "upload.php", web.Port);
                Options.CommonSendOptions = CommonSendOptions.sndSendXMLLogCopy;

                Report("jam at <belt 2> & \"tray\"");

                byte[] zip = UploadedFile(web.Requests.Single(r => r.Page == "upload.php").Body, "ErrorReport.zip");
                using (var file = new ZipFile(new MemoryStream(zip)))
                {
                    ZipEntry entry = file.Cast<ZipEntry>().Single(e => e.Name.EndsWith(".xml"));
                    var xml = System.Xml.Linq.XDocument.Load(file.GetInputStream(entry));
                    Assert.Contains(xml.Descendants("Line"), l => (string)l.Attribute("Value") == "jam at <belt 2> & \"tray\"");
                }
            }
        }

        [Fact]
        public void Http_upload_failure_is_retried_when_the_host_asks()
        {
            int calls = 0;
            // Only the first request to upload.php gets 500; the && keeps other pages from
            // counting as calls.
            using (var web = new HttpFake(r => r.Page == "upload.php" && ++calls == 1 ? new HttpFake.Reply { Status = 500 } : new HttpFake.Reply()))
            using (var norteRen = new NorteRen())
            {
                var retried = new List<EurekaActionType>();
                norteRen.ExceptionErrorNotify += (Exception error, NorteRenOptions options, EurekaActionType action, ref bool retry) =>
                {
                    retried.Add(action);
                    // Asking for a retry makes the second attempt succeed, so the handler is
                    // called once.
                    retry = true;
                };
                SendTo(WebSendMode.wsmHTTP, web.Url + "upload.php", web.Port);

                Report();

                Assert.Equal(EurekaActionType.atSendingWebMessage, retried.Single());
                // Two requests: the failed one and the retry.
                Assert.Equal(2, web.Requests.Count(r => r.Page == "upload.php"));
            }
        }

        [Fact]
        public void Ftp_upload_stores_the_zip_in_the_given_folder()
        {
            using (var ftp = new FtpListener())
            {
                // The folder comes from the URL path, which is why the file's key starts with
                // "incoming/".
                SendTo(WebSendMode.wsmFTP, "ftp://127.0.0.1/incoming", ftp.Port);
                Options.WebUserID = "reporter";
                Options.WebPassword = "secret";

                Report();

                // Commands holds the raw lines, so the exact "USER reporter" text is checked.
                Assert.Contains("USER reporter", ftp.Commands);
                byte[] zip = ftp.Files["incoming/ErrorReport.zip"];
                Assert.Contains(ZipEntries(zip), e => e.EndsWith(".el"));
            }
        }

        [Fact]
        public void Smtp_refusal_asks_the_host_to_retry_and_shows_the_failure()
        {
            using (var smtp = new SmtpListener { RefuseRecipients = true })
            using (var norteRen = new NorteRen())
            using (var driver = new DialogDriver())
            {
                var retried = new List<EurekaActionType>();
                // The handler leaves retry as given.
                norteRen.ExceptionErrorNotify += (Exception error, NorteRenOptions options, EurekaActionType action, ref bool retry) => retried.Add(action);
                Options.EMailSendMode = EmailSendMode.esmSMTPClient;
                Options.SMTPHost = "127.0.0.1";
                Options.SMTPPort = (ushort)smtp.Port;
                Options.EMailAddresses = "support@example.test";
                Options.CommonSendOptions = CommonSendOptions.sndShowSuccessFailureMsg;
                // The SMTP error box, then the failure message.
                driver.OnMessageBox().OnMessageBox();

                Report();

                // With the recipients refused, no message is stored.
                Assert.Empty(smtp.Messages);
                Assert.Equal(EurekaActionType.atSendingEmail, retried.Single());
                // The last box shown is the failure message.
                Assert.Equal(Options.GetCustomText(MessageType.mtSend_FailureMsg), driver.MessageBoxTexts.Last());
            }
        }

        [Fact]
        public void Smtp_message_keeps_a_line_of_one_dot_and_short_attachment_lines()
        {
            using (var smtp = new SmtpListener())
            {
                Options.EMailSendMode = EmailSendMode.esmSMTPClient;
                Options.SMTPHost = "127.0.0.1";
                Options.SMTPPort = (ushort)smtp.Port;
                Options.EMailAddresses = "support@example.test";
                // A line of just one dot would end SMTP DATA early unless the sender doubles it;
                // the text after it must still arrive.
                Options.EMailMessage = "Steps:\r\n.\r\nThe belt stopped.";

                Report();

                string message = smtp.Messages.Single();
                Assert.Contains("The belt stopped.", message);
                Assert.Contains("filename=\"ErrorReport.zip\"", message);
                // SMTP allows at most 998 characters on a line.
                Assert.All(message.Split(new[] { "\r\n" }, StringSplitOptions.None), line => Assert.True(line.Length <= 998));
            }
        }
    }
}
