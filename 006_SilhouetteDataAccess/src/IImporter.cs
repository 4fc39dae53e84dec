/*
 * Imports a local file, taking the client's name for that file as well.
 */
namespace Silhouette.DataAccess
{
    public interface IImporter
    {
        FileDropResult Import(string localFilename, string filenameProvidedByClient);
    }
}
