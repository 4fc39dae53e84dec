/*
 * Holds per-machine Connect settings as one lazily loaded, XML-serialised singleton. The first
 * read of Instance loads MachineSettings.xml from the common settings folder, or starts from
 * defaults if no file exists; Save writes the current instance back, and the three backup methods
 * let callers keep an in-memory copy to revert to. Numeric setters replace out-of-range values
 * with defaults, and because XmlSerializer assigns through those setters, the same limits apply to
 * values read from disk. DatabaseConnectionString picks a LocalDB connection when sync is on and
 * the stored ConnectionString otherwise.
 */
namespace Silhouette.Connect.Configuration
{
    using System;
    using System.ComponentModel;
    using System.Data.SqlClient;
    using System.IO;
    using System.Text;
    using System.Xml.Serialization;
    using Silhouette.Api.Config;
    using Silhouette.Common;
    using Silhouette.Shared.Settings;

    /// <summary>
    /// This class stores settings for SilhouetteConnect
    /// </summary>
    public class MachineSettings : IConnectSettings
    {
        #region Constants

        /// <summary>
        /// Computed once at type initialisation; this path sits under the common program data
        /// folder whatever the mode, so building it never reads Instance.SyncEnabled while the type
        /// is still initialising.
        /// </summary>
        private static readonly string MachineSettingsFilePath = new DirectoryManager(mode: DirectoryManagerMode.MachineSettingsValue).MachineSettingsFilePath;
        private string licenseServiceUrl = "https://licensing-host.example/licensing/SilhouetteConnectLicenseService.asmx";
        private int maximumAgeOfExportedDataInDays = DefaultMaximumAgeOfExportedDataInDays;
        private int maximumAgeOfOldInstanceDataInDays = DefaultMaximumAgeOfOldInstanceDataInDays;
        private uint scanner2000PixelClock = 0x1F;
        private uint scanner2005BasePixelClock = 0x15;
        private int jpegQuality = DefaultJpegQuality;

        /// <summary>
        /// Fallbacks used both as initial values and as replacements for out-of-range assignments.
        /// </summary>
        private const int DefaultMaximumAgeOfExportedDataInDays = 3;
        private const int DefaultMaximumAgeOfOldInstanceDataInDays = 31;
        private const int DefaultJpegQuality = 92;
        private const uint DefaultBaudRate = 1000000;
        private const string NewLicenseServiceUrl = "https://licensing-host.example/licensing/SilhouetteConnectLicenseService.asmx";
        private const string OldLicenseServiceUrl = "http://licensing-host.example/licensing/SilhouetteConnectLicenseService.asmx";
        private const string DefaultSqlExpressConnectionString = @"Data Source=.\Silhouette;Initial Catalog=Silhouette;Integrated Security=SSPI;";
        #endregion Constants

        #region Private Declarations

        /// <summary>
        /// Null until Instance, Save or ResetToDefaultAndDeleteFile creates it.
        /// </summary>
        private static MachineSettings instance;
        private bool dummyScannerEnabled;

        /// <summary>
        /// Copy taken by BackupToMemory; null when there is nothing to restore.
        /// </summary>
        private static MachineSettings backupSettings;

        #endregion Private Declarations

