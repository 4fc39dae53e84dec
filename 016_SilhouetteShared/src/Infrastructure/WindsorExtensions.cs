namespace Silhouette.Shared.Infrastructure
{
    using System;
    using System.Linq;
    using Castle.DynamicProxy.Internal;
    using Castle.MicroKernel.Registration;

    /// <summary>
    /// Windsor registration filters based on naming conventions.
    /// </summary>
    public static class WindsorExtensions
    {
        /// <summary>
        /// Determines whether the class being registered has a default interface.
        /// A default interface for a class is composed of the class name But with a leading I.
        /// E.g. <see cref="SomeClass"/> would have a default interface of <see cref="ISomeClass"/>.
        /// NOTE - This will not work with registration generics. 
        /// </summary>
        public static BasedOnDescriptor IfTypeHasDefaultInterface(this BasedOnDescriptor descriptor)
        {
            return descriptor.If(type => HasDefaultInterface(type));
        }

        private static bool HasDefaultInterface(Type type)
        {
            var interfaces = TypeUtil.GetAllInterfaces(type);

            // This is a contains check, not an exact match. For example, FooBarRepository matches
            // IBar because "Bar" appears in its name.
            return interfaces.Any(i => type.Name.Contains(GetInterfaceName(i)));
        }

        private static string GetInterfaceName(Type @interface)
        {
            var interfaceName = @interface.Name;
            // Only a leading "I" followed by an upper-case letter is dropped, so "Item" stays
            // "Item".
            if (interfaceName.Length > 1 && interfaceName[0] == 'I' && char.IsUpper(interfaceName[1]))
            {
                return interfaceName.Substring(1);
            }
            return interfaceName;
        }
    }
}
