/*
 * Treats every Mobile2DImageStatus except Cancelled as one that can be accepted.
 */
namespace Silhouette.DataAccess.Domain
{
    public static class Mobile2DImageStatusExtensions
    {
        public static bool CanBeAccepted(this Mobile2DImageStatus status)
        {
            return status != Mobile2DImageStatus.Cancelled;
        }
    }
}
