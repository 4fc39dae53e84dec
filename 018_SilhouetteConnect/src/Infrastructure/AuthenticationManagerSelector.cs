/*
 * Castle Windsor handler selector: whenever IAuthenticationManager is resolved, it returns the
 * synchronising AuthenticationManager if machine settings enable sync, and the standalone one
 * otherwise.
 */
using System;
using Castle.MicroKernel;
using Silhouette.Connect.Authentication;
using Silhouette.Connect.Authentication.Standalone;
using Silhouette.Connect.Configuration;
using System.Linq;

namespace Silhouette.Connect.Infrastructure
{
    public class AuthenticationManagerSelector : IHandlerSelector
    {
        public bool HasOpinionAbout(string key, Type service)
        {
            return service == typeof(IAuthenticationManager);
        }

        public IHandler SelectHandler(string key, Type service, IHandler[] handlers)
        {
            var requiredType = MachineSettings.Instance.SyncEnabled ? typeof(AuthenticationManager) : typeof(AuthenticationManagerStandalone);
            // The setting is read on every resolution; First throws InvalidOperationException if
            // no handler has that exact implementation type.
            return handlers.First(h => h.ComponentModel.Implementation == requiredType);
        }
    }
}
