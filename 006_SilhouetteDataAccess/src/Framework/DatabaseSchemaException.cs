/*
 * An exception type that carries only a message string.
 */
using System;

namespace Silhouette.DataAccess.Framework
{
    public class DatabaseSchemaException : Exception
    {
        public DatabaseSchemaException(string msg)
          : base(msg)
        {
        }
    }
}
