
namespace Silhouette.DataAccess.Framework
{
    /// <summary>
    /// A domain object that cannot be hard deleted without directly or indirectly referencing the database.
    /// Cannot be soft deleted as the associated entity types do not have soft deleted fields.
    /// Database references means removing the entity is validated at the database layer.
    /// <para/>
    /// This can be used in cases where triggers are maintaining data integrity.
    /// <para/>
    /// The delete operation will be recorded within the audit logs.
    /// </summary>
    public interface INonSoftDeletableDomainObject
    {
        /// <summary>
        /// Logs this delete operation in the audit log table.
        /// <para/>
        /// Suitable for cases where triggers are maintaining data integrity.
        /// </summary>
        void Delete();

        /// <summary>
        /// Hard Deletes this object from the file system.
        /// <para/>
        /// Suitable for cases where triggers are maintaining data integrity.
        /// </summary>
        /// <param name="logChanges">When false, forces database logging to not occur, overriding the LoggingType specified in <see cref="DomainObjectFactory"/></param>
        void Delete(bool logChanges);
    }
}
