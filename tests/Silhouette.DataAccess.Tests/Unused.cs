using System;
using System.Collections.Generic;

namespace Silhouette.DataAccess.Tests
{
    /// <summary>
    /// A dependency the code under test holds but these cases never call: every call returns the
    /// default value.
    /// </summary>
    internal static class Unused<T>
    {
        public static T Create() => Answering<T>.Create(new Dictionary<string, Func<object[], object>>());
    }
}
