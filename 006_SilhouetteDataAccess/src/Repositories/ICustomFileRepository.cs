using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Contains methods for persisting custom logo etc.
    /// </summary>
    public interface ICustomFileRepository
    {
        CustomFile Get(string key);

        /// <summary>
        /// The etag changes whenever the file changes, so clients can tell that a cached copy is
        /// stale.
        /// </summary>
        CustomFile Update(string key, string filename, string etag, string mimeType);

        void Delete(string key);
    }
}