        /// <summary>
        /// Singleton instance of this class. 
        /// </summary>
        public static MachineSettings Instance
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // Only the first access touches the disk; later ones return the cached object even
                // if the file changes.
                if (instance == null)
                {
                    MachineSettings.LoadSettings();
                }
                return instance;
            }
        }

        #region Database Properties

        /// <summary>
        /// With DefaultValue set, XmlSerializer leaves the element out when the value equals the
        /// default, and the initialiser restores it on load.
        /// </summary>
        [DefaultValue(DefaultSqlExpressConnectionString)]
        public string ConnectionString { get; set; } = DefaultSqlExpressConnectionString;

        /// <summary>
        /// Derived, not persisted. Example: with sync on and a LocalDB instance name of N, the
        /// result points to data source (LocalDb)\N, catalog Silhouette, with integrated security.
        /// </summary>
        [XmlIgnore]
        public string DatabaseConnectionString
        {
            get
            {
                try
                {
                    if (this.SyncEnabled)
                    {
                        var builder = new SqlConnectionStringBuilder()
                        {
                            DataSource = @"(LocalDb)\" + LocalDbSettings.InstanceName,
                            InitialCatalog = "Silhouette",
                            IntegratedSecurity = true,
                        };

                        return builder.ConnectionString;
                    }

                    return ConnectionString;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        public LocalDbSettings LocalDbSettings { get; set; } = new LocalDbSettings();

        #endregion Database Properties

        #region Scanner Methods

        public uint Scanner2000PixelClock
        {
            get { return scanner2000PixelClock; }
            set { scanner2000PixelClock = value; }
        }
        public uint Scanner2005BasePixelClock
        {
            get { return scanner2005BasePixelClock; }
            set { scanner2005BasePixelClock = value; }
        }

        #endregion Scanner Methods

        public bool SyncEnabled { get; set; }

        public string SyncUrl { get; set; } = string.Empty;

        public bool ProxyEnabled { get; set; }

        public string ProxyUrl { get; set; } = string.Empty;

        public int JpegQuality {
            set
            {
                // Accepts 1 to 100; anything else, such as 0 or 150, becomes 92.
                jpegQuality = (value > 0 && value <= 100) ? value : DefaultJpegQuality;
            }
            get
            {
                return jpegQuality;
            }
        }

        [DefaultValue(default(string))]
        public int? RemoteDebuggingPort { get; set; }

        [DefaultValue(DefaultMaximumAgeOfExportedDataInDays)]
        public int MaximumAgeOfExportedDataInDays {
            set
            {
                // Accepts 1 to 7 days; 0 or 10 both become 3.
                maximumAgeOfExportedDataInDays = (value >= 1 && value <= 7) ? value : DefaultMaximumAgeOfExportedDataInDays;
            }
            get
            {
                return maximumAgeOfExportedDataInDays;
            }
        }

        [DefaultValue(DefaultMaximumAgeOfOldInstanceDataInDays)]
        public int MaximumAgeOfOldInstanceDataInDays
        {
            set
            {
                // Accepts 0 to 365 days, so zero is allowed here; -1 or 400 becomes 31.
                maximumAgeOfOldInstanceDataInDays = (value >= 0 && value <= 365) ? value : DefaultMaximumAgeOfOldInstanceDataInDays;
            }
            get
            {
                return maximumAgeOfOldInstanceDataInDays;
            }
        }

        public bool DummyScannerEnabled
        {
            get { return dummyScannerEnabled; }
            set { dummyScannerEnabled = value; }
        }

        public string LicenseServiceUrl
        {
            // Only the getter maps the old plain-HTTP address to the HTTPS one; since
            // XmlSerializer reads through the getter, the next save writes the HTTPS address to
            // the file.
            get
            {
                // Automicatically convert to SSL
                if (licenseServiceUrl == OldLicenseServiceUrl)
                    return NewLicenseServiceUrl;
                else
                    return licenseServiceUrl;
            }
            set
            {
                licenseServiceUrl = value;
            }
        }

        [DefaultValue(false)]
        public bool Star1CableEnabled { get; set; } = false;

        [DefaultValue(DefaultBaudRate)]
        public uint Star1CableBaudRate { get; set; } = DefaultBaudRate;

        [DefaultValue("1,2")]
        public string Star1CableSupportedVersions { get; set; } = "1,2";

        private MachineSettings()
        {

        }

        #region Util Methods

        public static string GetRootUrl()
        {
            // Strips everything from the first case-insensitive /serviceview.asmx onwards, so
            // .../sync/ServiceView.asmx becomes .../sync; a SyncUrl without that segment,
            // including an empty one, throws.
            int urlIndex = Instance.SyncUrl.IndexOf("/serviceview.asmx", StringComparison.OrdinalIgnoreCase);

            if (urlIndex == -1)
            {
                throw new InvalidOperationException("Invalid sync url detected");
            }

            return Instance.SyncUrl.Substring(0, urlIndex);
        }

        #endregion Util Methods

        /// <summary>
        /// Save the settings to disk.
        /// Will CreateInstance if it does not exist.
        /// </summary>
        public static void Save()
        {
            // If nothing was loaded yet, a fresh default instance is saved, replacing any existing
            // file without reading it first.
            if (MachineSettings.instance == null) MachineSettings.instance = new MachineSettings();
            SaveSettings();
        }

        public static void ResetToDefaultAndDeleteFile()
        {
            // Because the new default instance is assigned first, later reads of Instance use it
            // and never reload the file.
            MachineSettings.instance = new MachineSettings();
            FileUtil.DeleteFileBestEffort(MachineSettingsFilePath);
        }

        public static void BackupToMemory()
        {
            // Expects an instance to exist already. MemberwiseClone copies fields shallowly, so
            // the backup and the live instance share the same LocalDbSettings object.
            backupSettings = (MachineSettings)MachineSettings.instance.MemberwiseClone();
        }

        public static void RestoreBackupFromMemory()
        {
            if(backupSettings != null)
            {
                // Clearing the backup after swapping it in makes a second restore a no-op; a
                // failed save is ignored, leaving the restored values only in memory.
                MachineSettings.instance = backupSettings;
                backupSettings = null;

                // Re save them
                try
                {
                    MachineSettings.SaveSettings();
                }
                catch
                {
                    // Ignore exceptions if we can't save
                }
            }
        }

        public static void DeleteBackupFromMemory()
        {
            backupSettings = null;
        }

        #region Private Methods

        private static void SaveSettings()
        {
            // Truncates and rewrites the whole file as UTF-8; the settings folder must already
            // exist, because StreamWriter does not create it.
            var serializer = new XmlSerializer(typeof(MachineSettings));
            using (var writer = new StreamWriter(MachineSettingsFilePath, false, Encoding.UTF8))
                serializer.Serialize(writer, MachineSettings.instance);
        }

        private static void LoadSettings()
        {
            var fileName = MachineSettingsFilePath;

            // A missing file gives defaults without writing one; the file appears only on the next
            // Save.
            if (!File.Exists(fileName))
            {
                MachineSettings.instance = new MachineSettings();
                return;
            }

            var serializer = new XmlSerializer(typeof(MachineSettings));
            // The reader detects the encoding from a byte order mark, which matches the UTF-8
            // files that Save writes.
            using (var reader = new StreamReader(fileName, true))
                MachineSettings.instance = (MachineSettings)serializer.Deserialize(reader);
        }
        #endregion Private Methods
    }
}
