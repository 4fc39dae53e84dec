/*
 * Shows an exception's details in a resizable tabbed window: the log text, a call stack built from
 * the whole exception chain, the modules loaded in the current process, and the processes running
 * on the machine. The constructor that takes exception data calls UpdateLayout, which restores
 * window bounds and column widths through LoadFromFile, arranges the optional controls and fills
 * every list. The Load handler then applies the custom captions. Resize and Move keep the four
 * bounds fields current, and FormClosed writes them through SaveToFile with the column widths, to
 * the same file name that LoadFromFile reads. OK, Restart and Details each pass the checkbox
 * choices on, to ExceptData.OutData or to MessageBoxDialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Reflection;
using PridaDex;
using PridaDex.Dialogs.Main.MessageBox;
using PridaDex.Options;

namespace PridaDex.Dialogs.Main.NorteRen
{
    public partial class NorteRenDialog : BaseDialog
    {
        /// <summary>
        /// The window's last bounds while it was in the Normal state. They are kept apart from the
        /// live Width, Height, Top and Left so that a maximized or minimized window still saves the
        /// size it returns to.
        /// </summary>
        private int _height;
        private int _left;
        private int _top;
        private int _width;

        /// <summary>
        /// Only builds the controls. ExceptData is not assigned and UpdateLayout is not called, yet
        /// the Load handler reads ExceptData.InData, so the data has to be supplied before the form
        /// is shown.
        /// </summary>
        public NorteRenDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order matters: the controls must exist, and ExceptData must be set, before
        /// UpdateLayout reads the options and fills the lists.
        /// </summary>
        public NorteRenDialog(ExceptionData exceptData)
        {
            InitializeComponent();
            ExceptData = exceptData;
            UpdateLayout();
        }

        /// <summary>
        /// Reads the layout file as plain text and looks for each value with a regex on its tag
        /// instead of parsing XML, so every tag is optional and a missing tag falls back to a
        /// default. The pattern \d+ matches digits only, so a saved negative coordinate such as
        /// &lt;FormLeft&gt;-1200&lt;/FormLeft&gt; does not match and Left keeps its current value.
        /// A digit run too large for int makes int.Parse throw, and this method does not catch it.
        /// </summary>
        public void LoadFromFile(string fileName)
        {
            // SaveToFile passes its name through the same call, so both methods resolve the name
            // to one path.
            fileName = NorteRenMisc.GetRealFileName(fileName);
            string strFile = "";
            try
            {
                strFile = File.ReadAllText(fileName);
            }
            catch
            {
                // When the file cannot be read, only the window gets the default 961 x 628 size
                // and is centered. The column widths keep the values set in InitializeComponent.
                Width = 961;
                Height = 628;
                StartPosition = FormStartPosition.CenterScreen;
                return;
            }

            if (Regex.IsMatch(strFile, "<FormState>(\\d+)</FormState>"))
            {
                // The number is cast straight to FormWindowState with no range check, so 0, 1 and
                // 2 restore Normal, Minimized and Maximized.
                WindowState = (FormWindowState)(int.Parse(Regex.Match(strFile, "<FormState>(\\d+)</FormState>").Groups[1].Value));
            }

            if (Regex.IsMatch(strFile, "<FormLeft>(\\d+)</FormLeft>"))
            {
                // Left and Top only take effect when StartPosition ends up Manual, and that is
                // decided by the width and height blocks below. If both size tags are missing, the
                // form is centered and these restored coordinates are ignored.
                Left = int.Parse(Regex.Match(strFile, "<FormLeft>(\\d+)</FormLeft>").Groups[1].Value);
            }

            if (Regex.IsMatch(strFile, "<FormTop>(\\d+)</FormTop>"))
            {
                Top = int.Parse(Regex.Match(strFile, "<FormTop>(\\d+)</FormTop>").Groups[1].Value);
            }

            if (Regex.IsMatch(strFile, "<FormWidth>(\\d+)</FormWidth>"))
            {
                Width = int.Parse(Regex.Match(strFile, "<FormWidth>(\\d+)</FormWidth>").Groups[1].Value);
                StartPosition = FormStartPosition.Manual;
            }
            else
            {
                Width = 961;
                StartPosition = FormStartPosition.CenterScreen;
            }

            // This block runs last, so it decides StartPosition. With FormWidth present but
            // FormHeight missing, Manual is overwritten by CenterScreen.
            if (Regex.IsMatch(strFile, "<FormHeight>(\\d+)</FormHeight>"))
            {
                Height = int.Parse(Regex.Match(strFile, "<FormHeight>(\\d+)</FormHeight>").Groups[1].Value);
                StartPosition = FormStartPosition.Manual;
            }
            else
            {
                Height = 628;
                StartPosition = FormStartPosition.CenterScreen;
            }

            if (Regex.IsMatch(strFile, "<CallStackAddressWidth>(\\d+)</CallStackAddressWidth>"))
            {
                // Widths are matched to columns by index, following the order used in
                // Columns.AddRange: 0 Address, 1 Module, 2 Unit, 3 Class, 4 Proc, 5 Line.
                // SaveToFile uses the same indices, so reordering the columns moves each saved
                // width to a different column.
                CallStackInfoList.Columns[0].Width = int.Parse(Regex.Match(strFile, "<CallStackAddressWidth>(\\d+)</CallStackAddressWidth>").Groups[1].Value);
            }
            else
            {
                CallStackInfoList.Columns[0].Width = 80;
            }

            if (Regex.IsMatch(strFile, "<CallStackModuleWidth>(\\d+)</CallStackModuleWidth>"))
            {
                CallStackInfoList.Columns[1].Width = int.Parse(Regex.Match(strFile, "<CallStackModuleWidth>(\\d+)</CallStackModuleWidth>").Groups[1].Value);
            }
            else
            {
                CallStackInfoList.Columns[1].Width = 90;
            }

            if (Regex.IsMatch(strFile, "<CallStackUnitWidth>(\\d+)</CallStackUnitWidth>"))
            {
                CallStackInfoList.Columns[2].Width = int.Parse(Regex.Match(strFile, "<CallStackUnitWidth>(\\d+)</CallStackUnitWidth>").Groups[1].Value);
            }
            else
            {
                CallStackInfoList.Columns[2].Width = 90;
            }

            if (Regex.IsMatch(strFile, "<CallStackClassWidth>(\\d+)</CallStackClassWidth>"))
            {
                CallStackInfoList.Columns[3].Width = int.Parse(Regex.Match(strFile, "<CallStackClassWidth>(\\d+)</CallStackClassWidth>").Groups[1].Value);
            }
            else
            {
                CallStackInfoList.Columns[3].Width = 90;
            }

            if (Regex.IsMatch(strFile, "<CallStackProcMethodWidth>(\\d+)</CallStackProcMethodWidth>"))
            {
                CallStackInfoList.Columns[4].Width = int.Parse(Regex.Match(strFile, "<CallStackProcMethodWidth>(\\d+)</CallStackProcMethodWidth>").Groups[1].Value);
            }
            else
            {
                CallStackInfoList.Columns[4].Width = 200;
            }

            if (Regex.IsMatch(strFile, "<CallStackLineWidth>(\\d+)</CallStackLineWidth>"))
            {
                CallStackInfoList.Columns[5].Width = int.Parse(Regex.Match(strFile, "<CallStackLineWidth>(\\d+)</CallStackLineWidth>").Groups[1].Value);
            }
            else
            {
                CallStackInfoList.Columns[5].Width = 60;
            }

            if (Regex.IsMatch(strFile, "<ModulesHandleWidth>(\\d+)</ModulesHandleWidth>"))
            {
                // Module column indices follow Columns.AddRange: 0 _Handle, 1 ModuleName, 2
                // Description, 3 Version, 4 _Size, 5 Modified, 6 Path.
                ModulesInfoList.Columns[0].Width = int.Parse(Regex.Match(strFile, "<ModulesHandleWidth>(\\d+)</ModulesHandleWidth>").Groups[1].Value);
            }
            else
            {
                ModulesInfoList.Columns[0].Width = 100;
            }

            if (Regex.IsMatch(strFile, "<ModulesNameWidth>(\\d+)</ModulesNameWidth>"))
            {
                ModulesInfoList.Columns[1].Width = int.Parse(Regex.Match(strFile, "<ModulesNameWidth>(\\d+)</ModulesNameWidth>").Groups[1].Value);
            }
            else
            {
                ModulesInfoList.Columns[1].Width = 120;
            }

            if (Regex.IsMatch(strFile, "<ModulesDescriptionWidth>(\\d+)</ModulesDescriptionWidth>"))
            {
                ModulesInfoList.Columns[2].Width = int.Parse(Regex.Match(strFile, "<ModulesDescriptionWidth>(\\d+)</ModulesDescriptionWidth>").Groups[1].Value);
            }
            else
            {
                ModulesInfoList.Columns[2].Width = 250;
            }

            if (Regex.IsMatch(strFile, "<ModulesVersionWidth>(\\d+)</ModulesVersionWidth>"))
            {
                ModulesInfoList.Columns[3].Width = int.Parse(Regex.Match(strFile, "<ModulesVersionWidth>(\\d+)</ModulesVersionWidth>").Groups[1].Value);
            }
            else
            {
                ModulesInfoList.Columns[3].Width = 80;
            }

            if (Regex.IsMatch(strFile, "<ModulesSizeWidth>(\\d+)</ModulesSizeWidth>"))
            {
                ModulesInfoList.Columns[4].Width = int.Parse(Regex.Match(strFile, "<ModulesSizeWidth>(\\d+)</ModulesSizeWidth>").Groups[1].Value);
            }
            else
            {
                ModulesInfoList.Columns[4].Width = 60;
            }

            if (Regex.IsMatch(strFile, "<ModulesModifiedWidth>(\\d+)</ModulesModifiedWidth>"))
            {
                ModulesInfoList.Columns[5].Width = int.Parse(Regex.Match(strFile, "<ModulesModifiedWidth>(\\d+)</ModulesModifiedWidth>").Groups[1].Value);
            }
            else
            {
                ModulesInfoList.Columns[5].Width = 100;
            }

            if (Regex.IsMatch(strFile, "<ModulesPathWidth>(\\d+)</ModulesPathWidth>"))
            {
                ModulesInfoList.Columns[6].Width = int.Parse(Regex.Match(strFile, "<ModulesPathWidth>(\\d+)</ModulesPathWidth>").Groups[1].Value);
            }
            else
            {
                ModulesInfoList.Columns[6].Width = 350;
            }

            if (Regex.IsMatch(strFile, "<ProcessesIDWidth>(\\d+)</ProcessesIDWidth>"))
            {
                // Process column indices follow Columns.AddRange: 0 ID, 1 ProcessName, 2
                // ProcessDescription, 3 ProcessVersion, 4 Memory, 5 Priority, 6 Threads, 7
                // ProcessPath.
                ProcessesInfoList.Columns[0].Width = int.Parse(Regex.Match(strFile, "<ProcessesIDWidth>(\\d+)</ProcessesIDWidth>").Groups[1].Value);
            }
            else
            {
                ProcessesInfoList.Columns[0].Width = 60;
            }

            if (Regex.IsMatch(strFile, "<ProcessesNameWidth>(\\d+)</ProcessesNameWidth>"))
            {
                ProcessesInfoList.Columns[1].Width = int.Parse(Regex.Match(strFile, "<ProcessesNameWidth>(\\d+)</ProcessesNameWidth>").Groups[1].Value);
            }
            else
            {
                ProcessesInfoList.Columns[1].Width = 100;
            }

            if (Regex.IsMatch(strFile, "<ProcessesDescriptionWidth>(\\d+)</ProcessesDescriptionWidth>"))
            {
                ProcessesInfoList.Columns[2].Width = int.Parse(Regex.Match(strFile, "<ProcessesDescriptionWidth>(\\d+)</ProcessesDescriptionWidth>").Groups[1].Value);
            }
            else
            {
                ProcessesInfoList.Columns[2].Width = 200;
            }

            if (Regex.IsMatch(strFile, "<ProcessesVersionWidth>(\\d+)</ProcessesVersionWidth>"))
            {
                ProcessesInfoList.Columns[3].Width = int.Parse(Regex.Match(strFile, "<ProcessesVersionWidth>(\\d+)</ProcessesVersionWidth>").Groups[1].Value);
            }
            else
            {
                ProcessesInfoList.Columns[3].Width = 100;
            }

            if (Regex.IsMatch(strFile, "<ProcessesMemoryWidth>(\\d+)</ProcessesMemoryWidth>"))
            {
                ProcessesInfoList.Columns[4].Width = int.Parse(Regex.Match(strFile, "<ProcessesMemoryWidth>(\\d+)</ProcessesMemoryWidth>").Groups[1].Value);
            }
            else
            {
                ProcessesInfoList.Columns[4].Width = 100;
            }

            if (Regex.IsMatch(strFile, "<ProcessesPriorityWidth>(\\d+)</ProcessesPriorityWidth>"))
            {
                ProcessesInfoList.Columns[5].Width = int.Parse(Regex.Match(strFile, "<ProcessesPriorityWidth>(\\d+)</ProcessesPriorityWidth>").Groups[1].Value);
            }
            else
            {
                ProcessesInfoList.Columns[5].Width = 100;
            }

            if (Regex.IsMatch(strFile, "<ProcessesThreadsWidth>(\\d+)</ProcessesThreadsWidth>"))
            {
                ProcessesInfoList.Columns[6].Width = int.Parse(Regex.Match(strFile, "<ProcessesThreadsWidth>(\\d+)</ProcessesThreadsWidth>").Groups[1].Value);
            }
            else
            {
                ProcessesInfoList.Columns[6].Width = 60;
            }

            if (Regex.IsMatch(strFile, "<ProcessesPathWidth>(\\d+)</ProcessesPathWidth>"))
            {
                ProcessesInfoList.Columns[7].Width = int.Parse(Regex.Match(strFile, "<ProcessesPathWidth>(\\d+)</ProcessesPathWidth>").Groups[1].Value);
            }
            else
            {
                ProcessesInfoList.Columns[7].Width = 350;
            }
        }

        /// <summary>
        /// Writes one tag per line, using exactly the tag names that LoadFromFile searches for.
        /// File.CreateText replaces any existing file. The bounds come from the tracked fields, not
        /// from the live properties, so a maximized window saves FormState 2 together with its last
        /// normal size.
        /// </summary>
        public void SaveToFile(string fileName)
        {
            fileName = NorteRenMisc.GetRealFileName(fileName);
            StreamWriter tw = File.CreateText(fileName);
            tw.WriteLine("<?xml version=\"1.0\"?>");
            tw.WriteLine("<AdvancedDialogLayout xmlns=\"AdvancedDialogLayout\">");
            // WindowState is written as its integer value so that LoadFromFile's digit pattern can
            // read it back.
            tw.WriteLine("  <FormState>" + (int)WindowState + "</FormState>");
            tw.WriteLine("  <FormLeft>" + _left + "</FormLeft>");
            tw.WriteLine("  <FormTop>" + _top + "</FormTop>");
            tw.WriteLine("  <FormWidth>" + _width + "</FormWidth>");
            tw.WriteLine("  <FormHeight>" + _height + "</FormHeight>");
            tw.WriteLine("  <CallStackAddressWidth>" + CallStackInfoList.Columns[0].Width + "</CallStackAddressWidth>");
            tw.WriteLine("  <CallStackModuleWidth>" + CallStackInfoList.Columns[1].Width + "</CallStackModuleWidth>");
            tw.WriteLine("  <CallStackUnitWidth>" + CallStackInfoList.Columns[2].Width + "</CallStackUnitWidth>");
            tw.WriteLine("  <CallStackClassWidth>" + CallStackInfoList.Columns[3].Width + "</CallStackClassWidth>");
            tw.WriteLine("  <CallStackProcMethodWidth>" + CallStackInfoList.Columns[4].Width + "</CallStackProcMethodWidth>");
            tw.WriteLine("  <CallStackLineWidth>" + CallStackInfoList.Columns[5].Width + "</CallStackLineWidth>");
            tw.WriteLine("  <ModulesHandleWidth>" + ModulesInfoList.Columns[0].Width + "</ModulesHandleWidth>");
            tw.WriteLine("  <ModulesNameWidth>" + ModulesInfoList.Columns[1].Width + "</ModulesNameWidth>");
            tw.WriteLine("  <ModulesDescriptionWidth>" + ModulesInfoList.Columns[2].Width + "</ModulesDescriptionWidth>");
            tw.WriteLine("  <ModulesVersionWidth>" + ModulesInfoList.Columns[3].Width + "</ModulesVersionWidth>");
            tw.WriteLine("  <ModulesSizeWidth>" + ModulesInfoList.Columns[4].Width + "</ModulesSizeWidth>");
            tw.WriteLine("  <ModulesModifiedWidth>" + ModulesInfoList.Columns[5].Width + "</ModulesModifiedWidth>");
            tw.WriteLine("  <ModulesPathWidth>" + ModulesInfoList.Columns[6].Width + "</ModulesPathWidth>");
            tw.WriteLine("  <ProcessesIDWidth>" + ProcessesInfoList.Columns[0].Width + "</ProcessesIDWidth>");
            tw.WriteLine("  <ProcessesNameWidth>" + ProcessesInfoList.Columns[1].Width + "</ProcessesNameWidth>");
            tw.WriteLine("  <ProcessesDescriptionWidth>" + ProcessesInfoList.Columns[2].Width + "</ProcessesDescriptionWidth>");
            tw.WriteLine("  <ProcessesVersionWidth>" + ProcessesInfoList.Columns[3].Width + "</ProcessesVersionWidth>");
            tw.WriteLine("  <ProcessesMemoryWidth>" + ProcessesInfoList.Columns[4].Width + "</ProcessesMemoryWidth>");
            tw.WriteLine("  <ProcessesPriorityWidth>" + ProcessesInfoList.Columns[5].Width + "</ProcessesPriorityWidth>");
            tw.WriteLine("  <ProcessesThreadsWidth>" + ProcessesInfoList.Columns[6].Width + "</ProcessesThreadsWidth>");
            tw.WriteLine("  <ProcessesPathWidth>" + ProcessesInfoList.Columns[7].Width + "</ProcessesPathWidth>");
            tw.WriteLine("</AdvancedDialogLayout>");
            tw.Close();
        }

        private void exceptionDialogAdvanced_Load(object sender, EventArgs e)
        {
            ((Bitmap)ErrorImage.Image).MakeTransparent(Color.FromArgb(255, 251, 82));

            // The options value is used directly as a tab index. If UpdateLayout removed the
            // Modules and Processes tabs, the index counts only the General and Call Stack pages
            // that remain.
            ExceptionTab.SelectedIndex = (int)ExceptData.InData.Options.ForegroundTab;

            //set localization strings before the dialog is visible
            Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_Caption);
            // The same button reads as either Restart or Terminate, depending on
            // TerminateBtnOperation. restart_Click stores that operation for the caller.
            if (ExceptData.InData.Options.TerminateBtnOperation == TerminateBtnOperation.tbRestart)
            {
                Restart.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_RestartButtonCaption);
            }
            else
            {
                Restart.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_TerminateButtonCaption);
            }
            // When Restart is hidden, Help moves into its slot so that no gap is left in the
            // bottom-left panel.
            if (!Restart.Visible) Help.Left = Restart.Left;
            Help.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_CustomButtonCaption);
            OK.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_OKButtonCaption);
            // The "<< " prefix is added in front of whatever custom caption is configured.
            Details.Text = "<< " + ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_DetailsButtonCaption);
            TabGeneral.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_GeneralCaption);
            GeneralInfoTitle.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_GeneralHeader);
            TabCallStack.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_CallStackCaption);
            CallStackInfoTitle.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_CallStackHeader);
            TabModules.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_ModulesCaption);
            ModulesInfoTitle.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_ModulesHeader);
            TabProcesses.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_ProcessesCaption);
            ProcessesInfoTitle.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_ProcessesHeader);
            SendErrorReport.Visible = IsSendOptionShowed();
            SendErrorReport.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_SendMessage);
            SendErrorReportAttachScreenshot.Visible = IsSendScreenshotOptionShowed();
            SendErrorReportAttachScreenshot.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_ScreenshotMessage);
            CopyToClipboard.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_CopyMessage);

            // The single & evaluates both conditions. EndPanel shrinks by one checkbox height only
            // when neither the screenshot option nor a support URL is shown, which removes the
            // empty row.
            if (!IsSendScreenshotOptionShowed() & String.IsNullOrEmpty(ExceptData.InData.Options.SupportURL)) EndPanel.Height -= SendErrorReportAttachScreenshot.Height;

            // Without the detailed-mode flag, this dialog immediately hands over to the compact
            // MessageBoxDialog through details_Click. The null arguments are safe here because
            // details_Click does not read them.
            if ((ExceptionDialogOptions.edoShowInDetailedMode & ExceptData.InData.Options.ExceptionDialogOptions) == 0)
                details_Click(null, null);

        }

        /// <summary>
        /// Called from the constructor. It restores the saved layout, arranges the optional
        /// controls, then fills the process, module and call-stack lists and the log text from
        /// ExceptData.
        /// </summary>
        public void UpdateLayout()
        {
            //update data in the controls.
            LoadFromFile("advanced.xml");

            ArrangeRestartControl(Restart);
            ArrangeHelpControl(Help);
            ArrangeSupportControl(SupportURL);
            // Right-aligns the link with a 4-pixel margin. For example, a 400-pixel panel and a
            // 150-pixel link give Left = 246.
            SupportURL.Left = EndRightPanel.Width - SupportURL.Width - 4;
            ArrangeCopyControl(CopyToClipboard);
            ArrangeSendControl(SendErrorReport, SendErrorReportAttachScreenshot);
            ArrangeScreenshotControl(SendErrorReportAttachScreenshot);
            // The Details button appears only when the edoShowDetailsButton bit is set in the
            // dialog options.
            Details.Visible = ((ExceptionDialogOptions.edoShowDetailsButton & ExceptData.InData.Options.ExceptionDialogOptions) != 0);

            //Add system info
            ProcessesInfoList.Items.Clear();

            // The Load handler sets this caption again. This earlier assignment covers use before
            // the form loads.
            TabProcesses.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtDialog_ProcessesCaption);

            // The Modules and Processes tabs both depend on the single
            // loSaveModulesAndProcessesSections bit. Without it, both pages are removed, which
            // shifts the index that the Load handler selects.
            if ((LogOptions.loSaveModulesAndProcessesSections & ExceptData.InData.Options.LogOptions) != LogOptions.loSaveModulesAndProcessesSections)
            {
                ExceptionTab.TabPages.Remove(TabProcesses);
                ExceptionTab.TabPages.Remove(TabModules);
            }
            else
            {

                // Array.Sort(keys, items) sorts the processes in step with their IDs. For example,
                // IDs 420, 4 and 88 are listed as 4, 88, 420.
                Process[] processes = Process.GetProcesses();
                int[] ids = new int[processes.Length];
                for (int i = 0; i < processes.Length; i++)
                {
                    ids[i] = processes[i].Id;
                }
                Array.Sort(ids, processes);
                foreach (Process process in processes)
                {
                    // Eight strings create the item text plus seven sub-items, so SubItems[0] to
                    // SubItems[7] line up with the eight process columns.
                    ListViewItem item = new ListViewItem(new string[8]);

                    item.ImageIndex = 0;

                    item.SubItems[0].Text = process.Id.ToString();
                    item.SubItems[1].Text = process.ProcessName;
                    // Reading MainModule can throw for processes this one may not inspect, such as
                    // system processes. Each such field has its own try block, so one failure
                    // leaves only that cell empty.
                    try
                    {
                        if (process.MainModule != null)
                        {
                            item.SubItems[2].Text = process.MainModule.FileVersionInfo.FileDescription;
                        }
                    }
                    catch
                    {
                        item.SubItems[2].Text = "";
                    }
                    try
                    {
                        if (process.MainModule != null)
                        {
                            item.SubItems[3].Text = process.MainModule.FileVersionInfo.FileVersion;
                        }
                    }
                    catch
                    {
                        item.SubItems[3].Text = "";
                    }

                    // Private bytes are divided by 1024 with integer truncation. For example,
                    // 52,428,800 bytes shows as "51200 Kb".
                    item.SubItems[4].Text = ((int)(process.PrivateMemorySize64 / 1024)).ToString() + " Kb";

                    try
                    {
                        // PriorityClass needs access to the process and can throw for the same
                        // protected processes, which leaves the cell blank.
                        item.SubItems[5].Text = process.PriorityClass.ToString();
                    }
                    catch
                    {
                        item.SubItems[5].Text = "";
                    }
                    item.SubItems[6].Text = process.Threads.Count.ToString();

                    try
                    {
                        if (process.MainModule != null)
                        {
                            // The greedy (.+)\\ pattern keeps everything before the last
                            // backslash. "C:\Windows\System32\svchost.exe" becomes
                            // "C:\Windows\System32", and a name with no backslash gives an empty
                            // string.
                            item.SubItems[7].Text = Regex.Match(process.MainModule.FileName, "(.+)\\\\").Groups[1].Value;
                        }
                    }
                    catch
                    {
                        item.SubItems[7].Text = "";
                    }

                    ProcessesInfoList.Items.Add(item);
                }

                // The modules are copied into an array so that Array.Sort can order them by base
                // address. ToInt64 gives keys that compare numerically whatever the pointer size.
                ProcessModuleCollection modules = Process.GetCurrentProcess().Modules;
                ProcessModule[] mods = new ProcessModule[modules.Count];
                for (int i = 0; i < mods.Length; i++)
                {
                    mods[i] = modules[i];
                }

                long[] baseAddress = new long[mods.Length];
                for (int i = 0; i < mods.Length; i++)
                {
                    baseAddress[i] = mods[i].BaseAddress.ToInt64();
                }
                Array.Sort(baseAddress, mods);

                foreach (ProcessModule m in mods)
                {
                    // Seven strings line up with the seven module columns.
                    ListViewItem item = new ListViewItem(new string[7]);
                    item.ImageIndex = 0;
                    // IntPtr.ToString shows the base address in decimal, not hex.
                    item.SubItems[0].Text = m.BaseAddress.ToString();
                    item.SubItems[1].Text = m.ModuleName;
                    item.SubItems[2].Text = m.FileVersionInfo.FileDescription;
                    item.SubItems[3].Text = m.FileVersionInfo.FileVersion;
                    // The size is read from the module file on disk and truncated to whole
                    // kilobytes.
                    item.SubItems[4].Text = ((int)(new FileInfo(m.FileName).Length / 1024)).ToString() + " Kb";
                    // The timestamp is formatted with the current culture.
                    item.SubItems[5].Text = System.IO.File.GetLastWriteTime(m.FileName).ToString();
                    item.SubItems[6].Text = Regex.Match(m.FileName, "(.+)\\\\").Groups[1].Value;
                    ModulesInfoList.Items.Add(item);
                }

            }

            //Add Exception or CallStack info
            CallStackInfoList.Items.Clear();


            // Walks from the outermost exception inward through InnerException. Each exception
            // gets its own ListViewGroup, keyed by its hash code and headed "Type - Message".
            System.Exception exceptObj = ExceptData.InData.Error;
            // Starts true and is ANDed with every frame's line check. It stays true when no frame
            // has line information, and also when there are no frames at all, and then the red
            // warning label is shown.
            bool callStackAllZeros = true;
            while (exceptObj != null)
            {
                ListViewGroup exceptInfo = CallStackInfoList.Groups.Add(exceptObj.GetHashCode().ToString(), exceptObj.GetType().ToString() + " - " + exceptObj.Message);

                StackTrace stackTrace = new StackTrace(exceptObj, true);
                // An exception that was never thrown has no frames. Its group is still added, but
                // left empty, and the walk moves on to the inner exception.
                if (stackTrace.GetFrames() == null)
                {
                    exceptObj = exceptObj.InnerException;
                    continue;
                }

                foreach (StackFrame frame in stackTrace.GetFrames())
                {
                    MethodBase m = frame.GetMethod();
                    string method = m.Name;
                    string className;
                    // Global or dynamic methods have no declaring type and are listed as
                    // "[External]".
                    if (m.DeclaringType == null)
                    {
                        className = "[External]";
                    }
                    else
                    {
                        className = m.DeclaringType.Namespace + "." + m.DeclaringType.Name;
                    }

                    // Builds a readable signature such as "Parse(String s, Int32 radix)". The
                    // first flag keeps a comma from appearing before the first parameter.
                    System.Reflection.ParameterInfo[] ps = m.GetParameters();
                    bool first = true;
                    method += "(";

                    foreach (System.Reflection.ParameterInfo p in ps)
                    {
                        if (!first)
                            method += ", ";

                        first = false;

                        method += p.ParameterType.Name + " " + p.Name;
                    }

                    method += ")";

                    // Without symbol files there is no source file name, so the module's full path
                    // is used instead and reduced to the part after the last backslash:
                    // "C:\app\Lib.dll" becomes "Lib.dll".
                    string _fileLine = System.IO.Path.GetFileName(frame.GetFileName());
                    if (String.IsNullOrEmpty(_fileLine))
                    {
                        _fileLine = m.Module.FullyQualifiedName;
                        if (_fileLine != null)
                        {
                            _fileLine = Regex.Match(_fileLine, ".+\\\\(.+)").Groups[1].Value;
                        }
                    }

                    // The line number is 0 when unknown. That value drives both the warning flag
                    // and the blank Line cell below.
                    string _lineNo = frame.GetFileLineNumber().ToString();
                    callStackAllZeros &= (_lineNo == "0");
                    string _colNo = frame.GetFileColumnNumber().ToString();

                    // Only an empty Source triggers the fallback; a null Source is kept. The
                    // fallback cuts the domain name at the first ", ", so "Tool.exe, extra"
                    // becomes "Tool.exe".
                    string _source = exceptObj.Source;
                    if (_source == "")
                    {
                        _source = System.IO.Path.GetFileName(AppDomain.CurrentDomain.FriendlyName);
                        int index = _source.IndexOf(", ");//this strips off version and other data in .net app names
                        if (index >= 0)
                            _source = _source.Remove(index, _source.Length - index);
                    }

                    // Six strings line up with the six call-stack columns. Image index 3 is the
                    // fourth entry in SmallImageList.
                    ListViewItem item = new ListViewItem(new string[6]);

                    item.ImageIndex = 3;

                    // Shows the IL offset as eight hex digits, so 0x2A becomes "0000002A". An
                    // unknown offset (-1) shows as "FFFFFFFF".
                    item.SubItems[0].Text = frame.GetILOffset().ToString("X8");
                    item.SubItems[1].Text = _source;
                    item.SubItems[2].Text = _fileLine;
                    item.SubItems[3].Text = className;
                    item.SubItems[4].Text = method;
                    // The "line[column]" form, for example "42[13]", is the format that
                    // CallStackInfoList_MouseDoubleClick splits back into numbers.
                    if (_lineNo != "0")
                    {
                        item.SubItems[5].Text = _lineNo + "[" + _colNo + "]";
                    }
                    else
                    {
                        item.SubItems[5].Text = "";
                    }

                    // The item must be in both collections: group membership sets which header it
                    // sits under, and a grouped item is only drawn if it is also in the ListView's
                    // Items.
                    exceptInfo.Items.Add(item);
                    CallStackInfoList.Items.Add(item);
                }
                exceptObj = exceptObj.InnerException;
            }

            //Add General info
            CallStackNumbersWarning.Visible = callStackAllZeros;

            // Shows the general section of the newest log entry, at index Count - 1.
            LogFileTextBox.Text = ExceptData.InData.Log.GetItemsGenerals(ExceptData.InData.Log.Count-1);
        }

        #region Event handle routine

        /// <summary>
        /// Swaps this dialog for the compact MessageBoxDialog and carries the three checkbox states
        /// across. This form stays hidden unless the other dialog returns Cancel. The states are
        /// copied back either way, and the screenshot box is re-enabled only while sending is
        /// checked.
        /// </summary>
        private void details_Click(object sender, EventArgs e)
        {
            MessageBoxDialog ebd = new MessageBoxDialog(ExceptData);
            ebd.CheckBox_SendChecked = SendErrorReport.Checked;
            ebd.CheckBox_AttachScreenshotChecked = SendErrorReportAttachScreenshot.Checked;
            ebd.CheckBox_CopyToClipboardChecked = CopyToClipboard.Checked;

            Visible = false;
            DialogResult dg = ebd.ShowDialog();
            if (dg == DialogResult.Cancel)
            {
                Visible = true;
            }

            SendErrorReport.Checked = ebd.CheckBox_SendChecked;
            SendErrorReportAttachScreenshot.Checked = ebd.CheckBox_AttachScreenshotChecked;
            SendErrorReportAttachScreenshot.Enabled = ebd.CheckBox_SendChecked;
            CopyToClipboard.Checked = ebd.CheckBox_CopyToClipboardChecked;
        }

        /// <summary>
        /// Hides the form first, then records the choices in OutData before RunSend receives
        /// ExceptData. When loAppendReproduceText is set, the reproduce text is collected before
        /// sending. Close then raises FormClosed, which saves the layout.
        /// </summary>
        private void oK_Click(object sender, EventArgs e)
        {
            Hide();

            ExceptData.OutData.CopyToClipboard = CopyToClipboard.Checked;
            ExceptData.OutData.SendError = SendErrorReport.Checked;
            ExceptData.OutData.SendScreenshot = SendErrorReportAttachScreenshot.Checked;

            if ((LogOptions.loAppendReproduceText & ExceptData.InData.Options.LogOptions) != 0)
            {
                RequestDialog ebr = new RequestDialog(ExceptData.InData.Options.GetCustomText(MessageType.mtReproduceDialog_Caption), ExceptData.InData.Options.GetCustomText(MessageType.mtReproduceDialog_Request), ExceptData.InData.Options.GetCustomText(MessageType.mtReproduceDialog_OKButtonCaption));
                ebr.ShowDialog();
                ExceptData.OutData.ReproduceText = ebr.ReproduceText;
            }

            DialogLauncher.RunSend(ExceptData);

            Close();

        }

        /// <summary>
        /// Closes only when the custom-button notification returns true. Otherwise the dialog stays
        /// open.
        /// </summary>
        private void help_Click(object sender, EventArgs e)
        {
            if (ExceptionHandler.CallCustomButtonClickNotify())
            {
                Close();
            }
        }

        /// <summary>
        /// Records the same choices as OK, plus which terminate or restart operation applies, and
        /// closes. Unlike OK, it does not call RunSend here.
        /// </summary>
        private void restart_Click(object sender, EventArgs e)
        {
            ExceptData.OutData.CopyToClipboard = CopyToClipboard.Checked;
            ExceptData.OutData.SendError = SendErrorReport.Checked;
            ExceptData.OutData.SendScreenshot = SendErrorReportAttachScreenshot.Checked;
            ExceptData.OutData.TerminateOrRestart = ExceptData.InData.Options.TerminateBtnOperation;
            Close();
        }

        private void SendErrorReport_CheckedChanged(object sender, EventArgs e)
        {
            // The screenshot option can only be changed while sending is checked.
            SendErrorReportAttachScreenshot.Enabled = SendErrorReport.Checked;

        }

        private void NorteRenDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Saves the layout to the same name the constructor loaded it from.
            SaveToFile("advanced.xml");
        }

        private void NorteRenDialog_Resize(object sender, EventArgs e)
        {
            // Bounds are captured only in the Normal state. A window shown at 800 x 600 at (100,
            // 50) and then maximized still saves 800, 600, 100 and 50.
            if (WindowState == FormWindowState.Normal)
            {
                _width = Width;
                _height = Height;
                _top = Top;
                _left = Left;
            }
        }

        #endregion

        /// <summary>
        /// Reads the focused call-stack row and passes its module, file, class, method, line and
        /// column to TcpSender.SendMessage.
        /// </summary>
        private void CallStackInfoList_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            ListView listview = (ListView)sender;
            if (listview == null) return;
            string s = listview.FocusedItem.SubItems[0].Text;
            string module = listview.FocusedItem.SubItems[1].Text;
            string unit = listview.FocusedItem.SubItems[2].Text;
            string _class = listview.FocusedItem.SubItems[3].Text;
            string proc = listview.FocusedItem.SubItems[4].Text;
            string line = listview.FocusedItem.SubItems[5].Text;
            // "42[13]".Split('[', ']') gives "42", "13" and "", so the line is 42 and the column
            // is 13. An empty Line cell gives 0 and 0.
            int lineNo = String.IsNullOrEmpty(line) ? 0 : int.Parse(line.Split(new char[] { '[', ']' })[0]);
            int colNo = String.IsNullOrEmpty(line) ? 0 : int.Parse(line.Split(new char[] { '[', ']' })[1]);

            PridaDex.Ipc.TcpSender.SendMessage(module, unit, _class, proc, lineNo, colNo);
        }

        private void NorteRenDialog_Move(object sender, EventArgs e)
        {
            // Moves reuse the resize logic, so a change of position alone is also recorded for
            // saving.
            NorteRenDialog_Resize(sender, e);
        }
    }
}
