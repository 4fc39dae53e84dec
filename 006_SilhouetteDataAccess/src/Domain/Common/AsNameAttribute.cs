using System;

namespace Silhouette.DataAccess.Domain.Common
{
    /// <summary>
    /// Gives the name a row property is known by outside the table, where it differs from the
    /// column name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class AsNameAttribute : Attribute
    {
        public AsNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
