/*
 * Holds the settings of an exception-reporting component and moves them to and from a hand-written
 * XML format. The settings cover dialog behaviour, log output, mail, proxy, web, tracker and zip
 * credentials, and a table of user-visible texts. Both constructors first fill the text table from
 * the built-in defaults and then load from a file or a stream. SaveToStream writes every setting,
 * passing password fields through EncryptPassword, and ParseCustomizedTextsFromString reads the
 * text table back from such XML. The texts are indexed by MessageType value minus one, so the
 * array length and the enum's values must agree for GetCustomText, SetCustomText and both save
 * methods. LogFileName derives the log file path from OutputPath, with fallbacks when that path
 * cannot be used.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.IO;
using System.Web;
using System.Security.Cryptography;
using System.Security;
using System.Security.Permissions;
using System.Management;
using System.Diagnostics;
using PridaDex.Options;

namespace PridaDex {
	[Serializable]
	public partial class NorteRenOptions {

		#region Members

		private bool __ActivateLog;
		private int __AutoCloseDialogSecs;
		private int __AutoCrashMinutes;
		private int __AutoCrashNumber;
		private EmailSendMode __EMailSendMode;
		private ForegroundType __ForegroundTab;
		private ushort __WebPort;
		private WebSendMode __WebSendMode;
		/// <summary>
		/// Builds a new array on every read, so each caller gets its own copy and editing one
		/// instance's texts never changes the defaults. The array is sized by the number of
		/// MessageType names, and indices 0 to 157 are filled, so the enum must have at least 158
		/// names or this getter throws IndexOutOfRangeException.
		/// </summary>
		private string[] defaultMessageCollection {
			get {
				string[] result = new string[Enum.GetNames(typeof(MessageType)).Length];

				// Index i holds the default text for MessageType value i + 1, matching the
				// minus-one lookup in GetCustomText.
				result[0] = "Information.";
				result[1] = "Question.";
				result[2] = "Error.";
				result[3] = "Error occurred";
				result[4] = "An error has occurred during program execution.\r\n" + "Please read the following information for further details.";
				result[5] = "General";

				result[6] = "General Information";
				result[7] = "Call Stack";
				result[8] = "Call Stack Information";
				result[9] = "Modules";
				result[10] = "Modules Information";
				result[11] = "Processes";
				result[12] = "Processes Information";
				result[13] = "Assembler";
				result[14] = "Assembler Information";
				result[15] = "CPU";
				result[16] = "CPU Information";
				result[17] = "&OK";
				result[18] = "&Terminate";
				result[19] = "&Restart";
				result[20] = "&Details";
				result[21] = "&Help";
				result[22] = "&Send this error via Internet";

				result[23] = "&Attach a Screenshot image";
				result[24] = "&Copy to Clipboad";
				result[25] = "&Go to the Support Page";
				result[26] = "The application has encountered a problem. We are sorry for the inconvenience.";
				result[27] = "Restart application.";
				result[28] = "Terminate application";
				result[29] = "Please tell us about this problem.";
				result[30] = "We have created an error report that you can send to us. We will treat this report as confidential and anonymous.";
				result[31] = "To see what data the error report contains, ";
				result[32] = "click here";
				result[33] = "What were you doing when the problem happened (optional)?";
				result[34] = "Email address (optional):";
				result[35] = "&Send Error Report";

				result[36] = "&Don't Send";
				result[37] = "Send.";
				result[38] = "Message";
				result[39] = "Revolving DNS...";
				result[40] = "Login...";
				result[41] = "Connecting with server...";
				result[42] = "Connected with server.";

				result[43] = "Sending Message...";
				result[44] = "Message Send";
				result[45] = "Select project...";
				result[46] = "Searching...";
				result[47] = "Modifying...";
				result[48] = "Disconnecting...";
				result[49] = "Disconnected.";
				result[50] = "Request";

				result[51] = "Please describe the steps to reproduce the error:";
				result[52] = "&OK";

				result[53] = "Application";
				result[54] = "Start Date";
				result[55] = "Name/Description";
				result[56] = "Version Number";
				result[57] = "Parameters";
				result[58] = "Compilation Date";
				result[59] = "Up Time";
				result[60] = "Exception";

				result[61] = "Date";
				result[62] = "Address";
				result[63] = "Module Name";
				result[64] = "Module Version";
				result[65] = "Type";
				result[66] = "Message";

				result[67] = "ID";
				result[68] = "Count";
				result[69] = "Status";

				result[70] = "Note";

				result[71] = "User";

				result[72] = "ID";
				result[73] = "Name";
				result[74] = "Email";
				result[75] = "Company";
				result[76] = "Privileges";

				result[77] = "Active Controls";
				result[78] = "Form Class";
				result[79] = "Form Text";
				result[80] = "Control Class";
				result[81] = "Control Text";

				result[82] = "Computer";
				result[83] = "Name";
				result[84] = "Total Memory";
				result[85] = "Free Memory";
				result[86] = "Total Disk";
				result[87] = "Free Disk";
				result[88] = "System Up Time";
				result[89] = "Processor";
				result[90] = "Display Mode";
				result[91] = "Display DPI";
				result[92] = "Video Card";
				result[93] = "Printer";

				result[94] = "Operating System";
				result[95] = "Type";
				result[96] = "Build #";
				result[97] = "Update";

				result[98] = "Language";
				result[99] = "Charset";

				result[100] = "Network";
				result[101] = "IP Address";
				result[102] = "Submask";
				result[103] = "Gateway";
				result[104] = "DNS 1";
				result[105] = "DNS 2";
				result[106] = "DHCP";

				result[107] = "Custom Information";

				result[108] = "Address";
				result[109] = "Module";
				result[110] = "Unit";
				result[111] = "Class";
				result[112] = "Procedure/Method";
				result[113] = "Line";
				result[114] = "Main";

				result[115] = "Exception Thread";
				result[116] = "Running Thread";
				result[117] = "Calling Thread";
				result[118] = "ID";
				result[119] = "Priority";
				result[120] = "Class";

				result[121] = "Memory Leak";
				result[122] = "Data";
				result[123] = "Type";
				result[124] = "Size";
				result[125] = "Count";

				result[126] = "Handle";
				result[127] = "Name";

				result[128] = "Description";
				result[129] = "Version";
				result[130] = "Size";
				result[131] = "Modified";
				result[132] = "Path";

				result[133] = "ID";
				result[134] = "Name";
				result[135] = "Description";
				result[136] = "Version";
				result[137] = "Memory";
				result[138] = "Priority";
				result[139] = "Threads";
				result[140] = "Path";

				result[141] = "Registers";
				result[142] = "Stack";
				result[143] = "Memory Dump";

				result[144] = "The message was sent successfully";
				result[145] = "Sorry, sending the message didn't work.";
				result[146] = "These BUG is just closed.\r\n" + "Contact the program support to obtain an update.";
				result[147] = "Unknown error.";
				result[148] = "Invalid login request.";
				result[149] = "Invalid search request.";
				result[150] = "Invalid selection request.";
				result[151] = "Invalid insert request.";
				result[152] = "Invalid modify request.";
				result[153] = "This file is cracked.\r\n" + "The application will be closed.";

				result[154] = "Multi Free memory leak.";
				result[155] = "Memory Overrun leak.";
				result[156] = "The application seems to be frozen.";
				result[157] = "Invalid email.";
				return result;
			}
		}

		#region Encryptions

		/// <summary>
		/// The key and IV are fixed per class, so every instance produces and reads the same
		/// ciphertext. Changing either byte array makes password fields saved earlier unreadable by
		/// DecryptPassword.
		/// </summary>
		private readonly byte[] _cryptoKey = new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xab, 0xcd, 0xef };
		private readonly byte[] _initVector = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

		/// <summary>
		/// Turns a password into the Base64 text of its DES encryption, for storage in the XML
		/// written by SaveToStream. Null and empty input both give "", and DecryptPassword maps ""
		/// back to "".
		/// </summary>
		private string EncryptPassword(string Password) {
			if (string.IsNullOrEmpty(Password)) {
				return "";
			}
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			MemoryStream ms = new MemoryStream();
			// The writer chain runs StreamWriter, then CryptoStream, then MemoryStream, so the
			// characters are encoded to bytes before they are encrypted into ms.
			CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(_cryptoKey, _initVector), CryptoStreamMode.Write);
			StreamWriter sw = new StreamWriter(cs);
			sw.Write(Password);
			sw.Flush();
			// FlushFinalBlock pads and writes the last cipher block; without it the trailing
			// partial block would never reach ms and the text could not be decrypted.
			cs.FlushFinalBlock();
			sw.Flush();
			// GetBuffer returns the stream's whole internal array, which can be longer than the
			// data written, so only the first ms.Length bytes are encoded.
			return Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length);
		}

		/// <summary>
		/// Reverses EncryptPassword. The input must be Base64 produced with the same key and IV:
		/// malformed Base64 throws FormatException, and ciphertext that does not decrypt cleanly
		/// throws CryptographicException while ReadToEnd runs.
		/// </summary>
		private string DecryptPassword(string Password) {
			if (string.IsNullOrEmpty(Password)) {
				return "";
			}
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			MemoryStream msr = new MemoryStream(Convert.FromBase64String(Password));
			CryptoStream crStream = new CryptoStream(msr, des.CreateDecryptor(_cryptoKey, _initVector), CryptoStreamMode.Read);
			StreamReader strmreader = new StreamReader(crStream);
			return strmreader.ReadToEnd();
		}


		#endregion


		private bool __ActivateHandle = true;
		private bool __AppendLogs = true;
		private string __AttachedFiles = "";
		private TerminateBtnOperation __AutoCrashOperation = TerminateBtnOperation.tbRestart;
		/// <summary>
		/// By default the send dialog is shown and a screenshot is sent.
		/// </summary>
		private CommonSendOptions __CommonSendOptions = CommonSendOptions.sndShowSendDialog | CommonSendOptions.sndSendScreenshot;
		/// <summary>
		/// This allocation is replaced by defaultMessageCollection in both constructors before
		/// anything reads it.
		/// </summary>
		private string[] __CustomizedTexts = new string[Enum.GetNames(typeof(MessageType)).Length];

		private string __EMailAddresses = "";
		private string __EMailMessage = "";
		private string __EMailSubject = "";
		private int __ErrorsNumberToSave = 32;
		private int __ErrorsNumberToShowTerminateBtn = 3;
		private ExceptionDialogOptions __ExceptionDialogOptions = ExceptionDialogOptions.edoSendErrorReportChecked | ExceptionDialogOptions.edoAttachScreenshotChecked | ExceptionDialogOptions.edoShowCopyToClipOption | ExceptionDialogOptions.edoShowDetailsButton | ExceptionDialogOptions.edoShowSendErrorReportOption | ExceptionDialogOptions.edoShowAttachScreenshotOption;
		private ExceptionDialogType __ExceptionDialogType = ExceptionDialogType.edtMSClassic;
		private List<EurekaExceptionFilter> __ExceptionFilters = new List<EurekaExceptionFilter>();
		private string __FileName = "";
		/// <summary>
		/// The layout holds the marker &lt;%HTML_TAG%&gt;; this class only stores and saves the
		/// string and never substitutes the marker.
		/// </summary>
		private string __HtmlLayout = "<html>\r\n" + "  <head>\r\n" + "  </head>\r\n" + "  <body TopMargin=10 LeftMargin=10>\r\n" + "    <table width=\"100%\" border=\"0\">\r\n" + "      <tr>\r\n" + "        <td nowrap>\r\n" + "          <font face=\"Lucida Console, Courier\" size=\"2\">\r\n" + "            <%HTML_TAG%>\r\n" + "          </font>\r\n" + "        </td>\r\n" + "      </tr>\r\n" + "    </table>\r\n" + "  </body>\r\n" + "</html>";
		private LogOptions __LogOptions = LogOptions.loSaveModulesAndProcessesSections;
		private string __OutputPath = "";
		private string __ProxyPassword = "";
		private ushort __ProxyPort = 8080;
		private string __ProxyURL = "";
		private string __ProxyUserID = "";
		private bool __SaveLogFile = true;
		/// <summary>
		/// All bits are set, so GetShowOption returns true for every option until ShowOptions is
		/// changed.
		/// </summary>
		private ShowOption __ShowOptions = (ShowOption)UInt64.MaxValue;
		private string __SMTPFrom = "reports@mail.example";
		private string __SMTPHost = "";
		private string __SMTPPassword = "";
		private ushort __SMTPPort = 25;
		private string __SMTPUserID = "";
		private string __SupportURL = "";
		private TerminateBtnOperation __TerminateBtnOperation = TerminateBtnOperation.tbRestart;
		/// <summary>
		/// Saved and restored like the other strings; nothing in this class reads its value.
		/// </summary>
		private string __TextsCollection = "(none)";
		private string __TrakerAssignTo = "";
		private string __TrakerCategory = "";
		private string __TrakerPassword = "";
		private string __TrakerProject = "";
		private string __TrakerTrialID = "";
		private string __TrakerUserID = "";
		private string __WebPassword = "";
		private string __WebURL = "";
		private string __WebUserID = "";
		private string __ZipPassword = "";
		#endregion

		/// <summary>
		/// CTOR.
		/// Loads the settings from the file.
		/// </summary>
		public NorteRenOptions(string fileName) {
			// Defaults are installed before loading, so any text the load does not set keeps its
			// built-in value.
			__CustomizedTexts = defaultMessageCollection;
			// A missing file is not an error: the instance keeps its defaults and FileName stays
			// "".
			if (File.Exists(fileName)) {
				this.FileName = fileName;
				// Parse errors are swallowed inside LoadFromFile, but an error opening the file
				// still reaches the caller.
				LoadFromFile(fileName);
			}
		}

		/// <summary>
		/// A null stream yields an instance with only the defaults.
		/// </summary>
		public NorteRenOptions(Stream stream) {
			__CustomizedTexts = defaultMessageCollection;
			if (stream != null) {
				LoadFromStream(stream);
				// The stream is closed here, so the caller must not use it afterwards. An
				// exception thrown by LoadFromStream propagates to the caller, unlike the file
				// constructor, and this line is then skipped.
				stream.Close();
			}
		}

		/// <summary>
		/// Copies every public property from Source through its getter and setter, FileName
		/// included. The reference-typed values CustomizedTexts and ExceptionFilters are stored by
		/// reference with this class's setters, so both instances then share the same array and
		/// list. A later SetCustomText or filter edit on either instance shows up in both.
		/// </summary>
		public void Assign(NorteRenOptions Source) {
			PropertyInfo[] courceProps = this.GetType().GetProperties();
			foreach (PropertyInfo prop in courceProps) {
				prop.SetValue(this, prop.GetValue(Source, null), null);
			}
		}

		/// <summary>
		/// Load the settings from the Default.eof file in the data folder, if present.
		/// Otherwise, reset the customized texts to their default values.
		/// </summary>
		public void SetToDefaultOptions() {
			// Create directory if it doesn't exist
			try {
				// A failure to create the folder is ignored; File.Exists below then simply returns
				// false.
				Directory.CreateDirectory(NorteRenMisc.GetNorteRenDataFolder());
			} catch {
			}

			// Check if the file exist
			string FileName = NorteRenMisc.GetNorteRenDataFolder() + "Default.eof";
			if (File.Exists(FileName)) {
				// Load the information from the file
				LoadFromFile(FileName);
			} else {
				// Init Default Values
				this.__CustomizedTexts = defaultMessageCollection;
			}
		}


		/// <summary>
		/// Returns the full path of the log file, ending in ".el". OutputPath is used as a
		/// directory after environment variables are expanded. If that path cannot be created or
		/// written, the method falls back to a per-process folder under the data folder, or to the
		/// ASP.NET application root in a web app.
		/// </summary>
		public string LogFileName() {
			// Get Path            
			string path = Environment.ExpandEnvironmentVariables(this.OutputPath);
			// An OutputPath that names a ".el" file is turned into a directory of the same name.
			// For example, "C:\Logs\crash.el" becomes "C:\Logs\crash", and the log is then written
			// as "C:\Logs\crash\<process>.el".
			if (path.EndsWith(".el", StringComparison.InvariantCultureIgnoreCase)) {
				path = Regex.Match(path, @"(.+)\.el", RegexOptions.IgnoreCase).Groups[1].Value;
			}

			try {
				// An empty path makes CreateDirectory throw, and the catch below then sends the
				// method to the fallback folder.
				Directory.CreateDirectory(path);
				// Check that a file can be written to the directory
				FileIOPermission fi = new FileIOPermission(FileIOPermissionAccess.Write, path + "\\el.lock");
				if (!SecurityManager.IsGranted(fi)) {
					throw new AccessViolationException("NorteRen can't write to that location!");
				}
			} catch {
				path = "";
			}

			// This check also catches a path that was accepted above but still does not exist as a
			// directory.
			if (!Directory.Exists(path)) {
				path = "";
			}

			if (path == "") {
				if (!NorteRenMisc.IsAspNetApp()) {
					// For example, a process named "MyApp.vshost" gets the folder "<data
					// folder>Projects\MyApp"; a failed create is ignored and the path is still
					// used.
					path = Environment.ExpandEnvironmentVariables(string.Format("{0}Projects\\{1}", NorteRenMisc.GetNorteRenDataFolder(), Process.GetCurrentProcess().ProcessName.Replace(".vshost", "")));
					try {
						Directory.CreateDirectory(path);
					} catch {
						// do nothing.
					}
				} else {
					// Web apps use the application root as the log folder.
					path = NorteRenMisc.AspNetAppRoot();
				}
			}

			// Ensure that path ends with a backslash
			if (path != "" && !path.EndsWith("\\")) {
				path += "\\";
			}

			// Return path and  file name
			string FileName;
			if (!NorteRenMisc.IsAspNetApp()) {
				// The process name gives the base file name, while web apps always use "web".
				FileName = path + Process.GetCurrentProcess().ProcessName;
			} else {
				FileName = path + "web";
			}
			// For example, with loAddComputerNameInFileName set on a machine named PC1, the name
			// becomes "...\MyApp_PC1.el".
			if (((int)LogOptions & (int)LogOptions.loAddComputerNameInFileName) == (int)LogOptions.loAddComputerNameInFileName) {
				FileName += "_" + Environment.MachineName;
			}
			FileName += ".el";
			// The replacement runs over the whole string, so ".vshost" is also removed from
			// directory names in the path.
			return FileName.Replace(".vshost", "");
		}

		/// <summary>
		/// Writes all settings as XML text, one element per property. Strings are HtmlEncoded, and
		/// bool and enum values use ToString, which gives "True" or "False" and comma-separated
		/// names for combined flags. Password properties are first encrypted with EncryptPassword
		/// and then encoded. The element names match those that ParseCustomizedTextsFromString
		/// searches for in the CustomizedTexts section.
		/// </summary>
		public void SaveToStream(Stream Stream) {
			StreamWriter sw = new StreamWriter(Stream);
			sw.WriteLine("<?xml version=\"1.0\"?>");
			sw.WriteLine("<NorteRenOptions xmlns=\"NorteRenOptions\">");
			sw.WriteLine("  <ActivateHandle>" + this.ActivateHandle + "</ActivateHandle>");
			sw.WriteLine("  <ActivateLog>" + this.ActivateLog + "</ActivateLog>");
			sw.WriteLine("  <AppendLogs>" + this.AppendLogs + "</AppendLogs>");
			sw.WriteLine("  <AttachedFiles>" + HttpUtility.HtmlEncode(this.AttachedFiles) + "</AttachedFiles>");
			sw.WriteLine("  <AutoCloseDialogSecs>" + this.AutoCloseDialogSecs + "</AutoCloseDialogSecs>");
			sw.WriteLine("  <AutoCrashMinutes>" + this.AutoCrashMinutes + "</AutoCrashMinutes>");
			sw.WriteLine("  <AutoCrashNumber>" + this.AutoCrashNumber + "</AutoCrashNumber>");
			sw.WriteLine("  <AutoCrashOperation>" + this.AutoCrashOperation + "</AutoCrashOperation>");
			sw.WriteLine("  <CommonSendOptions>" + this.CommonSendOptions + "</CommonSendOptions>");
			sw.WriteLine("  <EMailAddresses>" + HttpUtility.HtmlEncode(this.EMailAddresses) + "</EMailAddresses>");
			sw.WriteLine("  <EMailMessage>" + HttpUtility.HtmlEncode(this.EMailMessage) + "</EMailMessage>");
			sw.WriteLine("  <EMailSendMode>" + this.EMailSendMode + "</EMailSendMode>");
			sw.WriteLine("  <EMailSubject>" + HttpUtility.HtmlEncode(this.EMailSubject) + "</EMailSubject>");
			sw.WriteLine("  <ErrorsNumberToSave>" + this.ErrorsNumberToSave + "</ErrorsNumberToSave>");
			sw.WriteLine("  <ErrorsNumberToShowTerminateBtn>" + this.ErrorsNumberToShowTerminateBtn + "</ErrorsNumberToShowTerminateBtn>");
			sw.WriteLine("  <ExceptionDialogOptions>" + this.ExceptionDialogOptions + "</ExceptionDialogOptions>");
			sw.WriteLine("  <ExceptionDialogType>" + this.ExceptionDialogType + "</ExceptionDialogType>");
			sw.WriteLine("  <ForegroundTab>" + this.ForegroundTab + "</ForegroundTab>");
			sw.WriteLine("  <LogOptions>" + this.LogOptions + "</LogOptions>");
			sw.WriteLine("  <OutputPath>" + HttpUtility.HtmlEncode(this.OutputPath) + "</OutputPath>");
			sw.WriteLine("  <ProxyPassword>" + HttpUtility.HtmlEncode(EncryptPassword(this.ProxyPassword)) + "</ProxyPassword>");
			sw.WriteLine("  <ProxyPort>" + this.ProxyPort + "</ProxyPort>");
			sw.WriteLine("  <ProxyURL>" + HttpUtility.HtmlEncode(this.ProxyURL) + "</ProxyURL>");
			sw.WriteLine("  <ProxyUserID>" + HttpUtility.HtmlEncode(this.ProxyUserID) + "</ProxyUserID>");
			sw.WriteLine("  <SaveLogFile>" + this.SaveLogFile + "</SaveLogFile>");
			sw.WriteLine("  <ShowOptions>" + this.ShowOptions + "</ShowOptions>");
			sw.WriteLine("  <SMTPFrom>" + HttpUtility.HtmlEncode(this.SMTPFrom) + "</SMTPFrom>");
			sw.WriteLine("  <SMTPHost>" + HttpUtility.HtmlEncode(this.SMTPHost) + "</SMTPHost>");
			sw.WriteLine("  <SMTPPassword>" + HttpUtility.HtmlEncode(EncryptPassword(this.SMTPPassword)) + "</SMTPPassword>");
			sw.WriteLine("  <SMTPPort>" + this.SMTPPort + "</SMTPPort>");
			sw.WriteLine("  <SMTPUserID>" + this.SMTPUserID + "</SMTPUserID>");
			sw.WriteLine("  <SupportURL>" + HttpUtility.HtmlEncode(this.SupportURL) + "</SupportURL>");
			sw.WriteLine("  <TerminateBtnOperation>" + this.TerminateBtnOperation + "</TerminateBtnOperation>");
			sw.WriteLine("  <TextsCollection>" + HttpUtility.HtmlEncode(this.TextsCollection) + "</TextsCollection>");
			sw.WriteLine("  <TrakerAssignTo>" + HttpUtility.HtmlEncode(this.TrakerAssignTo) + "</TrakerAssignTo>");
			sw.WriteLine("  <TrakerCategory>" + HttpUtility.HtmlEncode(this.TrakerCategory) + "</TrakerCategory>");
			sw.WriteLine("  <TrakerPassword>" + HttpUtility.HtmlEncode(EncryptPassword(this.TrakerPassword)) + "</TrakerPassword>");
			sw.WriteLine("  <TrakerProject>" + HttpUtility.HtmlEncode(this.TrakerProject) + "</TrakerProject>");
			sw.WriteLine("  <TrakerTrialID>" + HttpUtility.HtmlEncode(this.TrakerTrialID) + "</TrakerTrialID>");
			sw.WriteLine("  <TrakerUserID>" + HttpUtility.HtmlEncode(this.TrakerUserID) + "</TrakerUserID>");
			sw.WriteLine("  <WebPassword>" + HttpUtility.HtmlEncode(EncryptPassword(this.WebPassword)) + "</WebPassword>");
			sw.WriteLine("  <WebPort>" + this.WebPort + "</WebPort>");
			sw.WriteLine("  <WebSendMode>" + this.WebSendMode + "</WebSendMode>");
			sw.WriteLine("  <WebURL>" + HttpUtility.HtmlEncode(this.WebURL) + "</WebURL>");
			sw.WriteLine("  <WebUserID>" + HttpUtility.HtmlEncode(this.WebUserID) + "</WebUserID>");
			sw.WriteLine("  <ZipPassword>" + HttpUtility.HtmlEncode(EncryptPassword(this.ZipPassword)) + "</ZipPassword>");
			sw.WriteLine("  <HtmlLayout>" + HttpUtility.HtmlEncode(this.HtmlLayout) + "</HtmlLayout>");

			sw.WriteLine("  <CustomizedTexts>");
			// Element names come from Enum.GetName(MessageType, i) for i = 1 to Length, which
			// assumes the enum values run 1..N with no gaps. A missing value would give a null
			// name and an empty tag.
			for (int i = 1; i < this.CustomizedTexts.Length + 1; i++) {
				// HtmlEncode leaves CR and LF as they are, so the trim removes trailing line
				// breaks from each text. Such texts come back without them when loaded.
				sw.WriteLine("    <" + Enum.GetName(typeof(MessageType), i) + ">" + HttpUtility.HtmlEncode(this.CustomizedTexts[i - 1]).TrimEnd(new char[] { '\r', '\n' }) + "</" + Enum.GetName(typeof(MessageType), i) + ">");
			}
			sw.WriteLine("  </CustomizedTexts>");

			sw.WriteLine("  <ExceptionFilters>");
			for (int i = 0; i < this.ExceptionFilters.Count; i++) {
				sw.WriteLine("    <ExceptionFilter>");
				sw.WriteLine("      <ActionType>" + this.ExceptionFilters[i].ActionType + "</ActionType>");
				sw.WriteLine("      <Active>" + this.ExceptionFilters[i].Active + "</Active>");
				sw.WriteLine("      <DialogType>" + this.ExceptionFilters[i].DialogType + "</DialogType>");
				sw.WriteLine("      <ExceptionClassName>" + this.ExceptionFilters[i].ExceptionClassName + "</ExceptionClassName>");
				sw.WriteLine("      <ExceptionMessage>" + this.ExceptionFilters[i].ExceptionMessage + "</ExceptionMessage>");
				sw.WriteLine("      <ExceptionType>" + this.ExceptionFilters[i].ExceptionType + "</ExceptionType>");
				sw.WriteLine("      <HandlerType>" + this.ExceptionFilters[i].HandlerType + "</HandlerType>");
				sw.WriteLine("    </ExceptionFilter>");
			}
			sw.WriteLine("  </ExceptionFilters>");

			sw.WriteLine("</NorteRenOptions>");
			// The writer is flushed but not disposed, because disposing it would also close the
			// caller's stream.
			sw.Flush();
		}

		/// <summary>
		/// Thrown by ParseCustomizedTextsFromString when a text element is missing or does not map
		/// to an array slot.
		/// </summary>
		public class WrongFileFormat : Exception {
			public WrongFileFormat(string Message)
				: base(Message) {
			}
		}

		/// <summary>
		/// Reads the texts from XML such as that written by SaveToStream or
		/// SaveCustomizedTextsToFile and returns a new array indexed by MessageType value minus
		/// one. Every enum name must be present, and the first occurrence of each tag is used.
		/// </summary>
		public static string[] ParseCustomizedTextsFromString(string Data) {
			string[] names = Enum.GetNames(typeof(MessageType));
			string[] customizeText = new string[names.Length];
			Match m;
			foreach (string name in names) {
				// The lazy [\S\s]*? group spans line breaks and stops at the first closing tag.
				// Because the tag must close with ">" right after the name, "<Name>" does not
				// match "<NameX>".
				if (Regex.IsMatch(Data, "<" + name + ">([\\S\\s]*?)</" + name + ">")) {
					m = Regex.Match(Data, "<" + name + ">([\\S\\s]*?)</" + name + ">");
					try {
						// For example, a value of 3 fills slot 2. A value outside 1..Length
						// throws, and that error is reported below as WrongFileFormat together
						// with the matched element.
						customizeText[(int)Enum.Parse(typeof(MessageType), name) - 1] = HttpUtility.HtmlDecode(m.Groups[1].Value);
					} catch {
						throw new WrongFileFormat("Wrong file format encountered when parsing Customized Texts.\r\n" + "Invalid Data: " + m.Groups[0].Value);
					}
				} else {
					// A single missing name aborts the parse; no partial array is returned.
					throw new WrongFileFormat("Wrong file format encountered when parsing Customized Texts.\r\n" + "Property not found: " + name);
				}
			}
			return customizeText;
		}

		public void SaveToFile(string fileName) {
			// File.Create replaces any existing file with this name.
			FileStream Stream = File.Create(fileName);
			SaveToStream(Stream);
			Stream.Close();
		}

		/// <summary>
		/// The open is outside the inner try, so a missing or locked file throws to the caller,
		/// while errors during parsing are swallowed.
		/// </summary>
		public void LoadFromFile(string fileName) {
			Stream Stream = File.OpenRead(fileName);
			try {
				try {
					LoadFromStream(Stream);
				} catch (Exception) {
					// do nothing, wrong configuration file. will use default options instead.
				}
			} finally {
				// The finally block closes the file whether or not the load succeeded.
				Stream.Close();
			}
		}

		/// <summary>
		/// Writes only the CustomizedTexts section inside the same root element, in a form
		/// ParseCustomizedTextsFromString can read. Unlike SaveToStream, it keeps trailing line
		/// breaks.
		/// </summary>
		public void SaveCustomizedTextsToFile(string FileName) {
			StreamWriter Stream = File.CreateText(FileName);
			Stream.WriteLine("<?xml version=\"1.0\"?>");
			Stream.WriteLine("<NorteRenOptions xmlns=\"NorteRenOptions\">");
			string[] names = Enum.GetNames(typeof(MessageType));
			Stream.WriteLine("  <CustomizedTexts>");
			for (int i = 0; i < this.CustomizedTexts.Length; i++) {
				// names[i] relies on Enum.GetNames returning names in value order, so position i
				// pairs with the text for value i + 1.
				Stream.WriteLine(string.Format("    <{0}>{1}</{0}>", names[i], HttpUtility.HtmlEncode(this.CustomizedTexts[i])));
			}
			Stream.WriteLine("  </CustomizedTexts>");
			Stream.WriteLine("</NorteRenOptions>");
			Stream.Close();
		}

		#region Properties

		public virtual string FileName {
			set { __FileName = value; }
			get { return __FileName; }
		}

		public virtual bool ActivateLog {
			set { __ActivateLog = value; }
			get { return __ActivateLog; }
		}

		public virtual bool AppendLogs {
			set { __AppendLogs = value; }
			get { return __AppendLogs; }
		}

		public virtual string AttachedFiles {
			set { __AttachedFiles = value; }
			get { return __AttachedFiles; }
		}

		public virtual int AutoCloseDialogSecs {
			set { __AutoCloseDialogSecs = value; }
			get { return __AutoCloseDialogSecs; }
		}

		public virtual int AutoCrashMinutes {
			set { __AutoCrashMinutes = value; }
			get { return __AutoCrashMinutes; }
		}

		public virtual int AutoCrashNumber {
			set { __AutoCrashNumber = value; }
			get { return __AutoCrashNumber; }
		}

		public virtual TerminateBtnOperation AutoCrashOperation {
			set { __AutoCrashOperation = value; }
			get { return __AutoCrashOperation; }
		}

		/// <summary>
		/// The array is stored as given. GetCustomText and SetCustomText then index it by enum
		/// value minus one, so it needs one slot per MessageType value.
		/// </summary>
		public virtual string[] CustomizedTexts {
			set { __CustomizedTexts = value; }
			get { return __CustomizedTexts; }
		}

		/// <summary>
		/// Unlike the other properties this one is not virtual, so subclasses cannot override it.
		/// </summary>
		public string TextsCollection {
			get {
				return __TextsCollection;
			}
			set {
				__TextsCollection = value;
			}
		}

		public virtual CommonSendOptions CommonSendOptions {
			set { __CommonSendOptions = value; }
			get { return __CommonSendOptions; }
		}

		public virtual string EMailAddresses {
			set { __EMailAddresses = value; }
			get { return __EMailAddresses; }
		}

		public virtual string EMailMessage {
			set { __EMailMessage = value; }
			get { return __EMailMessage; }
		}

		public virtual EmailSendMode EMailSendMode {
			set { __EMailSendMode = value; }
			get { return __EMailSendMode; }
		}

		public virtual string EMailSubject {
			set { __EMailSubject = value; }
			get { return __EMailSubject; }
		}

		public virtual int ErrorsNumberToSave {
			set { __ErrorsNumberToSave = value; }
			get { return __ErrorsNumberToSave; }
		}

		public virtual int ErrorsNumberToShowTerminateBtn {
			set { __ErrorsNumberToShowTerminateBtn = value; }
			get { return __ErrorsNumberToShowTerminateBtn; }
		}

		public virtual ExceptionDialogOptions ExceptionDialogOptions {
			set { __ExceptionDialogOptions = value; }
			get { return __ExceptionDialogOptions; }
		}

		public virtual ExceptionDialogType ExceptionDialogType {
			set { __ExceptionDialogType = value; }
			get { return __ExceptionDialogType; }
		}

		public virtual ForegroundType ForegroundTab {
			set { __ForegroundTab = value; }
			get { return __ForegroundTab; }
		}

		public virtual string HtmlLayout {
			set { __HtmlLayout = value; }
			get { return __HtmlLayout; }
		}

		public virtual LogOptions LogOptions {
			set { __LogOptions = value; }
			get { return __LogOptions; }
		}

		public virtual ShowOption ShowOptions {
			set { __ShowOptions = value; }
			get { return __ShowOptions; }
		}

		public virtual string OutputPath {
			set { __OutputPath = value; }
			get { return __OutputPath; }
		}

		public virtual string ProxyPassword {
			set { __ProxyPassword = value; }
			get { return __ProxyPassword; }
		}

		public virtual ushort ProxyPort {
			set { __ProxyPort = (ushort)value; }
			get { return __ProxyPort; }
		}

		public virtual string ProxyURL {
			set { __ProxyURL = value; }
			get { return __ProxyURL; }
		}

		public virtual string ProxyUserID {
			set { __ProxyUserID = value; }
			get { return __ProxyUserID; }
		}

		public virtual bool SaveLogFile {
			set { __SaveLogFile = value; }
			get { return __SaveLogFile; }
		}

		public virtual string SMTPFrom {
			set { __SMTPFrom = value; }
			get { return __SMTPFrom; }
		}

		public virtual string SMTPHost {
			set { __SMTPHost = value; }
			get { return __SMTPHost; }
		}

		public virtual string SMTPPassword {
			set { __SMTPPassword = value; }
			get { return __SMTPPassword; }
		}

		public virtual ushort SMTPPort {
			set { __SMTPPort = (ushort)value; }
			get { return __SMTPPort; }
		}

		public virtual string SMTPUserID {
			set { __SMTPUserID = value; }
			get { return __SMTPUserID; }
		}

		public virtual string SupportURL {
			set { __SupportURL = value; }
			get { return __SupportURL; }
		}

		public virtual bool ActivateHandle {
			set { __ActivateHandle = value; }
			get { return __ActivateHandle; }
		}

		public virtual List<EurekaExceptionFilter> ExceptionFilters {
			set { __ExceptionFilters = value; }
			get { return __ExceptionFilters; }
		}

		public virtual TerminateBtnOperation TerminateBtnOperation {
			set { __TerminateBtnOperation = value; }
			get { return __TerminateBtnOperation; }
		}

		public virtual string TrakerAssignTo {
			set { __TrakerAssignTo = value; }
			get { return __TrakerAssignTo; }
		}

		public virtual string TrakerCategory {
			set { __TrakerCategory = value; }
			get { return __TrakerCategory; }
		}

		public virtual string TrakerPassword {
			set { __TrakerPassword = value; }
			get { return __TrakerPassword; }
		}

		public virtual string TrakerProject {
			set { __TrakerProject = value; }
			get { return __TrakerProject; }
		}

		public virtual string TrakerTrialID {
			set { __TrakerTrialID = value; }
			get { return __TrakerTrialID; }
		}

		public virtual string TrakerUserID {
			set { __TrakerUserID = value; }
			get { return __TrakerUserID; }
		}

		public virtual string WebPassword {
			set { __WebPassword = value; }
			get { return __WebPassword; }
		}

		public virtual ushort WebPort {
			set { __WebPort = (ushort)value; }
			get { return __WebPort; }
		}

		public virtual WebSendMode WebSendMode {
			set { __WebSendMode = value; }
			get { return __WebSendMode; }
		}

		public virtual string WebURL {
			set { __WebURL = value; }
			get { return __WebURL; }
		}

		public virtual string WebUserID {
			set { __WebUserID = value; }
			get { return __WebUserID; }
		}

		public virtual string ZipPassword {
			set { __ZipPassword = value; }
			get { return __ZipPassword; }
		}
		#endregion

		#region Helper methods

		/// <summary>
		/// For example, (MessageType)3 reads index 2, which holds "Error." in the defaults. A value
		/// of 0 or above the array length throws IndexOutOfRangeException.
		/// </summary>
		public string GetCustomText(MessageType msgType) {
			return __CustomizedTexts[(int)msgType - 1];
		}

		/// <summary>
		/// Writes into the current array in place, so instances that share it through Assign see
		/// the change too.
		/// </summary>
		public void SetCustomText(MessageType msgType, string value) {
			__CustomizedTexts[(int)msgType - 1] = value;
		}

		/// <summary>
		/// Returns true only when every bit of opt is set in ShowOptions. A combined opt needs all
		/// of its flags, and an opt of 0 always returns true.
		/// </summary>
		public bool GetShowOption(ShowOption opt) {
			return (opt & this.ShowOptions) == opt;
		}
		#endregion

	}


}
