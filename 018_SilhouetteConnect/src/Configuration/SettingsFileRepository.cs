/*
 * Stores the sync verification settings as an XML file at the directory manager's path, and only
 * while MachineSettings reports sync as enabled. Reads return null when sync is off or the file is
 * absent. Saves reject null settings and a disabled sync before creating the folder and writing.
 * All file access goes through the injected IFileSystem.
 */
using System;
using System.IO.Abstractions;
using System.Xml.Serialization;

namespace Silhouette.Connect.Configuration
{
    public class SettingsFileRepository : ISettingsFileRepository
    {
        private readonly IConnectDirectoryManager directoryManager;
        private readonly IFileSystem fileSystem;

        public SettingsFileRepository(IConnectDirectoryManager directoryManager, IFileSystem fileSystem)
        {
            this.directoryManager = directoryManager ?? throw new ArgumentNullException(nameof(directoryManager));
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        public SyncVerificationSettings GetSyncVerificationSettings()
        {
            if (!MachineSettings.Instance.SyncEnabled)
            {
                return null;
            }

            var filePath = directoryManager.SyncVerificationSettingsFilePath;

            // An absent file is not an error; callers get null, the same as when sync is disabled.
            return !fileSystem.File.Exists(filePath) ? null : DeserializeSettings<SyncVerificationSettings>(filePath);
        }

        public void SaveSyncVerificationSettings(SyncVerificationSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            if (!MachineSettings.Instance.SyncEnabled)
            {
                throw new InvalidOperationException("Cannot save sync verification settings if sync is not enabled");
            }

            var filePath = directoryManager.SyncVerificationSettingsFilePath;
            // Creates the settings folder if needed, since the write below does not.
            fileSystem.Directory.CreateDirectory(fileSystem.Path.GetDirectoryName(filePath));
            SerializeSettings(settings, filePath);
        }

        private T DeserializeSettings<T>(string filePath)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var fileStream = fileSystem.FileStream.New(filePath, System.IO.FileMode.Open))
                return (T)serializer.Deserialize(fileStream);
        }

        private void SerializeSettings<T>(T settings, string filePath)
        {
            var serializer = new XmlSerializer(typeof(T));
            // FileMode.Create truncates an existing file, so each save fully replaces the previous
            // content.
            using (var writer = fileSystem.FileStream.New(filePath, System.IO.FileMode.Create))
                serializer.Serialize(writer, settings);
        }
    }
}
