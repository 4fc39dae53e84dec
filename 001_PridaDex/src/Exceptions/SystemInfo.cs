using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;

namespace PridaDex.Exceptions
{
    /// <summary>
    /// Facts about the exception, the program, the user and the computer that go into a report.
    /// </summary>
    public static class SystemInfo
    {
        #region Exception

        /// <summary>
        /// Eight hex digits taken from the exception's type and stack trace, so the same fault
        /// gives the same ID and duplicates can be found in the log.
        /// </summary>
        public static string GetExceptionID(ExceptionData exceptData)
        {
            Exception error = exceptData.InData.Error;
            if (error == null)
            {
                return "";
            }
            // Built from the type and stack trace only, not the message. The same fault with
            // different data therefore gets the same ID.
            string source = error.GetType().FullName + "|" + error.StackTrace;
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(source));
                // Turns the first four hash bytes into a number, written as eight upper-case hex
                // digits.
                return BitConverter.ToUInt32(hash, 0).ToString("X8");
            }
        }

        public static DateTime GetExceptionTime(Exception exception)
        {
            return DateTime.Now;
        }

        /// <summary>
        /// The IL offset of the frame that threw, as eight hex digits.
        /// </summary>
        public static string GetExceptionAddress(Exception exception)
        {
            // false because no file or line information is needed, only the offset.
            StackFrame[] frames = new StackTrace(exception, false).GetFrames();
            // Frame 0 is the throwing frame. With no frames the result is 00000000.
            int offset = frames != null && frames.Length > 0 ? frames[0].GetILOffset() : 0;
            return offset.ToString("X8");
        }

        public static string GetExceptionModuleName(ExceptionData exceptData)
        {
            Exception error = exceptData.InData.Error;
            // TargetSite is null when the throwing method isn't known; the assembly stored with
            // the exception is used then.
            if (error != null && error.TargetSite != null)
            {
                return error.TargetSite.Module.Name;
            }
            Assembly assembly = exceptData.InData.ExceptionAssembly;
            return assembly != null ? assembly.ManifestModule.Name : "";
        }

        public static string GetExceptionModuleVersion(ExceptionData exceptData)
        {
            Exception error = exceptData.InData.Error;
            Assembly assembly = error != null && error.TargetSite != null
                ? error.TargetSite.Module.Assembly
                : exceptData.InData.ExceptionAssembly;
            // Major.Minor.Build.Revision, or empty when neither source gives an assembly.
            return assembly != null ? assembly.GetName().Version.ToString() : "";
        }

        public static string GetExceptionType(ExceptionData exceptData)
        {
            return exceptData.InData.Error.GetType().FullName;
        }

        public static string GetExceptionMessage(ExceptionData exceptData)
        {
            return exceptData.InData.ErrorMessage ?? "";
        }

        #endregion

        #region Assembly and program

        public static string GetAssemblyDescription(Assembly assembly)
        {
            if (assembly == null)
            {
                return "";
            }
            var description = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyDescriptionAttribute));
            return description != null ? description.Description : "";
        }

        public static string GetAssemblyName(Assembly assembly)
        {
            return assembly != null ? assembly.GetName().Name : "";
        }

        private static Assembly ProgramAssembly
        {
            // GetEntryAssembly is null when the process was started from unmanaged code;
            // GetCallingAssembly is used then.
            get { return Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly(); }
        }

        public static DateTime GetProgramStartTime()
        {
            return Process.GetCurrentProcess().StartTime;
        }

        public static TimeSpan GetProgramUpTime()
        {
            // Both times are local, so the difference needs no time-zone conversion.
            return DateTime.Now - GetProgramStartTime();
        }

        public static string GetProgramName()
        {
            var title = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(ProgramAssembly, typeof(AssemblyTitleAttribute));
            // An empty title falls back to the assembly name.
            return title != null && title.Title.Length > 0 ? title.Title : ProgramAssembly.GetName().Name;
        }

        public static string GetProgramVersion()
        {
            return ProgramAssembly.GetName().Version.ToString();
        }

        /// <summary>
        /// The command-line arguments after the program path.
        /// </summary>
        public static string GetProgramParameters()
        {
            // Skip(1) drops the program path. An argument that contained spaces loses its quotes
            // in the join.
            return string.Join(" ", Environment.GetCommandLineArgs().Skip(1).ToArray());
        }

        /// <summary>
        /// When the program's file was built, taken from its last write time.
        /// </summary>
        public static DateTime GetProgramCompilationTime()
        {
            return File.GetLastWriteTime(ProgramAssembly.Location);
        }

        public static string GetGMTDate(DateTime date)
        {
            // RFC 1123 form, always in GMT and the invariant culture.
            return date.ToUniversalTime().ToString("r", CultureInfo.InvariantCulture);
        }

        public static string GetCompanyName()
        {
            var company = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(ProgramAssembly, typeof(AssemblyCompanyAttribute));
            return company != null ? company.Company : "";
        }

        #endregion

        #region User

        public static string GetUserName()
        {
            return Environment.UserName;
        }

        public static string GetUserId()
        {
            return Environment.UserDomainName + "\\" + Environment.UserName;
        }

        public static string GetUserRole()
        {
            try
            {
                var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                // Checks the current token. Under UAC a filtered token reports User even for an
                // administrator account.
                return principal.IsInRole(WindowsBuiltInRole.Administrator) ? "Administrator" : "User";
            }
            catch
            {
                return "";
            }
        }

        #endregion

        #region Active controls

        public static string GetActiveFormClass()
        {
            // ActiveForm is null when no form of this application has focus.
            Form form = Form.ActiveForm;
            return form != null ? form.GetType().FullName : "";
        }

        public static string GetActiveFormText()
        {
            Form form = Form.ActiveForm;
            return form != null ? form.Text : "";
        }

        public static string GetActiveControlName()
        {
            Form form = Form.ActiveForm;
            return form != null && form.ActiveControl != null ? form.ActiveControl.GetType().FullName : "";
        }

        public static string GetActiveControlText()
        {
            Form form = Form.ActiveForm;
            return form != null && form.ActiveControl != null ? form.ActiveControl.Text : "";
        }

        #endregion

        #region Computer

        public static string GetMachineName()
        {
            return Environment.MachineName;
        }

        private static ulong QueryOperatingSystem(string property)
        {
            // Memory figures come from WMI, in kilobytes; 0 where WMI can't be had.
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT " + property + " FROM Win32_OperatingSystem"))
                {
                    foreach (ManagementObject item in searcher.Get())
                    {
                        // Converted to bytes, and only the first row is read. Example: 8,388,608
                        // becomes 8,589,934,592.
                        return Convert.ToUInt64(item[property]) * 1024;
                    }
                }
            }
            catch
            {
            }
            return 0;
        }

        public static ulong GetTotalMemorySize()
        {
            return QueryOperatingSystem("TotalVisibleMemorySize");
        }

        public static ulong GetFreeMemorySize()
        {
            return QueryOperatingSystem("FreePhysicalMemory");
        }

        private static DriveInfo SystemDrive
        {
            // This is the drive holding the application's folder, which need not be the Windows
            // drive.
            get { return new DriveInfo(Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory)); }
        }

        public static long GetTotalDriveSize()
        {
            try
            {
                return SystemDrive.TotalSize;
            }
            catch
            {
                return 0;
            }
        }

        public static long GetFreeDriveSize()
        {
            try
            {
                return SystemDrive.AvailableFreeSpace;
            }
            catch
            {
                return 0;
            }
        }

        public static string GetOsUptime()
        {
            // TickCount turns negative after about 24.9 days. Masking the sign bit keeps it
            // non-negative, so the uptime shown restarts after each wrap.
            return TimeSpan.FromMilliseconds(Environment.TickCount & int.MaxValue).ToString();
        }

        public static string GetProcessorInfo()
        {
            string identifier = Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER");
            // Ends with the logical processor count, for example ", 8 x".
            return (string.IsNullOrEmpty(identifier) ? "" : identifier + ", ") + Environment.ProcessorCount + " x";
        }

        public static string GetScreenSize()
        {
            Screen screen = Screen.PrimaryScreen;
            // Describes the primary screen only.
            return screen.Bounds.Width + " x " + screen.Bounds.Height + ", " + screen.BitsPerPixel + " bit";
        }

        public static string GetScreenDpi()
        {
            try
            {
                // A null window handle gives a Graphics for the desktop.
                using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    return g.DpiX.ToString(CultureInfo.InvariantCulture);
                }
            }
            catch
            {
                return "";
            }
        }

        public static string GetDefaultPrinter()
        {
            try
            {
                // A new PrinterSettings starts on the default printer.
                return new PrinterSettings().PrinterName ?? "";
            }
            catch
            {
                return "";
            }
        }

        #endregion

        #region Operating system

        public static string GetOsVersion()
        {
            return Environment.OSVersion.VersionString;
        }

        public static string GetOsBuild()
        {
            return Environment.OSVersion.Version.Build.ToString();
        }

        public static string GetOsServicePack()
        {
            return Environment.OSVersion.ServicePack;
        }

        public static string GetOsLanguage()
        {
            // The UI language the OS was installed with, not the current user's.
            return CultureInfo.InstalledUICulture.EnglishName;
        }

        public static string GetOsCharset()
        {
            // On .NET Framework this is the ANSI code page name, for example windows-1252.
            return Encoding.Default.WebName;
        }

        #endregion

        #region Network

        private static IPInterfaceProperties[] InterfaceProperties
        {
            get
            {
                try
                {
                    // Only interfaces that are up and not loopback are used. A failure gives an
                    // empty set instead of an exception.
                    return NetworkInterface.GetAllNetworkInterfaces()
                        .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        .Select(n => n.GetIPProperties()).ToArray();
                }
                catch
                {
                    return new IPInterfaceProperties[0];
                }
            }
        }

        private static string Join(System.Collections.Generic.IEnumerable<string> values)
        {
            // Empty entries are dropped, so an interface with no value leaves no double comma.
            return string.Join(", ", values.Where(v => !string.IsNullOrEmpty(v)).ToArray());
        }

        private static System.Collections.Generic.IEnumerable<UnicastIPAddressInformation> IPv4Addresses
        {
            get
            {
                // Only IPv4 addresses are kept; IPv6 addresses are skipped.
                return InterfaceProperties.SelectMany(p => p.UnicastAddresses.Cast<UnicastIPAddressInformation>())
                    .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
            }
        }

        public static string GetIpAddresses()
        {
            return Join(IPv4Addresses.Select(a => a.Address.ToString()));
        }

        public static string GetIpSubMasks()
        {
            try
            {
                // A missing mask becomes an empty entry, which Join then drops.
                return Join(IPv4Addresses.Select(a => a.IPv4Mask != null ? a.IPv4Mask.ToString() : ""));
            }
            catch
            {
                return "";
            }
        }

        public static string GetGateWaysAddresses()
        {
            return Join(InterfaceProperties.SelectMany(p => p.GatewayAddresses.Select(g => g.Address.ToString())));
        }

        public static string GetDns1Addresses()
        {
            // The first DNS server of each interface. GetDns2Addresses takes the second.
            return Join(InterfaceProperties.Select(p => p.DnsAddresses.Count > 0 ? p.DnsAddresses[0].ToString() : ""));
        }

        public static string GetDns2Addresses()
        {
            return Join(InterfaceProperties.Select(p => p.DnsAddresses.Count > 1 ? p.DnsAddresses[1].ToString() : ""));
        }

        public static bool GetDhcpEnabled()
        {
            try
            {
                // True when any active interface uses DHCP for IPv4.
                return InterfaceProperties.Any(p => p.GetIPv4Properties() != null && p.GetIPv4Properties().IsDhcpEnabled);
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Modules and processes

        public static ProcessModuleCollection GetLoadedModulesInfo()
        {
            // Modules of this process only.
            return Process.GetCurrentProcess().Modules;
        }

        /// <summary>
        /// The running processes whose name can still be read; one that exits meanwhile is left
        /// out.
        /// </summary>
        public static Process[] GetProcessesInfo()
        {
            return Process.GetProcesses().Where(p =>
            {
                try
                {
                    // Reading ProcessName throws InvalidOperationException once the process has
                    // exited.
                    return p.ProcessName != null;
                }
                catch (InvalidOperationException)
                {
                    return false;
                }
            }).ToArray();
        }

        #endregion
    }
}
