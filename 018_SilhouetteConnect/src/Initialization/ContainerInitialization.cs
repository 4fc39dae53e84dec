/*
 * Builds the application's Windsor container. A collection sub-resolver is added first, so
 * components that take collections still resolve when nothing is registered for them. Four
 * installers then register the components, and three static accessor hooks are pointed at the
 * container. Each hook calls Resolve every time it runs, so it gets whatever the container holds
 * at that moment.
 */
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.Resolvers.SpecializedResolvers;
using Castle.Windsor;
using Silhouette.Api.Authorization;
using Silhouette.Api.ClinicalExport;
using Silhouette.Api.Infrastructure;
using Silhouette.Api.Security.Authorization;
using Silhouette.Connect.Infrastructure;
using Silhouette.DataAccess;
using Silhouette.M2.Api.Infrastructure;
using Silhouette.M2.Models;
using Silhouette.Shared.Infrastructure;

namespace Silhouette.Connect.Initialization
{
    public static class ContainerInitialization
    {
        public static IWindsorContainer CreateAndRegister()
        {
            WindsorContainer container = new WindsorContainer();
            container.Kernel.Resolver.AddSubResolver(new CollectionResolver(container.Kernel, allowEmptyCollections: true));

            container.Install(new CameraApiInstaller(ApplicationType.Connect));
            container.Install(new SilhouetteSharedInstaller());
            container.Install(new SilhouetteApiInstaller());
            container.Install(new ConnectSpecificInstaller());

            // These lambdas capture the container. It has to stay alive and undisposed for as long
            // as these static hooks can be invoked.
            AuthorizeLicensedResource.GetLicenseService = () => container.Resolve<ILicenseService>();
            AuthorizationService.GetAuthorizationService = () => container.Resolve<IAuthorizationService>();
            ClinicalExportDeleteFileAttribute.GetClinicalExportService = () => container.Resolve<IClinicalExportService>();

            return container;
        }
    }
}
