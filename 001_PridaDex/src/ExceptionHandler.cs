/*
 * Catches exceptions for a Windows Forms or ASP.NET host and turns each one into an ExceptionData
 * record for DialogLauncher. Activate hooks the UI-thread and AppDomain exception events and loads
 * options from an embedded .eof resource or from web.eof, and HandleException is the entry point
 * for code that calls in by hand. Each path that has an exception reaches InternalHandleException.
 * It stores the exception in shared static state, lets registered NorteRen components veto it, and
 * seeds the in, out and check data. The Call* methods pass that same stored exception and options
 * to every registered component. If either event handler throws while handling, a plain-text dump
 * is written and a message box offers the stack.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Threading;

using PridaDex.Log;
using PridaDex.Dialogs.Main;
using PridaDex.Exceptions;
using PridaDex.Options;
using System.Net.Sockets;

namespace PridaDex
{
    /// <summary>
    /// Filled by InternalHandleException before the dialog opens; IsWeb is true only when the call
    /// came from HandleAspNetException, and Log is left null there.
    /// </summary>
    public class ExceptionInData
    {
        public bool IsWeb;
        public Assembly ExceptionAssembly;
        public Exception Error;
        public String BugID;
        public String ErrorMessage;
        public LogFile Log;
        public NorteRenOptions Options;
        public ProcessModuleCollection ModulesList;
        public Process [] ProcessesList;
    }

    /// <summary>
    /// InternalHandleException seeds these defaults, and HandleAspNetException then waits until
    /// LogText becomes non-empty.
    /// </summary>
    public class ExceptionOutData
    {
        public String LogText;
        public Boolean SendError;
        public Boolean SendScreenshot;
        public Boolean CopyToClipboard;
        public TerminateBtnOperation TerminateOrRestart;
        public String ReproduceText;
        public String UserEmail;
    }

    public class ExceptionCheckData
    {
        public Boolean ShowExceptionDialog;
    }

    public class ExceptionData
    {
        public ExceptionInData InData;
        public ExceptionOutData OutData;
        public ExceptionCheckData CheckData;
    }

    public static class ExceptionHandler
    {
        /// <summary>
        /// Makes unhandledExceptionFunction handle exceptions from several threads one at a time.
        /// </summary>
        static Mutex _mutex = new Mutex();

        public static NorteRenOptions CurrentNorteRenOptions
        {
            get { return _currentOptions; }
        }

        public static List<NorteRen> NorteRenComponents
        {
            get { return _norteRenComponents; }
            set { _norteRenComponents = value; }
        }

        /// <summary>
        /// Starts as a placeholder instance; each InternalHandleException call replaces it, and the
        /// Call* methods read it from here.
        /// </summary>
        private static Exception _currentException = new Exception();
        /// <summary>
        /// Default options until Activate replaces them with the loaded ones.
        /// </summary>
        private static NorteRenOptions _currentOptions = new NorteRenOptions("");

        /// <summary>
        /// Set before each InternalHandleException call; under ASP.NET extractResourceFile searches
        /// this assembly for the options resource.
        /// </summary>
        private static Assembly exceptionAssembly = null;

        static bool _is_profiler_active = false;
        static Dictionary<string, DateTime> _profiler_checkpoints = null;

        /// <summary>
        /// Each NorteRen component adds itself here under a lock when it is built and removes
        /// itself on Dispose; the Call* methods walk it in registration order.
        /// </summary>
        static List<NorteRen> _norteRenComponents = new List<NorteRen>();

        /// <summary>
        /// Fallback for failures inside handling: it writes a dump under AppData and ignores any
        /// error while doing so, then still shows a Yes/No box that defaults to No.
        /// </summary>
        private static void NorteRenUnhandledException(Exception e)
        {
            String logDir = Environment.ExpandEnvironmentVariables(@"%AppData%\NorteRen for Visual Studio\Error Logs");
            try
            {
                // The same timestamp goes into the dump header and the file name, so a file's name
                // matches its contents.
                String now = DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss");
                if(!Directory.Exists(logDir))
                {
                    Directory.CreateDirectory(logDir);
                }
                StringBuilder sb = new StringBuilder("NorteRen.NET crash dump on: ");
                sb.Append(now);
                sb.AppendLine();
                sb.AppendLine("Exception message:");
                sb.AppendLine(e.Message);
                sb.AppendLine("Call stack:");
                sb.Append(e.StackTrace);
                String filePath = logDir + @"/NorteRen_ErrorDump_" + now + ".log";
                File.WriteAllText(filePath, sb.ToString());
            }
            catch (Exception)
            {
                // nothing to do here
            }
            if(MessageBox.Show(
                String.Format("NorteRen has encountered an internall error and a log is saved in\n{0}.\nDo you want to see the complete call stack now?\n", logDir),
                "NorteRen.NET", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                MessageBox.Show(String.Format("{0}:\n{1}", e.Message, e.StackTrace), "NorteRen.NET");
            }
        }

        private static void threadExceptionHandler(Object sender, ThreadExceptionEventArgs e)
        {
            try
            {
                exceptionAssembly = e.Exception.TargetSite.Module.Assembly;
                InternalHandleException(e.Exception, false);
            }
            catch (Exception err)
            {
                NorteRenUnhandledException(err);
            }
        }

        /// <summary>
        /// After handling, a terminating exception waits for dialog threads and then exits with
        /// code 1, so the dialog's work finishes before the process ends.
        /// </summary>
        private static void unhandledExceptionFunction(Object sender, UnhandledExceptionEventArgs args)
        {
            _mutex.WaitOne();
            try
            {
                Exception e = (Exception)args.ExceptionObject;

                exceptionAssembly = e.TargetSite.Module.Assembly;
                InternalHandleException(e, false);

                if (args.IsTerminating)
                {
                    DialogLauncher.WaitThreadsToFinish();
                    Environment.Exit(1);
                }
            }
            catch (Exception err)
            {
                NorteRenUnhandledException(err);
            }
            _mutex.ReleaseMutex();
        }

        /// <summary>
        /// &amp; is replaced first so that the entities added later are not escaped again: "a&lt;b"
        /// becomes "a&amp;lt;b", whereas doing &amp; last would give "a&amp;amp;lt;b". Each pair of
        /// spaces becomes two &amp;nbsp;, and only CRLF pairs gain a &lt;br&gt;.
        /// </summary>
        public static String TextToHtml(String src)
        {
            if (src == null || src == "")
                return "";

            return src
                .Replace("&", "&amp;")
                .Replace("\"", "&quot;")
                .Replace("'", "&#039;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("  ", "&nbsp;&nbsp;")
                .Replace("\r\n", "<br>\r\n");
        }

        /// <summary>
        /// Puts the escaped, trimmed report into the layout's placeholder, prepends a title when
        /// needed, and appends an ID comment and a button that goes back one page.
        /// </summary>
        private static String CreateHTMLByLayout(String Layout, String Text, String Title)
        {
            int n;
            // Rewrites the first placeholder, whatever its letter case, to the exact spelling,
            // because the later Replace is case-sensitive.
            n = Layout.ToLower().IndexOf("<%HTML_TAG%>".ToLower());
            if (n > -1)
                Layout = Layout.Remove(n, "<%HTML_TAG%>".Length).Insert(n, "<%HTML_TAG%>");

            // A missing <title>, or a </title> found before it (a missing one gives -1), causes a
            // title element built from Title to be prepended.
            n = Layout.ToLower().IndexOf("<title>");
            int e = Layout.ToLower().IndexOf("</title>");
            if (n < 0 || e < n)
                Layout = String.Format("<title>{0}</title>", Title) + Layout;

            // String.Format not working because string contains {
            Layout = Layout.Replace("<%HTML_TAG%>", TextToHtml(Text.Trim()));
            
            // NorteRen ID
            int id = unchecked((int)(UInt32.MaxValue * (long)new Random().Next()));
            // The id is a random non-negative int times UInt32.MaxValue, keeping the low 32 bits:
            // Next() = 1 gives 4294967295, which becomes -1 and prints as ffffffff.
            String idStr = String.Format("<!-- NorteRen ID: {0:x8} -->", id);

            return Layout + idStr + "<br><input type=button value=\"OK\" OnClick=\"history.go(-1)\" style=\"width:75;height25;z-index:100;font-style:normal;font-size:10pt;text-decoration:none;\">";
        }

        /// <summary>
        /// Hooks both exception events and then loads options; extractOptionsFile handles its own
        /// failures, so a bad options source leaves default options and does not throw here.
        /// </summary>
        public static void Activate()
        {
            Application.ThreadException += new ThreadExceptionEventHandler(threadExceptionHandler);
            try
            {
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            }
            catch (InvalidOperationException)
            {
                // Ignore: Application has already been started
            }
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(unhandledExceptionFunction);

            _currentOptions = extractOptionsFile();
        }

        public static void CallCustomDataRequest(FieldList dataFields)
        {
            foreach (NorteRen norteRenComponent in NorteRenComponents)
            {
                norteRenComponent.CustomDataRequestInvoker(_currentException, _currentOptions, dataFields);
            }
        }

        public static void CallCustomWebFieldsRequest(FieldList webFields)
        {
            foreach (NorteRen norteRenComponent in NorteRenComponents)
            {
                norteRenComponent.CustomWebFieldsRequestInvoker(_currentException, _currentOptions, webFields);
            }
        }

        /// <summary>
        /// Every component is called, even after one asks to close; the result is true if any of
        /// them did.
        /// </summary>
        public static bool CallCustomButtonClickNotify()
        {
            bool result = false;

            foreach (NorteRen norteRenComponent in NorteRenComponents)
            {
                bool closeDialog = false;
                norteRenComponent.CustomButtonClickNotifyInvoker(_currentException, _currentOptions, ref closeDialog);
                if (closeDialog)
                {
                    result = true;
                }
            }
            return result;
        }

        public static void CallAttachedFilesRequest(StringList attachedFiles)
        {
            foreach (NorteRen norteRenComponent in NorteRenComponents)
            {
                norteRenComponent.AttachedFilesRequestInvoker(_currentException, _currentOptions, attachedFiles);
            }
        }

        /// <summary>
        /// Returns true at the first component that sets retry, and false when there are no
        /// components or none asks to retry.
        /// </summary>
        public static bool CallExceptionErrorNotify(EurekaActionType action)
        {
            foreach (NorteRen stockedNorteRen in NorteRenComponents)
            {
                bool retry = false;

                stockedNorteRen.ExceptionErrorNotifyInvoker(_currentException, _currentOptions, action, ref retry);

                if (retry)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The first component that clears execute vetoes the action, and later components are not
        /// asked.
        /// </summary>
        public static bool CallExceptionActionNotifyEvent(EurekaActionType action)
        {
            foreach (NorteRen stockedNorteRen in NorteRenComponents)
            {
                bool execute = true;

                stockedNorteRen.ExceptionActionNotifyInvoker(_currentException, _currentOptions, action, ref execute);

                if (!execute)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same veto rule; a false result makes InternalHandleException drop the report before any
        /// data is gathered.
        /// </summary>
        public static bool CallExceptionNotifyEvent()
        {
            foreach (NorteRen stockedNorteRen in NorteRenComponents)
            {
                bool execute = true;

                stockedNorteRen.ExceptionNotifyInvoker(_currentException, _currentOptions, ref execute);

                if (!execute)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the first manifest resource whose name ends with resourceName, ignoring case.
        /// Under ASP.NET the assembly searched is exceptionAssembly, which stays null until a
        /// handler sets it, and in that case the result is null.
        /// </summary>
        private static Stream extractResourceFile(String resourceName)
        {
            if (resourceName == null || resourceName.Length == 0)
            {
                return null;
            }

            bool isAspNet = NorteRenMisc.IsAspNetApp();
            String[] resources;
            Assembly assembly = isAspNet ? exceptionAssembly : Assembly.GetEntryAssembly ();

            if (assembly != null)
            {
                resources = assembly.GetManifestResourceNames();
                foreach (String resource in resources)
                {
                    if (resource.ToLower().EndsWith(resourceName.ToLower()))
                    {
                        return assembly.GetManifestResourceStream(resource);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Sources in order: an embedded resource ending in .eof, then web.eof under the ASP.NET
        /// root. Otherwise the thrown exception lands in the catch, which, like any load failure,
        /// yields default options.
        /// </summary>
        private static NorteRenOptions extractOptionsFile()
        {
            try
            {
                NorteRenOptions optionsFile;
                Stream resourceFile = extractResourceFile(".eof");
                if (resourceFile != null)
                {
                    optionsFile = new NorteRenOptions(resourceFile);
                }
                else if (NorteRenMisc.IsAspNetApp())
                {
                    optionsFile = new NorteRenOptions(NorteRenMisc.AspNetAppRoot() + @"\web.eof");
                }
                else
                {
                    throw new Exception("No Options File Data");
                }
                return optionsFile;
            }
            catch (Exception)
            {
                return new NorteRenOptions(""); //Returns a file with default options
            }
        }

        /// <summary>
        /// GetCallingAssembly records the assembly of the method that called HandleException; that
        /// assembly becomes the report's ExceptionAssembly and the ASP.NET resource source.
        /// </summary>
        public static void HandleException(Exception error)
        {
            exceptionAssembly = Assembly.GetCallingAssembly();

            if (NorteRenMisc.IsAspNetApp())
            {
                HandleAspNetException(error);
            }
            else
            {
                HandleNotAspNetException(error);
            }

            return;
        }

        private static void HandleAspNetException(Exception error)
        {
            // A null error here means the server's last error is used, preferring its inner
            // exception; with no last error there is nothing to report.
            if (error == null)
            {
                if (HttpContext.Current.Server.GetLastError() != null)
                {
                    if (HttpContext.Current.Server.GetLastError().InnerException != null)
                        error = HttpContext.Current.Server.GetLastError().InnerException;
                    else
                        error = HttpContext.Current.Server.GetLastError().GetBaseException();
                }
                else
                    return;
            }

            NorteRenOptions localOptions = _currentOptions;

            // Send info
            ExceptionData ed = InternalHandleException(error, true);
            // Null means a component vetoed the report, so the server error is not cleared and no
            // page is written.
            if (ed == null) 
            {
                return;
            }

            // Polls every 10 ms with no timeout until the dialog side fills LogText, which
            // InternalHandleException seeded as empty.
            do
            {
                Thread.Sleep(10);
            }
            while (ed.OutData.LogText == "");
            // Get HTML Text
            String bugText = ed.OutData.LogText;

            // Get txt for creating the HTML
            String LayoutText = localOptions.HtmlLayout; ;
            String TitleText = ed.InData.Options.GetCustomText(MessageType.mtDialog_Caption);

            String htmlText = CreateHTMLByLayout(LayoutText, bugText, TitleText);

            //Make not show exception page
            HttpContext.Current.Server.ClearError();

            HttpContext.Current.Response.Write(htmlText);
            //! bug 3931: HTTP Transfer Fault
            //! http://support.microsoft.com/kb/321766/en-us
            try
            {
                HttpContext.Current.Response.End();
            }
            catch 
            {
                //! Catch here the ThreadAbortException
            }
        }

        private static void HandleNotAspNetException(Exception ex)
        {
            InternalHandleException(ex, false);
        }

        /// <summary>
        /// Shows a splash form and pumps messages once so it paints; the splash closes on both the
        /// veto path and the normal path. Returns null on a veto, otherwise the record passed to
        /// DialogLauncher.
        /// </summary>
        private static ExceptionData InternalHandleException(Exception ex, bool isAspNet)
        {
            var splash = new SplashForm();
            splash.Show();
            Application.DoEvents();
            var cmdParams = Environment.GetCommandLineArgs();
            // Profiling is on only when the first argument after the program path is exactly
            // /EL_PROFILE.
            _is_profiler_active = cmdParams.Length > 1 && cmdParams[1] == "/EL_PROFILE";
            if (_is_profiler_active)
            {
                _profiler_checkpoints = new Dictionary<string, DateTime>();
                _profiler_checkpoints.Add("Start", DateTime.Now);
            }

            // Must be stored before the notify call, because every Call* method reads the
            // exception from this field.
            _currentException = ex;

            if (!CallExceptionNotifyEvent())
            {
                splash.Close();
                return null;
            }

            ExceptionData exceptionData = new ExceptionData();
            
            exceptionData.InData = new ExceptionInData();
            exceptionData.OutData = new ExceptionOutData();
            exceptionData.CheckData = new ExceptionCheckData();

            exceptionData.InData.ExceptionAssembly = exceptionAssembly;

            exceptionData.InData.IsWeb = isAspNet;
            exceptionData.InData.Error = _currentException;
            // Error, IsWeb and ExceptionAssembly are already set at this point, so GetExceptionID
            // can use them.
            exceptionData.InData.BugID = SystemInfo.GetExceptionID(exceptionData);
            exceptionData.InData.ErrorMessage = exceptionData.InData.Error.Message;

            exceptionData.InData.Log = null;

            exceptionData.InData.Options = _currentOptions;

            exceptionData.InData.ModulesList = SystemInfo.GetLoadedModulesInfo();
            exceptionData.InData.ProcessesList = SystemInfo.GetProcessesInfo();

            exceptionData.OutData.LogText = "";
            exceptionData.OutData.CopyToClipboard = false;
            
            // Sending is on if either email or web sending is configured; a screenshot also needs
            // the sndSendScreenshot bit, so with both modes off SendScreenshot is false.
            exceptionData.OutData.SendError = (_currentOptions.EMailSendMode != EmailSendMode.esmNoSend)
                                              || (_currentOptions.WebSendMode != WebSendMode.wsmNoSend);
            exceptionData.OutData.SendScreenshot = exceptionData.OutData.SendError &&
                                                   ((_currentOptions.CommonSendOptions &
                                                     CommonSendOptions.sndSendScreenshot) != 0);
            exceptionData.OutData.TerminateOrRestart = TerminateBtnOperation.tbNone;
            exceptionData.OutData.ReproduceText = "";
            exceptionData.OutData.UserEmail = "";

            exceptionData.CheckData.ShowExceptionDialog = false;
            Profile("Initialization finished", false);

            splash.Close();

            DialogLauncher.DisplayExceptionDialog(exceptionData);
            return exceptionData;
        }

        /// <summary>
        /// Records named timestamps; isEnd adds Done and shows them all. Dictionary.Add throws on a
        /// repeated key, so each name can be used once per handled exception, because the
        /// dictionary is rebuilt each time profiling starts.
        /// </summary>
        public static void Profile(string Action, bool isEnd)
        {
            if (!(_is_profiler_active && _profiler_checkpoints != null))
                return;

            if (isEnd)
            {
                _profiler_checkpoints.Add("Done", DateTime.Now);
                string showingProfile = null;
                foreach (var checkpoint in _profiler_checkpoints)
                {
                    showingProfile += checkpoint.Key + " : " + checkpoint.Value.ToString() + "\n";
                }
                MessageBox.Show(showingProfile, "NorteRen Profiler", MessageBoxButtons.OK, MessageBoxIcon.Information);

            }
            else
                _profiler_checkpoints.Add (Action, DateTime.Now);
        }
    }
}
