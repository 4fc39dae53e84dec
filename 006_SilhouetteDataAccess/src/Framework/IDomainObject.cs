using System;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Framework
{
    /// <summary>
    /// All non-abstract domain objects should be based from this class.
    /// </summary>
    public interface IDomainObject
    {
        /// <summary>
        /// The identity is fixed for the lifetime of the object.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Sets the default for audit logging; the logChanges argument on Save and Delete can turn
        /// logging off.
        /// </summary>
        LoggingType LoggingType { get; }

        /// <summary>
        ///   Returns true if this object was not loaded from the file-system.
        /// </summary>
        bool IsNew { get; }

        /// <summary>
        ///   Returns true if this object has been altered since it was loaded from the file-system.
        /// </summary>
        bool IsDirty { get; }

        /// <summary>
        ///   Save this object to the actual data location.
        /// </summary>
        void Save(bool logChanges);
    }
}
