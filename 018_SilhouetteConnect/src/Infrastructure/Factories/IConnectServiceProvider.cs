namespace Silhouette.Connect.Infrastructure.Factories
{
    /// <summary>
    /// Resolves services from the application container for code the container does not build.
    /// </summary>
    public interface IConnectServiceProvider
    {
        T ResolveService<T>();

        void ReleaseService(object service);
    }
}
