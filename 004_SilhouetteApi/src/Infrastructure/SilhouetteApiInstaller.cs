using System;
using System.Web.Http;
using AutoMapper;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using NodaTime;
using Silhouette.M2.Api.SignalR;
using Silhouette.Shared.Security;
using Silhouette.Shared.Settings;

namespace Silhouette.Api.Infrastructure
{
    /// <summary>
    /// Registers the API's controllers and services with Windsor, together with the data access
    /// they are built on. WindsorCompositionRoot resolves every controller from this container.
    /// </summary>
    public class SilhouetteApiInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            if (null == container)
            {
                throw new ArgumentNullException(nameof(container));
            }

            container.Register(
                Classes
                    .FromThisAssembly()
                    .BasedOn<ApiController>()
                    .LifestyleTransient());

            // Set by WindsorCompositionRoot for each request, so it lives as long as the request
            // scope.
            container.Register(
                Component
                    .For<IHttpRequestMessageProvider>()
                    .ImplementedBy<HttpRequestMessageProvider>()
                    .LifestyleScoped());

            container.Register(
                Component
                    .For<IClaimsPrincipalProvider>()
                    .ImplementedBy<ClaimsPrincipalProvider>()
                    .LifestyleTransient());

            container.Register(
                Component
                    .For<IGetUserFromContext>()
                    .ImplementedBy<SignalRContextUser>()
                    .LifestyleTransient());

            // One mapper for the whole API, built from the AutoMapper profiles of this assembly.
            container.Register(
                Component
                    .For<IMapper>()
                    .UsingFactoryMethod(() => new MapperConfiguration(configuration => configuration.AddMaps(typeof(SilhouetteApiInstaller).Assembly)).CreateMapper())
                    .LifestyleSingleton());

            container.Register(
                Component
                    .For<IClock>()
                    .Instance(SystemClock.Instance));

            // The settings last read from the organisation's settings file; transient, so a reload
            // of the file is seen by the next request.
            container.Register(
                Component
                    .For<OrganisationSettings>()
                    .UsingFactoryMethod(() => OrganisationSettings.Instance)
                    .LifestyleTransient());

            // Every other class of the API that has a matching interface (UserService for
            // IUserService) serves it.
            container.Register(
                Classes
                    .FromThisAssembly()
                    .Where(type => type.Namespace != null && type.Namespace.StartsWith("Silhouette.Api") && !typeof(ApiController).IsAssignableFrom(type))
                    .Unless(type => type == typeof(HttpRequestMessageProvider) || type == typeof(SignalRContextUser))
                    .WithService.DefaultInterfaces()
                    .LifestyleTransient());

            // The data access: repositories and services of Silhouette.DataAccess by their
            // matching interfaces.
            container.Register(
                Classes
                    .FromAssemblyNamed("Silhouette.DataAccess")
                    .Where(type => type.Name.EndsWith("Repository") || type.Name.EndsWith("Service"))
                    .WithService.DefaultInterfaces()
                    .LifestyleTransient());
        }
    }
}
