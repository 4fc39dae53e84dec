using System;

namespace Silhouette.DataAccess.Domain.Common
{
    /// <summary>
    /// Marks a row property that holds the column's current value, null included, as read from the
    /// table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class CurrentNullValueAttribute : Attribute
    {
    }
}
