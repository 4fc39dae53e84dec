/*
 * Windsor installer that registers the GS1 barcode generator. It also registers, by naming
 * convention, each class in the UDI namespace that has a default interface. All of these are
 * transient, so every resolve creates a new instance.
 */
namespace Silhouette.Shared.Infrastructure
{
    using System;
    using Castle.MicroKernel.Registration;
    using Castle.MicroKernel.SubSystems.Configuration;
    using Castle.Windsor;
    using Gs1Barcode;

    public class SilhouetteSharedInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            if (null == container)
            {
                throw new ArgumentNullException(nameof(container));
            }

            RegisterUDIComponents(container);
        }

        private void RegisterUDIComponents(IWindsorContainer container)
        {
            container
                .Register(
                    Component.For<IGs1BarcodeGenerator>().ImplementedBy<Gs1BarcodeGenerator>().LifestyleTransient());

            // The true flag also includes sub-namespaces. The filter keeps classes whose name
            // contains an interface name minus its leading I; for example, UDIBarcodeGenerator
            // matches IUDIBarcodeGenerator.
            var descriptor = Classes.FromThisAssembly()
                .InNamespace("Silhouette.Shared.UDI", true)
                .IfTypeHasDefaultInterface();

            container.Register(descriptor.WithService.DefaultInterfaces().LifestyleTransient());
        }
    }
}
