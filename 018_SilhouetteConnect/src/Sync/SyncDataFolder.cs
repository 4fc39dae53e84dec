using System;
using System.IO.Abstractions;
using Silhouette.Connect.Configuration;
using Newtonsoft.Json;

namespace Silhouette.Connect.Sync
{
    /// <summary>
    /// A class that manages the lifetime and contents of the Sync data folder.
    /// </summary>
    public class SyncDataFolder : ISyncDataFolder
    {
        private readonly string stateFilePath;
        private readonly IFileSystem fileSystem;
        private readonly IConnectDirectoryManager directoryManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncDataFolder" /> class.
        /// </summary>
        /// <param name="fileSystem">The file system.</param>
        /// <param name="directoryManager">The directory manager.</param>
        public SyncDataFolder(IFileSystem fileSystem, IConnectDirectoryManager directoryManager)
        {
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            this.directoryManager = directoryManager ?? throw new ArgumentNullException(nameof(directoryManager));

            // The state file lives inside the sync folder, so DeleteSyncFolder also removes it.
            stateFilePath = this.fileSystem.Path.Combine(this.directoryManager.SyncFolder, StateFileName);
        }

        /// <summary>
        /// Prepares the working folder for a database sync.
        /// </summary>
        public void CreateSyncFolder()
        {
            fileSystem.Directory.CreateDirectory(directoryManager.SyncFolder);
        }

        /// <summary>
        /// Destroys any temporary files used in an interrupted sync to aid in resumability.
        /// </summary>
        public void DeleteSyncFolder()
        {
            if (fileSystem.Directory.Exists(directoryManager.SyncFolder))
            {
                fileSystem.Directory.Delete(directoryManager.SyncFolder, true);
            }
        }

        /// <summary>
        /// Updates the sync state folder with the latest information about the state of a sync.
        /// </summary>
        /// <param name="state">The sync state.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void SaveState(SyncState state)
        {
            if (state == null)
            {
                throw new ArgumentNullException(nameof(state));
            }

            // Private setters and the image field are included through their JsonProperty
            // attributes.
            string fileToWrite = JsonConvert.SerializeObject(state);

            fileSystem.File.WriteAllText(stateFilePath, fileToWrite, System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// Gets the current sync state based on the data folder contents.
        /// </summary>
        /// <returns> The sync state.</returns>
        public SyncState? GetState()
        {
            // No state file means no sync to resume.
            if (!fileSystem.File.Exists(stateFilePath))
            {
                //No state found.
                return null;
            }

            string jsonState = fileSystem.File.ReadAllText(stateFilePath, System.Text.Encoding.UTF8);
            // Deserialisation may still return null for a file whose contents are the JSON literal
            // null.
            return JsonConvert.DeserializeObject<SyncState>(jsonState);
        }

        private const string StateFileName = "SyncState.json";
    }
}
