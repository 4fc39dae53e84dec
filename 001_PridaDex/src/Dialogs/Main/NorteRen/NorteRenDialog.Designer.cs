using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PridaDex.Properties;

namespace PridaDex.Dialogs.Main.NorteRen
{
    partial class NorteRenDialog
    {
        private IContainer components = null;
        private TableLayoutPanel MainTable;
        private Panel TopPanel;
        private Label ErrorMessageTop;
        private PictureBox ErrorImage;
        private TableLayoutPanel BottomPanel;
        private Panel BottomCenterPanel;
        private Button OK;
        private Panel BottomRightPanel;
        private Button Details;
        private Panel BottomLeftPanel;
        private Button Help;
        private Button Restart;
        private Panel CenterPanel;
        private TabControl ExceptionTab;
        private TabPage TabGeneral;
        private Label GeneralInfoTitle;
        private TabPage TabCallStack;
        private Label CallStackInfoTitle;
        private TabPage TabModules;
        private ListView ModulesInfoList;
        private ColumnHeader _Handle;
        private ColumnHeader ModuleName;
        private ColumnHeader Description;
        private ColumnHeader Version;
        private ColumnHeader _Size;
        private ColumnHeader Modified;
        private ColumnHeader Path;
        private Label ModulesInfoTitle;
        private TabPage TabProcesses;
        private ListView ProcessesInfoList;
        private ColumnHeader ID;
        private ColumnHeader ProcessName;
        private ColumnHeader ProcessDescription;
        private ColumnHeader ProcessVersion;
        private ColumnHeader Memory;
        private ColumnHeader Priority;
        private ColumnHeader Threads;
        private ColumnHeader ProcessPath;
        private Label ProcessesInfoTitle;
        private Panel EndPanel;
        private TableLayoutPanel EndTable;
        private Panel EndRightPanel;
        private LinkLabel SupportURL;
        private CheckBox CopyToClipboard;
        private Panel EndLeftPanel;
        private CheckBox SendErrorReportAttachScreenshot;
        private CheckBox SendErrorReport;
        private ImageList SmallImageList;
        private TextBox LogFileTextBox;
        private Label CallStackNumbersWarning;
        private TableLayoutPanel tableLayoutPanel1;
        private ListView CallStackInfoList;
        private ColumnHeader Address;
        private ColumnHeader Module;
        private ColumnHeader Unit;
        private ColumnHeader Class;
        private ColumnHeader Proc;
        private ColumnHeader Line;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NorteRenDialog));
            this.MainTable = new System.Windows.Forms.TableLayoutPanel();
            this.TopPanel = new System.Windows.Forms.Panel();
            this.ErrorImage = new System.Windows.Forms.PictureBox();
            this.ErrorMessageTop = new System.Windows.Forms.Label();
            this.BottomPanel = new System.Windows.Forms.TableLayoutPanel();
            this.BottomCenterPanel = new System.Windows.Forms.Panel();
            this.OK = new System.Windows.Forms.Button();
            this.BottomRightPanel = new System.Windows.Forms.Panel();
            this.Details = new System.Windows.Forms.Button();
            this.BottomLeftPanel = new System.Windows.Forms.Panel();
            this.Help = new System.Windows.Forms.Button();
            this.Restart = new System.Windows.Forms.Button();
            this.CenterPanel = new System.Windows.Forms.Panel();
            this.ExceptionTab = new System.Windows.Forms.TabControl();
            this.TabGeneral = new System.Windows.Forms.TabPage();
            this.LogFileTextBox = new System.Windows.Forms.TextBox();
            this.GeneralInfoTitle = new System.Windows.Forms.Label();
            this.TabCallStack = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.CallStackInfoTitle = new System.Windows.Forms.Label();
            this.CallStackInfoList = new System.Windows.Forms.ListView();
            this.Address = new System.Windows.Forms.ColumnHeader();
            this.Module = new System.Windows.Forms.ColumnHeader();
            this.Unit = new System.Windows.Forms.ColumnHeader();
            this.Class = new System.Windows.Forms.ColumnHeader();
            this.Proc = new System.Windows.Forms.ColumnHeader();
            this.Line = new System.Windows.Forms.ColumnHeader();
            this.SmallImageList = new System.Windows.Forms.ImageList(this.components);
            this.CallStackNumbersWarning = new System.Windows.Forms.Label();
            this.TabModules = new System.Windows.Forms.TabPage();
            this.ModulesInfoList = new System.Windows.Forms.ListView();
            this._Handle = new System.Windows.Forms.ColumnHeader();
            this.ModuleName = new System.Windows.Forms.ColumnHeader();
            this.Description = new System.Windows.Forms.ColumnHeader();
            this.Version = new System.Windows.Forms.ColumnHeader();
            this._Size = new System.Windows.Forms.ColumnHeader();
            this.Modified = new System.Windows.Forms.ColumnHeader();
            this.Path = new System.Windows.Forms.ColumnHeader();
            this.ModulesInfoTitle = new System.Windows.Forms.Label();
            this.TabProcesses = new System.Windows.Forms.TabPage();
            this.ProcessesInfoList = new System.Windows.Forms.ListView();
            this.ID = new System.Windows.Forms.ColumnHeader();
            this.ProcessName = new System.Windows.Forms.ColumnHeader();
            this.ProcessDescription = new System.Windows.Forms.ColumnHeader();
            this.ProcessVersion = new System.Windows.Forms.ColumnHeader();
            this.Memory = new System.Windows.Forms.ColumnHeader();
            this.Priority = new System.Windows.Forms.ColumnHeader();
            this.Threads = new System.Windows.Forms.ColumnHeader();
            this.ProcessPath = new System.Windows.Forms.ColumnHeader();
            this.ProcessesInfoTitle = new System.Windows.Forms.Label();
            this.EndPanel = new System.Windows.Forms.Panel();
            this.EndTable = new System.Windows.Forms.TableLayoutPanel();
            this.EndRightPanel = new System.Windows.Forms.Panel();
            this.SupportURL = new System.Windows.Forms.LinkLabel();
            this.CopyToClipboard = new System.Windows.Forms.CheckBox();
            this.EndLeftPanel = new System.Windows.Forms.Panel();
            this.SendErrorReportAttachScreenshot = new System.Windows.Forms.CheckBox();
            this.SendErrorReport = new System.Windows.Forms.CheckBox();
            this.MainTable.SuspendLayout();
            this.TopPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ErrorImage)).BeginInit();
            this.BottomPanel.SuspendLayout();
            this.BottomCenterPanel.SuspendLayout();
            this.BottomRightPanel.SuspendLayout();
            this.BottomLeftPanel.SuspendLayout();
            this.CenterPanel.SuspendLayout();
            this.ExceptionTab.SuspendLayout();
            this.TabGeneral.SuspendLayout();
            this.TabCallStack.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.TabModules.SuspendLayout();
            this.TabProcesses.SuspendLayout();
            this.EndPanel.SuspendLayout();
            this.EndTable.SuspendLayout();
            this.EndRightPanel.SuspendLayout();
            this.EndLeftPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // MainTable
            // 
            resources.ApplyResources(this.MainTable, "MainTable");
            this.MainTable.Controls.Add(this.TopPanel, 0, 0);
            this.MainTable.Controls.Add(this.BottomPanel, 0, 2);
            this.MainTable.Controls.Add(this.CenterPanel, 0, 1);
            this.MainTable.Controls.Add(this.EndPanel, 0, 3);
            this.MainTable.Name = "MainTable";
            // 
            // TopPanel
            // 
            resources.ApplyResources(this.TopPanel, "TopPanel");
            this.TopPanel.Controls.Add(this.ErrorImage);
            this.TopPanel.Controls.Add(this.ErrorMessageTop);
            this.TopPanel.Name = "TopPanel";
            // 
            // ErrorImage
            // 
            this.ErrorImage.Image = global::PridaDex.Properties.Resources.Error;
            resources.ApplyResources(this.ErrorImage, "ErrorImage");
            this.ErrorImage.Name = "ErrorImage";
            this.ErrorImage.TabStop = false;
            // 
            // ErrorMessageTop
            // 
            resources.ApplyResources(this.ErrorMessageTop, "ErrorMessageTop");
            this.ErrorMessageTop.Name = "ErrorMessageTop";
            // 
            // BottomPanel
            // 
            resources.ApplyResources(this.BottomPanel, "BottomPanel");
            this.BottomPanel.Controls.Add(this.BottomCenterPanel, 1, 0);
            this.BottomPanel.Controls.Add(this.BottomRightPanel, 2, 0);
            this.BottomPanel.Controls.Add(this.BottomLeftPanel, 0, 0);
            this.BottomPanel.Name = "BottomPanel";
            // 
            // BottomCenterPanel
            // 
            resources.ApplyResources(this.BottomCenterPanel, "BottomCenterPanel");
            this.BottomCenterPanel.Controls.Add(this.OK);
            this.BottomCenterPanel.Name = "BottomCenterPanel";
            // 
            // OK
            // 
            resources.ApplyResources(this.OK, "OK");
            this.OK.Name = "OK";
            this.OK.UseVisualStyleBackColor = true;
            this.OK.Click += new System.EventHandler(this.oK_Click);
            // 
            // BottomRightPanel
            // 
            resources.ApplyResources(this.BottomRightPanel, "BottomRightPanel");
            this.BottomRightPanel.Controls.Add(this.Details);
            this.BottomRightPanel.Name = "BottomRightPanel";
            // 
            // Details
            // 
            resources.ApplyResources(this.Details, "Details");
            this.Details.Name = "Details";
            this.Details.UseVisualStyleBackColor = true;
            this.Details.Click += new System.EventHandler(this.details_Click);
            // 
            // BottomLeftPanel
            // 
            resources.ApplyResources(this.BottomLeftPanel, "BottomLeftPanel");
            this.BottomLeftPanel.Controls.Add(this.Help);
            this.BottomLeftPanel.Controls.Add(this.Restart);
            this.BottomLeftPanel.Name = "BottomLeftPanel";
            // 
            // Help
            // 
            resources.ApplyResources(this.Help, "Help");
            this.Help.Name = "Help";
            this.Help.UseVisualStyleBackColor = true;
            this.Help.Click += new System.EventHandler(this.help_Click);
            // 
            // Restart
            // 
            resources.ApplyResources(this.Restart, "Restart");
            this.Restart.Name = "Restart";
            this.Restart.UseVisualStyleBackColor = true;
            this.Restart.Click += new System.EventHandler(this.restart_Click);
            // 
            // CenterPanel
            // 
            resources.ApplyResources(this.CenterPanel, "CenterPanel");
            this.CenterPanel.Controls.Add(this.ExceptionTab);
            this.CenterPanel.Name = "CenterPanel";
            // 
            // ExceptionTab
            // 
            this.ExceptionTab.Controls.Add(this.TabGeneral);
            this.ExceptionTab.Controls.Add(this.TabCallStack);
            this.ExceptionTab.Controls.Add(this.TabModules);
            this.ExceptionTab.Controls.Add(this.TabProcesses);
            resources.ApplyResources(this.ExceptionTab, "ExceptionTab");
            this.ExceptionTab.Name = "ExceptionTab";
            this.ExceptionTab.SelectedIndex = 0;
            // 
            // TabGeneral
            // 
            this.TabGeneral.Controls.Add(this.LogFileTextBox);
            this.TabGeneral.Controls.Add(this.GeneralInfoTitle);
            resources.ApplyResources(this.TabGeneral, "TabGeneral");
            this.TabGeneral.Name = "TabGeneral";
            // 
            // LogFileTextBox
            // 
            this.LogFileTextBox.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.LogFileTextBox, "LogFileTextBox");
            this.LogFileTextBox.Name = "LogFileTextBox";
            this.LogFileTextBox.ReadOnly = true;
            // 
            // GeneralInfoTitle
            // 
            resources.ApplyResources(this.GeneralInfoTitle, "GeneralInfoTitle");
            this.GeneralInfoTitle.Name = "GeneralInfoTitle";
            // 
            // TabCallStack
            // 
            this.TabCallStack.Controls.Add(this.tableLayoutPanel1);
            resources.ApplyResources(this.TabCallStack, "TabCallStack");
            this.TabCallStack.Name = "TabCallStack";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.CallStackInfoTitle, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.CallStackInfoList, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.CallStackNumbersWarning, 0, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // CallStackInfoTitle
            // 
            resources.ApplyResources(this.CallStackInfoTitle, "CallStackInfoTitle");
            this.CallStackInfoTitle.Name = "CallStackInfoTitle";
            // 
            // CallStackInfoList
            // 
            this.CallStackInfoList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Address,
            this.Module,
            this.Unit,
            this.Class,
            this.Proc,
            this.Line});
            resources.ApplyResources(this.CallStackInfoList, "CallStackInfoList");
            this.CallStackInfoList.FullRowSelect = true;
            this.CallStackInfoList.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            ((System.Windows.Forms.ListViewItem)(resources.GetObject("CallStackInfoList.Items")))});
            this.CallStackInfoList.MultiSelect = false;
            this.CallStackInfoList.Name = "CallStackInfoList";
            this.CallStackInfoList.SmallImageList = this.SmallImageList;
            this.CallStackInfoList.UseCompatibleStateImageBehavior = false;
            this.CallStackInfoList.View = System.Windows.Forms.View.Details;
            this.CallStackInfoList.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.CallStackInfoList_MouseDoubleClick);
            // 
            // Address
            // 
            resources.ApplyResources(this.Address, "Address");
            // 
            // Module
            // 
            resources.ApplyResources(this.Module, "Module");
            // 
            // Unit
            // 
            resources.ApplyResources(this.Unit, "Unit");
            // 
            // Class
            // 
            resources.ApplyResources(this.Class, "Class");
            // 
            // Proc
            // 
            resources.ApplyResources(this.Proc, "Proc");
            // 
            // Line
            // 
            resources.ApplyResources(this.Line, "Line");
            // 
            // SmallImageList
            // 
            this.SmallImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("SmallImageList.ImageStream")));
            this.SmallImageList.TransparentColor = System.Drawing.Color.White;
            this.SmallImageList.Images.SetKeyName(0, "Dll.bmp");
            this.SmallImageList.Images.SetKeyName(1, "Pas.bmp");
            this.SmallImageList.Images.SetKeyName(2, "Vcl.bmp");
            this.SmallImageList.Images.SetKeyName(3, "setup.ico");
            this.SmallImageList.Images.SetKeyName(4, "App.ico");
            // 
            // CallStackNumbersWarning
            // 
            this.CallStackNumbersWarning.AutoEllipsis = true;
            resources.ApplyResources(this.CallStackNumbersWarning, "CallStackNumbersWarning");
            this.CallStackNumbersWarning.BackColor = System.Drawing.Color.Red;
            this.CallStackNumbersWarning.ForeColor = System.Drawing.Color.White;
            this.CallStackNumbersWarning.Name = "CallStackNumbersWarning";
            // 
            // TabModules
            // 
            this.TabModules.Controls.Add(this.ModulesInfoList);
            this.TabModules.Controls.Add(this.ModulesInfoTitle);
            resources.ApplyResources(this.TabModules, "TabModules");
            this.TabModules.Name = "TabModules";
            // 
            // ModulesInfoList
            // 
            this.ModulesInfoList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this._Handle,
            this.ModuleName,
            this.Description,
            this.Version,
            this._Size,
            this.Modified,
            this.Path});
            resources.ApplyResources(this.ModulesInfoList, "ModulesInfoList");
            this.ModulesInfoList.FullRowSelect = true;
            this.ModulesInfoList.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            ((System.Windows.Forms.ListViewItem)(resources.GetObject("ModulesInfoList.Items")))});
            this.ModulesInfoList.MultiSelect = false;
            this.ModulesInfoList.Name = "ModulesInfoList";
            this.ModulesInfoList.SmallImageList = this.SmallImageList;
            this.ModulesInfoList.UseCompatibleStateImageBehavior = false;
            this.ModulesInfoList.View = System.Windows.Forms.View.Details;
            // 
            // _Handle
            // 
            resources.ApplyResources(this._Handle, "_Handle");
            // 
            // ModuleName
            // 
            resources.ApplyResources(this.ModuleName, "ModuleName");
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // Version
            // 
            resources.ApplyResources(this.Version, "Version");
            // 
            // _Size
            // 
            resources.ApplyResources(this._Size, "_Size");
            // 
            // Modified
            // 
            resources.ApplyResources(this.Modified, "Modified");
            // 
            // Path
            // 
            resources.ApplyResources(this.Path, "Path");
            // 
            // ModulesInfoTitle
            // 
            resources.ApplyResources(this.ModulesInfoTitle, "ModulesInfoTitle");
            this.ModulesInfoTitle.Name = "ModulesInfoTitle";
            // 
            // TabProcesses
            // 
            this.TabProcesses.Controls.Add(this.ProcessesInfoList);
            this.TabProcesses.Controls.Add(this.ProcessesInfoTitle);
            resources.ApplyResources(this.TabProcesses, "TabProcesses");
            this.TabProcesses.Name = "TabProcesses";
            // 
            // ProcessesInfoList
            // 
            this.ProcessesInfoList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ID,
            this.ProcessName,
            this.ProcessDescription,
            this.ProcessVersion,
            this.Memory,
            this.Priority,
            this.Threads,
            this.ProcessPath});
            resources.ApplyResources(this.ProcessesInfoList, "ProcessesInfoList");
            this.ProcessesInfoList.FullRowSelect = true;
            this.ProcessesInfoList.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            ((System.Windows.Forms.ListViewItem)(resources.GetObject("ProcessesInfoList.Items")))});
            this.ProcessesInfoList.MultiSelect = false;
            this.ProcessesInfoList.Name = "ProcessesInfoList";
            this.ProcessesInfoList.SmallImageList = this.SmallImageList;
            this.ProcessesInfoList.UseCompatibleStateImageBehavior = false;
            this.ProcessesInfoList.View = System.Windows.Forms.View.Details;
            // 
            // ID
            // 
            resources.ApplyResources(this.ID, "ID");
            // 
            // ProcessName
            // 
            resources.ApplyResources(this.ProcessName, "ProcessName");
            // 
            // ProcessDescription
            // 
            resources.ApplyResources(this.ProcessDescription, "ProcessDescription");
            // 
            // ProcessVersion
            // 
            resources.ApplyResources(this.ProcessVersion, "ProcessVersion");
            // 
            // Memory
            // 
            resources.ApplyResources(this.Memory, "Memory");
            // 
            // Priority
            // 
            resources.ApplyResources(this.Priority, "Priority");
            // 
            // Threads
            // 
            resources.ApplyResources(this.Threads, "Threads");
            // 
            // ProcessPath
            // 
            resources.ApplyResources(this.ProcessPath, "ProcessPath");
            // 
            // ProcessesInfoTitle
            // 
            resources.ApplyResources(this.ProcessesInfoTitle, "ProcessesInfoTitle");
            this.ProcessesInfoTitle.Name = "ProcessesInfoTitle";
            // 
            // EndPanel
            // 
            this.EndPanel.Controls.Add(this.EndTable);
            resources.ApplyResources(this.EndPanel, "EndPanel");
            this.EndPanel.Name = "EndPanel";
            // 
            // EndTable
            // 
            resources.ApplyResources(this.EndTable, "EndTable");
            this.EndTable.Controls.Add(this.EndRightPanel, 1, 0);
            this.EndTable.Controls.Add(this.EndLeftPanel, 0, 0);
            this.EndTable.Name = "EndTable";
            // 
            // EndRightPanel
            // 
            this.EndRightPanel.Controls.Add(this.SupportURL);
            this.EndRightPanel.Controls.Add(this.CopyToClipboard);
            resources.ApplyResources(this.EndRightPanel, "EndRightPanel");
            this.EndRightPanel.Name = "EndRightPanel";
            // 
            // SupportURL
            // 
            resources.ApplyResources(this.SupportURL, "SupportURL");
            this.SupportURL.Name = "SupportURL";
            this.SupportURL.TabStop = true;
            // 
            // CopyToClipboard
            // 
            resources.ApplyResources(this.CopyToClipboard, "CopyToClipboard");
            this.CopyToClipboard.Name = "CopyToClipboard";
            this.CopyToClipboard.UseVisualStyleBackColor = true;
            // 
            // EndLeftPanel
            // 
            this.EndLeftPanel.Controls.Add(this.SendErrorReportAttachScreenshot);
            this.EndLeftPanel.Controls.Add(this.SendErrorReport);
            resources.ApplyResources(this.EndLeftPanel, "EndLeftPanel");
            this.EndLeftPanel.Name = "EndLeftPanel";
            // 
            // SendErrorReportAttachScreenshot
            // 
            resources.ApplyResources(this.SendErrorReportAttachScreenshot, "SendErrorReportAttachScreenshot");
            this.SendErrorReportAttachScreenshot.Name = "SendErrorReportAttachScreenshot";
            this.SendErrorReportAttachScreenshot.UseVisualStyleBackColor = true;
            // 
            // SendErrorReport
            // 
            resources.ApplyResources(this.SendErrorReport, "SendErrorReport");
            this.SendErrorReport.Name = "SendErrorReport";
            this.SendErrorReport.UseVisualStyleBackColor = true;
            this.SendErrorReport.CheckedChanged += new System.EventHandler(this.SendErrorReport_CheckedChanged);
            // 
            // NorteRenDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.MainTable);
            this.Name = "NorteRenDialog";
            this.ShowIcon = false;
            this.Load += new System.EventHandler(this.exceptionDialogAdvanced_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.NorteRenDialog_FormClosed);
            this.Move += new System.EventHandler(this.NorteRenDialog_Move);
            this.Resize += new System.EventHandler(this.NorteRenDialog_Resize);
            this.MainTable.ResumeLayout(false);
            this.MainTable.PerformLayout();
            this.TopPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ErrorImage)).EndInit();
            this.BottomPanel.ResumeLayout(false);
            this.BottomPanel.PerformLayout();
            this.BottomCenterPanel.ResumeLayout(false);
            this.BottomRightPanel.ResumeLayout(false);
            this.BottomLeftPanel.ResumeLayout(false);
            this.CenterPanel.ResumeLayout(false);
            this.ExceptionTab.ResumeLayout(false);
            this.TabGeneral.ResumeLayout(false);
            this.TabGeneral.PerformLayout();
            this.TabCallStack.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.TabModules.ResumeLayout(false);
            this.TabModules.PerformLayout();
            this.TabProcesses.ResumeLayout(false);
            this.TabProcesses.PerformLayout();
            this.EndPanel.ResumeLayout(false);
            this.EndPanel.PerformLayout();
            this.EndTable.ResumeLayout(false);
            this.EndRightPanel.ResumeLayout(false);
            this.EndRightPanel.PerformLayout();
            this.EndLeftPanel.ResumeLayout(false);
            this.EndLeftPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

    }
}
