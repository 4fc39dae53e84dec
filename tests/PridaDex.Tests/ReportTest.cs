using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PridaDex.Tests
{
    /// <summary>
    /// Each test starts from the default options (as ExceptionHandler.Activate leaves them when no
    /// options file is embedded), writes its log into a folder of its own and keeps the user's data
    /// folder out of reach.
    /// </summary>
    public abstract class ReportTest : IDisposable
    {
        private static bool activated;
        protected readonly string Folder;
        protected readonly NorteRenOptions Options;

        protected ReportTest()
        {
            // Not straight in the temp folder: the log path is joined with a backslash, which on Mono
            // stays part of the file name, and the temp copy of the log must not land on it.
            Folder = Path.Combine(Path.GetTempPath(), "pridadex-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            // The data folder (Advanced.xml, advanced.xml) follows the XDG config folder on Mono.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, "config"));
            if (!activated)
            {
                ExceptionHandler.Activate();
                activated = true;
            }
            Options = ExceptionHandler.CurrentNorteRenOptions;
            Options.Assign(new NorteRenOptions(""));
            Options.CustomizedTexts = new NorteRenOptions("").CustomizedTexts;
            Options.ExceptionFilters = new System.Collections.Generic.List<EurekaExceptionFilter>();
            Options.OutputPath = Folder;
            // The modules and processes sections read every process of the machine; only the test
            // of those sections keeps them.
            Options.LogOptions = LogOptions.loNone;
            Options.CommonSendOptions = 0;
        }

        /// <summary>
        /// Throws and catches an exception so it carries a stack trace, then reports it the way the
        /// program does.
        /// </summary>
        protected static Exception Report(string message = "boom")
        {
            try
            {
                throw new InvalidOperationException(message);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
                return e;
            }
        }

        protected string LogText()
        {
            string file = Options.LogFileName();
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        public virtual void Dispose()
        {
            try
            {
                File.Delete(Options.LogFileName());
                Directory.Delete(Folder, true);
            }
            catch
            {
            }
        }
    }
}
