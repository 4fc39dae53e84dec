/*
 * Signals a stored schema version that the upgrader cannot upgrade from or does not know.
 */
using System;

namespace Silhouette.DataAccess.Framework
{
    public class DatabaseVersionException : Exception
    {
        public DatabaseVersionException()
        {
        }

        public DatabaseVersionException(string message)
            : base(message)
        {
        }
    }
}
