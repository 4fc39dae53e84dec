namespace Silhouette.Connect.Configuration
{
    using System;
    using System.ComponentModel;
    using System.IO.Abstractions;
    using System.Reflection;
    using Silhouette.Shared;
    using Common.Util;

    /// <summary>
    /// This class provides all the file and directory paths for SilhouetteConnect.
    /// </summary>
    public class DirectoryManager : IDirectoryManager, IConnectDirectoryManager
    {
        private const string CabInstallFolder = "CabInstalls";
        private const string ClientCodeIniFile = "ClientCode.ini";
        private const string ClinicalImagesFolderName = "Sdrs";
        private const string FileNotesFolderName = "FileNotes";

        private const string DatabaseBackupFolderName = "Backup";

        private const string ExportsFolderName = "Exports";

        private const string LicenseFile = "SilhouetteConnect.lic";
        private const string LogsFolderName = "Logs";
        private const string MachineSettingsFile = "MachineSettings.xml";
        private const string OrganisationSettingsFile = "OrganisationSettings.xml";
        private const string ReportTemplateFolderName = "Reports";
        private const string ReportsFolderName = "Reports";
        private const string SettingsFolderName = "Settings";
        private const string OutlineModelFolderName = "OutlineModel";
        private const string CustomFilesFolderName = "Images";
        private const string OutlineModelFileExtension = ".som";
        private const string SyncVerificationSettingsFile = "SyncVerificationSettings.xml";
        private const string TempFolderName = "Temp";

        public const string UploadedDatabaseBackupFilename = "Silhouette_Uploaded.bak";
        public const string UploadedDatabaseBackupZipFilename = "Silhouette_Uploaded.zip";
        private readonly DirectoryManagerMode mode;
        private readonly IFileSystem fileSystem;

        public DirectoryManager(IFileSystem fileSystem = null, DirectoryManagerMode mode = DirectoryManagerMode.MachineSettingsValue)
        {
            if (!Enum.IsDefined(typeof(DirectoryManagerMode), mode))
            {
                throw new InvalidEnumArgumentException(nameof(mode), (int) mode, typeof(DirectoryManagerMode));
            }

            this.mode = mode;
            this.fileSystem = fileSystem ?? new FileSystem();
        }

        /// <summary>
        /// Per-user data is used either when forced by the mode or, by default, when sync is
        /// enabled; standalone machines share the common folder.
        /// </summary>
        private bool UseUserProgramDataFolder => this.mode == DirectoryManagerMode.UserDataFolder ||
                                                 (this.mode == DirectoryManagerMode.MachineSettingsValue && MachineSettings.Instance.SyncEnabled);

        /// <summary>
        /// Logs always go under the common folder, whatever the mode, so all users write to one
        /// place.
        /// </summary>
        public string LogsDirectory => fileSystem.Path.Combine(CommonProgramDataFolder, LogsFolderName);

        /// <summary>
        /// Application folder.
        /// </summary>
        /// <remarks>For an installed application this is the installation folder. It contains executables, dlls, etc.</remarks>
        public static string ApplicationFolder
        {
            // Resolved from the executing assembly, so it points at the folder holding this dll,
            // not the current directory.
            get
            {
                string result = Assembly.GetExecutingAssembly().Location;
                result = System.IO.Path.GetDirectoryName(result);
                return result;
            }
        }

        public static string WebRootFolder
        {
            get
            {
                return System.IO.Path.Combine(DirectoryManager.ApplicationFolder, "Web");
            }
        }

        /// <summary>
        /// Returns the SilhouetteConnect folder below the common application data folder (ie: \ProgramData).
        /// </summary>
        public static string CommonProgramDataFolder
        {
            get
            {
                var basePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                return GetSilhouetteConnectProgramDataFolder(basePath);
            }
        }

        public static string UserProgramDataFolder
        {
            get
            {
                var basePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return GetSilhouetteConnectProgramDataFolder(basePath);
            }
        }

        /// <summary>
        /// Everything derived from this, such as clinical data, settings, reports and outline
        /// models, moves with the sync setting, so toggling sync changes where existing files are
        /// looked for.
        /// </summary>
        public string ProgramDataFolder => UseUserProgramDataFolder
                                               ? UserProgramDataFolder
                                               : CommonProgramDataFolder;

        /// <summary>
        /// The data folder for patient data; eg C:\ProgramData\...\SilhouetteConnect\Data 
        /// </summary>
        public string ClinicalDataFolder => fileSystem.Path.Combine(ProgramDataFolder, "Data");

        /// <summary>
        /// The settings folder; eg C:\ProgramData\...\SilhouetteConnect\Settings 
        /// </summary>
        public string SettingsDirectory => fileSystem.Path.Combine(ProgramDataFolder, SettingsFolderName);

        /// <summary>
        /// Machine-wide settings stay in the common folder so they can be read before the mode is
        /// known.
        /// </summary>
        public string CommonSettingsDirectory => fileSystem.Path.Combine(CommonProgramDataFolder, SettingsFolderName);

        public string OutlineModelDirectory => fileSystem.Path.Combine(ProgramDataFolder, OutlineModelFolderName);

        public string CustomFilesDirectory => fileSystem.Path.Combine(ProgramDataFolder, CustomFilesFolderName);

        /// <summary>
        /// CEF Cache path
        /// </summary>
        public string CefCachePath => fileSystem.Path.Combine(UserProgramDataFolder, "CefCache");

        /// <summary>
        /// The folder in which CAB files to upgrade/downgrade Silhouette are located.
        /// </summary>
        public string CabInstallDirectory => fileSystem.Path.Combine(CommonProgramDataFolder, CabInstallFolder);

        /// <summary>
        /// full filepath to the sqlce database.
        /// </summary>
        /// <remarks>Example: C:\ProgramData\...\SilhouetteConnect\Data\Silhouette.sdf</remarks>
        public string SqlCompactEditionDatabaseFilePath
            => fileSystem.Path.Combine(CommonProgramDataFolder, "Data", "Silhouette.sdf");

        /// <summary>
        /// The reports directory.
        /// </summary>
        /// <remarks>Example: C:\ProgramData\...\SilhouetteConnect\Data\Reports</remarks>
        public string ReportsPath => fileSystem.Path.Combine(ClinicalDataFolder, ReportsFolderName);

        public string DatabaseBackupDirectory => fileSystem.Path.Combine(this.ClinicalDataFolder, DatabaseBackupFolderName);

        /// <summary>
        /// The sync working folder.
        /// </summary>
        /// <remarks>Example: C:\ProgramData\...\SilhouetteConnect\Data\Sync </remarks>
        public string SyncFolder => fileSystem.Path.Combine(ClinicalDataFolder, "Sync");

        /// <summary>
        /// This is where we unzip the downloaded backup .bak
        /// </summary>
        public string SyncUploadedDatabaseBackupPath =>
            fileSystem.Path.Combine(SyncFolder, UploadedDatabaseBackupFilename);

        public string SyncUploadedDatabaseBackupZipPath =>
            fileSystem.Path.Combine(SyncFolder, UploadedDatabaseBackupZipFilename);

        /// <summary>
        /// Temporary folder shared between users.
        /// </summary>
        public string TempFileFolder => fileSystem.Path.Combine(CommonProgramDataFolder, TempFolderName);

        public string LicenseFilePath => fileSystem.Path.Combine(CommonProgramDataFolder, LicenseFile);

        public string ClientCodeInitFilePath => fileSystem.Path.Combine(CommonSettingsDirectory, ClientCodeIniFile);

        /// <summary>
        /// Must stay in the common folder: MachineSettings reads this path to learn whether sync is
        /// enabled, which in turn decides the other folders.
        /// </summary>
        public string MachineSettingsFilePath => fileSystem.Path.Combine(CommonSettingsDirectory, MachineSettingsFile);

        public string OrganisationSettingsFilePath
            => fileSystem.Path.Combine(SettingsDirectory, OrganisationSettingsFile);

        /// <summary>
        /// Lives in the mode-dependent settings folder, so in sync mode each user has their own
        /// copy.
        /// </summary>
        public string SyncVerificationSettingsFilePath => fileSystem.Path.Combine(SettingsDirectory, SyncVerificationSettingsFile);

        /// <summary>
        /// Returns complete path of an sdr filename.
        /// </summary>
        /// <param name="filename">The sdr filename.</param>
        /// <returns>Example: C:\ProgramData\...\SilhouetteConnect\Data\Sdrs\F\F8489ce87-e9f1-2488-de65-008fbe80ccb6.sdr.</returns>
        public string GetSdrPath(string filename)
        {
            if (filename == null) throw new ArgumentNullException(nameof(filename));

            // An extension is added only when none is present; "abc" becomes "abc.sdr", but
            // "abc.jpg" is kept as it is.
            filename = this.EnsureFileExtension(filename, ".sdr");
            // The subfolder is chosen from the filename by DirectoryUtil, which spreads images
            // over several folders.
            var directoryPath = DirectoryUtil.GetDirectoryFromFilename(this.GetClinicalImagesDirectory(), filename);
            return fileSystem.Path.Combine(directoryPath, filename);
        }

        public string GetCustomerLogoPath() => fileSystem.Path.Combine(CustomFilesDirectory, "customer-logo.png");

        public string GetCustomFilePath(string filename) => fileSystem.Path.Combine(CustomFilesDirectory, filename);

        /// <summary>
        /// Returns full pathname of a CAB file in the cabInstall folder
        /// </summary>
        /// <param name="cabName"></param>
        /// <returns></returns>
        public string GetCabInstallPath(string cabName)
        {
            return fileSystem.Path.Combine(CabInstallDirectory, cabName);
        }

        /// <summary>
        /// Returns the full path for a static image used within Silhouette.
        /// </summary>
        /// <param name="imageFullName"></param>
        /// <returns></returns>
        public string GetImagePath(string imageFullName)
        {
            var path = fileSystem.Path.Combine(DirectoryManager.WebRootFolder, "img", imageFullName);

            // Returns null when the image is missing; see the note below.
            if (fileSystem.File.Exists(path))
            {
                return path;
            }

            // We can't throw an exception here because Connect doesn't ship all the images in the shipped installation
            // Returning null as a result of a fail to find an image will cause the code to use a default, but won't include the bitmap in the
            // assessment reports.
            return null;
        }

        /// <summary>
        /// For SilhouetteCentral
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public string GetEmailTemplatePath(string fileName)
        {
            throw new NotSupportedException("The email template path only applies to SilhouetteCentral at present.");
        }

        public string GetProgressNotesDirectory() =>
            throw new NotSupportedException("The progress notes path only applies to SilhouetteCentral at present.");

        public string GetSupportStatementTextPath() => fileSystem.Path.Combine(SettingsDirectory, "support.txt");

        public string GetCustomCoverTemplatePath() => throw new NotSupportedException("Progress Notes Cover template only applies to SilhouetteCentral at present.");

        /// <summary>
        /// Retrieved the assessment report template directory
        /// </summary>
        /// <returns></returns>
        public string GetReportTemplateDirectory()
        {
            // Uses the same folder name as ReportsPath, but this one sits under ProgramDataFolder
            // instead of the Data folder.
            return fileSystem.Path.Combine(ProgramDataFolder, ReportsFolderName);
        }

        /// <summary>
        /// The clinical images folder.
        /// </summary>
        /// <remarks>Example: 'C:\ProgramData\...\SilhouetteConnect\Data\Sdrs'</remarks>
        public string GetClinicalImagesDirectory()
        {
            return fileSystem.Path.Combine(ClinicalDataFolder, ClinicalImagesFolderName);
        }

        /// <summary>
        /// The folder for generated diagrams.
        /// </summary>
        /// <remarks>Example: 'C:\ProgramData\...\SilhouetteConnect\Data\FileNotes'</remarks>
        public string GetFileNotesDirectory()
        {
            return fileSystem.Path.Combine(ClinicalDataFolder, FileNotesFolderName);
        }

        public string GetAttributeFilePath(string filename)
        {
            if (filename == null) throw new ArgumentNullException(nameof(filename));

            var directoryPath = DirectoryUtil.GetDirectoryFromFilename(this.GetFileNotesDirectory(), filename);
            return fileSystem.Path.Combine(directoryPath, filename);
        }

        public string GetOutlineModelFilePath(string filename)
        {
            // The extension is added after combining, so a filename that already has an extension
            // keeps it.
            var filepath = fileSystem.Path.Combine(OutlineModelDirectory, filename);

            return EnsureFileExtension(filepath, OutlineModelFileExtension);
        }

        /// <summary>
        /// Get the directory in which the given filename should be stored.
        /// </summary>
        public string GetAttributeFileDirectory(string filename)
        {
            if (filename == null) throw new ArgumentNullException(nameof(filename));

            return DirectoryUtil.GetDirectoryFromFilename(this.GetFileNotesDirectory(), filename);
        }

        /// <summary>
        /// Gets the clinical export directory.
        /// </summary>
        public string GetClinicalExportDirectory()
        {
            return fileSystem.Path.Combine(ClinicalDataFolder, ExportsFolderName);
        }

        public string GetSettingsDirectory()
        {
            return SettingsDirectory;
        }

        /// <summary>
        /// Gets the dashboard directory.
        /// This method is included for compatibility with IDirectoryManager
        /// </summary>
        public string GetDashboardsDirectory()
        {
            throw new NotSupportedException();
        }

        public string GetOutlineModelDirectory()
        {
            return OutlineModelDirectory;
        }

        public string GetAssessmentReportTemplatePath(Guid reportTemplateId)
        {
            // The template file is named by the GUID in its default format, for example
            // "{guid}.xml".
            return fileSystem.Path.Combine(GetReportTemplateDirectory(), $"{reportTemplateId}.xml");
        }

        /// <summary>
        /// Creates directory structure expected by Silhouette Connect. 
        /// This includes logs, data, settings, cache, cab install, report, outline model and custom file folders.
        /// Should only be called by installation scripts and other machine management processes.
        /// </summary>
        public void CreateDirectoryStructure()
        {
            // Created before the other folders; the common folder is created as a parent of Logs
            // anyway, and the explicit call below does nothing by then.
            this.fileSystem.Directory.CreateDirectory(this.LogsDirectory);
            this.fileSystem.Directory.CreateDirectory(CommonProgramDataFolder);
            // Both the common and per-user roots are created whichever mode is active, so
            // switching sync later finds both.
            this.fileSystem.Directory.CreateDirectory(UserProgramDataFolder);
            this.fileSystem.Directory.CreateDirectory(ClinicalDataFolder);
            this.fileSystem.Directory.CreateDirectory(CommonSettingsDirectory);
            this.fileSystem.Directory.CreateDirectory(SettingsDirectory);
            this.fileSystem.Directory.CreateDirectory(CefCachePath);
            this.fileSystem.Directory.CreateDirectory(CabInstallDirectory);
            this.fileSystem.Directory.CreateDirectory(GetReportTemplateDirectory());
            this.fileSystem.Directory.CreateDirectory(OutlineModelDirectory);
            this.fileSystem.Directory.CreateDirectory(CustomFilesDirectory);
        }

        /// <summary>
        /// Treats a trailing dot or no dot as "no extension".
        /// </summary>
        private string EnsureFileExtension(string filename, string extension)
        {
            var currentExtension = fileSystem.Path.GetExtension(filename);
            if (string.IsNullOrEmpty(currentExtension))
            {
                filename = filename + extension;
            }

            return filename;
        }

        private static string GetSilhouetteConnectProgramDataFolder(string basePath)
        {
            return System.IO.Path.Combine(basePath, "GALTETEC Medical Limited", "SilhouetteConnect");
        }

        public string GetProgressNoteFilePath(Guid revisionId)
        {
            // GetProgressNotesDirectory throws NotSupportedException here, so this method always
            // throws on this client.
            var progressNotesDirectory = this.GetProgressNotesDirectory();
            var directoryPath = DirectoryUtil.GetDirectoryFromFilename(progressNotesDirectory, revisionId.ToString());
            return System.IO.Path.Combine(directoryPath, $"{revisionId}.pdf");
        }
    }
}
