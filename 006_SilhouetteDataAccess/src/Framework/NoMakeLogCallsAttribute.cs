using System;

namespace Silhouette.DataAccess.Framework
{
    /// <summary>
    /// Marks a class whose methods are not to have log calls added to them, with the reason why.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class NoMakeLogCallsAttribute : Attribute
    {
        public string Reason { get; set; }
    }
}
