/*
 * Reads, upserts and deletes custom files identified by a string key.
 */
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    public class CustomFileRepository : ICustomFileRepository
    {
        public CustomFile Get(string key)
        {
            // A null or empty key returns null without a lookup.
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            return CustomFile.GetByKey(key);
        }

        /// <summary>
        /// Creates the file when the key is unknown, otherwise overwrites its etag, file name and
        /// MIME type. Either way the file is saved and returned.
        /// </summary>
        public CustomFile Update(string key, string filename, string etag, string mimeType)
        {
            var customFile = CustomFile.GetByKey(key);
            if (customFile == null)
            {
                customFile = CustomFile.CreateNew(etag, key, mimeType, filename);
            }
            else
            {
                customFile.Row.etag = etag;
                customFile.Row.filename = filename;
                customFile.Row.mimeType = mimeType;
            }
            customFile.Save();
            return customFile;
        }

        public void Delete(string key)
        {
            var customFile = CustomFile.GetByKey(key);
            // Deleting an unknown key does nothing.
            if (customFile != null)
            {
                customFile.Delete();
            }
        }
    }
}
