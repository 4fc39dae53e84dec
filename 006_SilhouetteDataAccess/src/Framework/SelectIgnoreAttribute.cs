using System;

namespace Silhouette.DataAccess.Framework
{
    /// <summary>
    /// Marks a row property that is not a column of the row's own table, so a select of that table
    /// leaves it out.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class SelectIgnoreAttribute : Attribute
    {
    }
}
