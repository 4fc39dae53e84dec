/*
 * Defines an exception type with the standard constructors, each of which passes its arguments
 * unchanged to System.Exception and adds no state of its own.
 */
namespace Silhouette.DataAccess.Framework
{
    using System;

    public class DatabaseMigrationVerifierExeception : Exception
    {
        public DatabaseMigrationVerifierExeception()
        {
        }

        public DatabaseMigrationVerifierExeception(string message)
            : base(message)
        {
        }

        public DatabaseMigrationVerifierExeception(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data when it is deserialized.
        /// </summary>
        protected DatabaseMigrationVerifierExeception(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
