/*
 * Holds the ApplicationType given at construction and returns it unchanged. The installer
 * registers one instance of it as a singleton.
 */
using Silhouette.M2.Models;

namespace Silhouette.M2.Api.Services
{
    public class ApplicationTypeResolver : IApplicationTypeResolver
    {
        private readonly ApplicationType applicationType;

        public ApplicationTypeResolver(ApplicationType applicationType)
        {
            this.applicationType = applicationType;
        }

        public ApplicationType GetApplicationType()
        {
            return applicationType;
        }
    }
}
