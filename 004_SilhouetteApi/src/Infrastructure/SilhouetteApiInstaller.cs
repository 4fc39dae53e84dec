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

            container.Register(
                Component
                    .For<IDateTimeZoneProvider>()
                    .Instance(DateTimeZoneProviders.Tzdb));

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

            // What the API is built on, each class by its matching interface: the data access
            // (repositories, services, mappers; of the domain namespace only the services that
            // have their own interface, such as PatientDemographicService), the token service's data,
            // the e-mail templates and the reports. As fallbacks, so that the program's own
            // registrations (such as its IWoundLabeler) win.
            container.Register(
                Classes
                    .FromAssemblyNamed("Silhouette.DataAccess")
                    .Where(type => type.Namespace == null || !type.Namespace.StartsWith("Silhouette.DataAccess.Domain") || type.GetInterface("I" + type.Name) != null)
                    .WithService.DefaultInterfaces()
                    .Configure(component => component.IsFallback())
                    .LifestyleTransient());

            foreach (var assembly in new[] { "Silhouette.TokenService.DataAccess", "Silhouette.Email", "Silhouette.Reports" })
            {
                container.Register(
                    Classes
                        .FromAssemblyNamed(assembly)
                        .Pick()
                        .WithService.DefaultInterfaces()
                        .Configure(component => component.IsFallback())
                        .LifestyleTransient());
            }
        }
    }
}
