using System;

namespace Silhouette.DataAccess.Domain.Common
{
    /// <summary>
    /// Names the database a row class's table belongs to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class BelongsToDatabaseAttribute : Attribute
    {
        public BelongsToDatabaseAttribute(string databaseName)
        {
            DatabaseName = databaseName;
        }

        public string DatabaseName { get; }
    }
}
