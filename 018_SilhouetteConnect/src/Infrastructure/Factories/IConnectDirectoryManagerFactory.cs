namespace Silhouette.Connect.Infrastructure.Factories
{
    using Silhouette.Connect.Configuration;

    /// <summary>
    /// Windsor typed factory: the argument is passed to the <see cref="DirectoryManager"/> constructor by name.
    /// </summary>
    public interface IConnectDirectoryManagerFactory
    {
        IConnectDirectoryManager Create(DirectoryManagerMode mode);
    }
}
