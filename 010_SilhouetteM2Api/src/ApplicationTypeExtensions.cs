/*
 * Extension that treats every ApplicationType value other than default(ApplicationType) as
 * connected by USB.
 */
using Silhouette.M2.Models;

namespace Silhouette.M2.Api
{
    public static class ApplicationTypeExtensions
    {
        public static bool ConnectedByUsb(this ApplicationType applicationType)
        {
            return applicationType != default(ApplicationType);
        }
    }
}
