// Stand-in for Microsoft.Owin (package not served): state kept with an authentication ticket.
using System;
using System.Collections.Generic;

namespace Microsoft.Owin.Security
{
    public class AuthenticationProperties
    {
        private const string IsPersistentKey = ".persistent";

        public AuthenticationProperties()
            : this(null)
        {
        }

        public AuthenticationProperties(IDictionary<string, string> dictionary)
        {
            Dictionary = dictionary ?? new Dictionary<string, string>(StringComparer.Ordinal);
        }

        public IDictionary<string, string> Dictionary { get; }

        /// <summary>Whether the session outlives the browser session.</summary>
        public bool IsPersistent
        {
            get => Dictionary.ContainsKey(IsPersistentKey);
            set
            {
                if (value) Dictionary[IsPersistentKey] = string.Empty;
                else Dictionary.Remove(IsPersistentKey);
            }
        }
    }
}
