/*
 * Gets, updates, imports and deletes custom files by string key. Get skips loading file content
 * when includeFileContent is false.
 */
using System.Threading.Tasks;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.CustomFile
{
    public interface ICustomFileService
    {
        Task<IOperationResult<CustomFileData>> Get(string key, bool includeFileContent = true);
        Task<IOperationResult> Update(string key, byte[] data);
        Task<IOperationResult> Import(string filename);
        IOperationResult Delete(string key);
    }
}
