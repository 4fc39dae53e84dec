
namespace Silhouette.DataAccess.Framework
{
    /// <summary>
    /// A domain object that can be soft deleted because the underlying database entity is present.
    /// </summary>
    public interface ISoftDeletableDomainObject
    {
        /// <summary>
        /// Soft Deletes this object from the file system.
        /// <para/>
        /// The delete operation will be recorded within the audit logs iff soft deleted.
        /// </summary>
        /// <param name="hardDelete">When true, this object will be hard deleted</param>
        void Delete(bool hardDelete);

        /// <summary>
        /// Soft Deletes this object from the file system.
        /// </summary>
        /// <param name="hardDelete">When true, this object will be hard deleted</param>
        /// <param name="logChanges">When false, forces database logging to not occur, overriding the LoggingType specified in <see cref="DomainObjectFactory"/></param>
        void Delete(bool hardDelete, bool logChanges);
    }
}
