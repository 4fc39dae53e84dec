/*
 * Resolves and releases services through the application-wide Windsor container held by Program.
 */
namespace Silhouette.Connect.Infrastructure.Factories
{
    public class ConnectServiceProvider:IConnectServiceProvider
    {
        public T ResolveService<T>()
        {
            return Program.WindsorContainer.Resolve<T>();
        }

        /// <summary>
        /// Windsor tracks disposable transient components until they are released, so each resolved
        /// service should come back here.
        /// </summary>
        public void ReleaseService(object service)
        {
            Program.WindsorContainer.Release(service);
        }
    }
}
