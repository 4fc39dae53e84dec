using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PridaDex.Log;
using Xunit;

namespace PridaDex.Tests
{
    /// <summary>
    /// The rules a report follows: host veto, exception filters, duplicates, the log's size and
    /// the options file.
    /// </summary>
    public class RuleTests : ReportTest
    {
        public RuleTests()
        {
            // With no dialog nothing blocks the test waiting for a click.
            Options.ExceptionDialogType = ExceptionDialogType.edtNone;
        }

        private static void ThrowFromOnePlace(string message)
        {
            throw new InvalidOperationException(message);
        }

        /// <summary>
        /// Reports faults thrown from the same place, so they carry the same bug ID.
        /// </summary>
        private static void ReportSameFault(string message)
        {
            try
            {
                // Both calls reach the throw through the same frames; only the message differs.
                ThrowFromOnePlace(message);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        [Fact]
        public void Host_that_declines_the_exception_stops_the_report()
        {
            using (var norteRen = new NorteRen())
            {
                // Setting handled to false declines the exception.
                norteRen.ExceptionNotify += (Exception error, NorteRenOptions options, ref bool handled) => handled = false;

                Report();

                // A declined exception leaves no log at all.
                Assert.False(File.Exists(Options.LogFileName()));
            }
        }

        [Fact]
        public void Matching_filter_replaces_the_message_and_terminates_unless_the_host_cancels()
        {
            using (var web = new HttpFake(r => new HttpFake.Reply()))
            using (var norteRen = new NorteRen())
            {
                var terminating = new List<TerminateBtnOperation>();
                norteRen.ExceptionActionNotify += (Exception error, NorteRenOptions options, EurekaActionType action, ref bool execute) =>
                {
                    if (action == EurekaActionType.atTerminating)
                    {
                        // Recording the action and clearing execute keeps the test process from
                        // being terminated.
                        terminating.Add(TerminateBtnOperation.tbTerminate);
                        execute = false;
                    }
                };
                // This dialog type would block; the matching filter's fdtNone must keep it from
                // showing.
                Options.ExceptionDialogType = ExceptionDialogType.edtMSClassic;
                // Listed first, with a class other than the thrown one, so the report has to pass
                // over it to reach the second filter.
                Options.ExceptionFilters.Add(new EurekaExceptionFilter { ExceptionClassName = typeof(ArgumentException).FullName, DialogType = FilterDialogType.fdtMSClassic });
                Options.ExceptionFilters.Add(new EurekaExceptionFilter
                {
                    ExceptionClassName = typeof(InvalidOperationException).FullName,
                    DialogType = FilterDialogType.fdtNone,
                    ExceptionMessage = "Known scanner fault",
                    ActionType = FilterActionType.fatTerminate,
                });
                Options.WebSendMode = WebSendMode.wsmHTTP;
                Options.WebURL = web.Url + "upload.php";
                Options.WebPort = (ushort)web.Port;

                Report("raw driver text");

                // No dialog was shown (it would have blocked); the report went out with the
                // filter's message.
                Assert.Single(web.Requests, r => r.Page == "upload.php");
                // The report must carry the filter's message, not the thrown one.
                Assert.Equal("Known scanner fault", Environment.GetEnvironmentVariable("_EM"));
                Assert.Single(terminating);
            }
        }

        [Fact]
        public void Duplicate_errors_are_logged_but_sent_once_when_asked()
        {
            using (var web = new HttpFake(r => new HttpFake.Reply()))
            {
                Options.WebSendMode = WebSendMode.wsmHTTP;
                Options.WebURL = web.Url + "upload.php";
                Options.WebPort = (ushort)web.Port;
                // This replaces loNone from the base class.
                Options.LogOptions = LogOptions.loNoDuplicateErrors;

                ReportSameFault("first");
                ReportSameFault("second");
                Report("elsewhere");

                // Two sends: "first" and "elsewhere"; "second" has the same bug ID as "first".
                Assert.Equal(2, web.Requests.Count(r => r.Page == "upload.php"));
                // All three reports are still logged.
                Assert.Equal(3, new LogFile(Options.LogFileName()).Count);
            }
        }

        [Fact]
        public void Log_holds_the_modules_and_processes_sections_by_default()
        {
            // The defaults bring back the sections the base class turned off.
            Options.LogOptions = new NorteRenOptions("").LogOptions;

            Report();

            string log = LogText();
            Assert.Contains(Options.GetCustomText(MessageType.mtDialog_ModulesHeader) + ":", log);
            Assert.Contains(Options.GetCustomText(MessageType.mtDialog_ProcessesHeader) + ":", log);
            // The running process's own name must show up in the processes section.
            Assert.Contains(System.Diagnostics.Process.GetCurrentProcess().ProcessName, log);
        }

        [Fact]
        public void Log_keeps_only_the_newest_reports()
        {
            Options.ErrorsNumberToSave = 2;

            Report("one");
            Report("two");
            Report("three");

            var log = new LogFile(Options.LogFileName());
            // Three reports with a limit of 2 drop the oldest; the rest are in order, oldest
            // first.
            Assert.Equal(2, log.Count);
            Assert.Contains("two", log.GetItem(0));
            Assert.Contains("three", log.GetItem(1));
        }

        [Fact]
        public void Log_with_a_limit_of_zero_still_keeps_the_new_report()
        {
            Options.ErrorsNumberToSave = 0;

            Report("one");
            Report("two");

            var log = new LogFile(Options.LogFileName());
            // A limit of 0 still keeps the newest report, so the count is 1, not 0.
            Assert.Equal(1, log.Count);
            Assert.Contains("two", log.GetItem(0));
        }

        [Fact]
        public void Options_file_reads_back_what_was_saved()
        {
            var saved = new NorteRenOptions("");
            saved.EMailSendMode = EmailSendMode.esmSMTPSSLClient;
            // Markup characters check that the password is read back exactly.
            saved.SMTPPassword = "p<a>ss";
            saved.SMTPPort = 587;
            saved.CommonSendOptions = CommonSendOptions.sndSendScreenshot | CommonSendOptions.sndShowSendDialog;
            saved.ShowOptions = ShowOption.soAppName | ShowOption.soExcMessage;
            saved.AppendLogs = false;
            saved.SetCustomText(MessageType.mtDialog_Caption, "Scanner error");
            // Values that differ from the defaults, so reading them back proves they were stored.
            saved.ExceptionFilters.Add(new EurekaExceptionFilter { ExceptionClassName = "System.IO.IOException", ActionType = FilterActionType.fatRestart, Active = false });
            var stream = new MemoryStream();
            saved.SaveToStream(stream);
            string text = System.Text.Encoding.UTF8.GetString(stream.ToArray());
            // The stream is rewound before the options read it.
            stream.Position = 0;

            var loaded = new NorteRenOptions(stream);

            // The saved text must not hold the password in its XML-escaped form.
            Assert.DoesNotContain("p&lt;a&gt;ss", text);
            Assert.Equal(EmailSendMode.esmSMTPSSLClient, loaded.EMailSendMode);
            Assert.Equal("p<a>ss", loaded.SMTPPassword);
            Assert.Equal(587, loaded.SMTPPort);
            Assert.Equal(saved.CommonSendOptions, loaded.CommonSendOptions);
            Assert.Equal(saved.ShowOptions, loaded.ShowOptions);
            Assert.False(loaded.AppendLogs);
            Assert.Equal("Scanner error", loaded.GetCustomText(MessageType.mtDialog_Caption));
            var filter = Assert.Single(loaded.ExceptionFilters);
            Assert.Equal("System.IO.IOException", filter.ExceptionClassName);
            Assert.Equal(FilterActionType.fatRestart, filter.ActionType);
            Assert.False(filter.Active);
        }
    }
}
