/*
 * Storage for custom files by filename: existence check, async content read, stream-based update,
 * and delete.
 */
using System.IO;
using System.Threading.Tasks;

namespace Silhouette.Api.CustomFile
{
    public interface ICustomFileSource
    {
        bool CustomFileExists(string filename);
        Task<byte[]> GetFileContent(string filePath);
        Task Update(string filename, Stream imageData);
        void Delete(string filename);
    }
}
