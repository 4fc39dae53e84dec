namespace Silhouette.Connect.Authentication
{
    using System.IO;
    using System.IO.IsolatedStorage;

    /// <summary>
    /// Keeps the bytes in a file in the current user's isolated storage for this assembly.
    /// </summary>
    public class IsolatedStorageProvider : IStorageProvider
    {
        /// <summary>
        /// One fixed file name, so each user and assembly keeps at most one block of bytes.
        /// </summary>
        private const string FileName = "tokens.dat";

        public byte[] Read()
        {
            using (IsolatedStorageFile store = GetStore())
            {
                // A missing file means nothing is stored, which is reported as null rather than an
                // empty array.
                if (!store.FileExists(FileName))
                {
                    return null;
                }

                using (var stream = new IsolatedStorageFileStream(FileName, FileMode.Open, FileAccess.Read, store))
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
        }

        public void Write(byte[] data)
        {
            // FileMode.Create truncates an existing file, so a shorter block leaves none of the
            // old bytes behind.
            using (IsolatedStorageFile store = GetStore())
            using (var stream = new IsolatedStorageFileStream(FileName, FileMode.Create, FileAccess.Write, store))
            {
                stream.Write(data, 0, data.Length);
            }
        }

        public void Clear()
        {
            using (IsolatedStorageFile store = GetStore())
            {
                if (store.FileExists(FileName))
                {
                    store.DeleteFile(FileName);
                }
            }
        }

        private static IsolatedStorageFile GetStore()
        {
            // User and assembly scope: other Windows accounts and other assemblies get a different
            // store.
            return IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);
        }
    }
}
