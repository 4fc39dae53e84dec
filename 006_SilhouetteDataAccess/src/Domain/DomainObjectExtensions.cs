using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// The argument-less forms of Save and Delete that callers use on domain objects.
    /// </summary>
    public static class DomainObjectExtensions
    {
        /// <summary>
        /// Saves the object and logs its changes.
        /// </summary>
        public static void Save(this IDomainObject domainObject)
        {
            domainObject.Save(true);
        }

        /// <summary>
        /// Marks the object deleted, keeping its row.
        /// </summary>
        public static void Delete(this ISoftDeletableDomainObject domainObject)
        {
            domainObject.Delete(false);
        }
    }
}
