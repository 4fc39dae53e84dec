namespace Silhouette.Common.Util
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The values of one macro source (such as "patient") of a <see cref="TextTemplateContext"/>: fixed values by
    /// path, and an optional callback for the paths (or parameters) that are worked out when asked for.
    /// </summary>
    public class TextTemplateValueProvider
    {
        private readonly Dictionary<string, object> values;
        private readonly Func<string, Dictionary<string, string>, object> dynamicValue;

        /// <param name="values">The fixed values by path; may be null.</param>
        /// <param name="dynamicValue">Called first with the path and the macro's parameters; a null result falls back to <paramref name="values"/>.</param>
        public TextTemplateValueProvider(Dictionary<string, object> values, Func<string, Dictionary<string, string>, object> dynamicValue = null)
        {
            this.values = values == null
                ? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                : new Dictionary<string, object>(values, StringComparer.OrdinalIgnoreCase);
            this.dynamicValue = dynamicValue;
        }

        /// <summary>
        /// The value for the path, or null when there is none.
        /// </summary>
        public object GetValue(string path, Dictionary<string, string> parameters)
        {
            object value = null;
            if (this.dynamicValue != null)
            {
                value = this.dynamicValue(path, parameters ?? new Dictionary<string, string>());
            }

            if (value == null && path != null)
            {
                this.values.TryGetValue(path, out value);
            }

            return value;
        }
    }
}
