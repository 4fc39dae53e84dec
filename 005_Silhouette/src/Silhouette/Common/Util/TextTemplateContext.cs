namespace Silhouette.Common.Util
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The values that text template macros ("{source,path}") expand to, by source, with the date formats to use.
    /// </summary>
    public class TextTemplateContext
    {
        private readonly Dictionary<string, TextTemplateValueProvider> providers =
            new Dictionary<string, TextTemplateValueProvider>(StringComparer.OrdinalIgnoreCase);

        public TextTemplateContext(string dateFormat, string dateTimeFormat)
        {
            this.DateFormat = dateFormat;
            this.DateTimeFormat = dateTimeFormat;
        }

        public string DateFormat { get; }

        public string DateTimeFormat { get; }

        /// <summary>
        /// The provider of a source, or null when the source has none.
        /// </summary>
        public TextTemplateValueProvider this[string source]
        {
            get
            {
                TextTemplateValueProvider provider;
                return this.providers.TryGetValue(source, out provider) ? provider : null;
            }

            set
            {
                this.providers[source] = value;
            }
        }

        /// <summary>
        /// Formats a date with the "format" parameter of the macro when it has one, else with <see cref="DateFormat"/>.
        /// </summary>
        public string FormatDateTime(DateTime value, Dictionary<string, string> parameters)
        {
            string format;
            if (parameters == null || !parameters.TryGetValue("format", out format) || string.IsNullOrEmpty(format))
            {
                format = this.DateFormat;
            }

            return value.ToString(format);
        }

        /// <summary>
        /// Expands the macros of a template into one string: a macro with several values gives them joined by ", ".
        /// </summary>
        public string ExpandSingleString(string template)
        {
            return TextTemplateStringExpansion.ExpandString(template, this.GetSingleValue, null).FirstOrDefault() ?? string.Empty;
        }

        private object GetValue(string source, string path, Dictionary<string, string> parameters)
        {
            var provider = this[source];
            return provider == null ? null : provider.GetValue(path, parameters);
        }

        private object GetSingleValue(string source, string path, Dictionary<string, string> parameters)
        {
            var value = this.GetValue(source, path, parameters);
            if (value is string || !(value is IEnumerable))
            {
                return value;
            }

            return string.Join(", ", ((IEnumerable)value).Cast<object>().Where(v => v != null));
        }
    }
}
