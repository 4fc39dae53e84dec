namespace Silhouette.Common
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.Reflection;
    using System.Text.RegularExpressions;

    using Silhouette.Common.Measurements;
    using Silhouette.Common.Util;

    /// <summary>
    /// Binds template text to a data object. A binding path names a property (or field, or dictionary key) of the
    /// data, then of that value and so on, separated by dots, each optionally indexed, e.g. "Patient.Name" or
    /// "Assessment.Notes[0].Title". A path may end in ":format": "date" or "datetime" for the report's date formats,
    /// a <see cref="MeasurementTypes"/> name for a measurement in its display units, or a .NET format string.
    /// </summary>
    public static class DataBinder
    {
        /// <summary>
        /// A binding in text: "{path}" or "{path:format}", not preceded by another brace. Text template macros
        /// ("{source,path}") have a comma and are expanded by the <see cref="TextTemplateContext"/> instead.
        /// </summary>
        private static readonly Regex Binding = new Regex(@"(?<!\{)\{(?<path>[A-Za-z_][\w.\[\]]*)(:(?<format>[^{}]*))?\}");

        private static readonly Regex Segment = new Regex(@"^(?<name>\w*)(\[(?<index>[^\]]+)\])*$");

        /// <summary>
        /// The value at the path (formatted to a string when the path has a format), or null when the path does not
        /// lead to one.
        /// </summary>
        public static object Eval(object data, string path, string dateFormat, string dateTimeFormat, Func<MeasurementTypes, double?, string> measurementFormatter)
        {
            if (path == null)
            {
                return null;
            }

            string format = null;
            var colon = path.IndexOf(':');
            if (colon >= 0)
            {
                format = path.Substring(colon + 1);
                path = path.Substring(0, colon);
            }

            var value = Resolve(data, path.Trim());
            return format == null ? value : Format(value, format.Trim(), dateFormat, dateTimeFormat, measurementFormatter);
        }

        /// <summary>
        /// The text with its text template macros expanded by <paramref name="ctx"/> (when given) and each binding
        /// replaced by its value as text ("" when there is none). Text without either is returned as it is.
        /// </summary>
        public static string EvalString(string text, object data, string dateFormat, string dateTimeFormat, Func<MeasurementTypes, double?, string> measurementFormatter, TextTemplateContext ctx)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf('{') < 0)
            {
                return text;
            }

            if (ctx != null)
            {
                text = ctx.ExpandSingleString(text);
            }

            return Binding.Replace(text, m =>
            {
                var value = Resolve(data, m.Groups["path"].Value);
                var format = m.Groups["format"].Success ? m.Groups["format"].Value.Trim() : null;
                return Convert.ToString(Format(value, format, dateFormat, dateTimeFormat, measurementFormatter), CultureInfo.CurrentCulture) ?? string.Empty;
            });
        }

        private static object Resolve(object data, string path)
        {
            if (path.Length == 0 || path == ".")
            {
                return data;
            }

            object value = data;
            foreach (var part in path.Split('.'))
            {
                var match = Segment.Match(part);
                if (!match.Success)
                {
                    throw new FormatException(string.Format("Invalid binding path '{0}'", path));
                }

                if (match.Groups["name"].Value.Length > 0)
                {
                    value = Member(value, match.Groups["name"].Value);
                }

                foreach (Capture index in match.Groups["index"].Captures)
                {
                    value = Item(value, index.Value);
                }

                if (value == null)
                {
                    return null;
                }
            }

            return value;
        }

        private static object Member(object target, string name)
        {
            if (target == null)
            {
                return null;
            }

            var dictionary = target as IDictionary;
            if (dictionary != null)
            {
                return dictionary.Contains(name) ? dictionary[name] : null;
            }

            var type = target.GetType();
            var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property != null && property.GetIndexParameters().Length == 0)
            {
                return property.GetValue(target, null);
            }

            var field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            return field != null ? field.GetValue(target) : null;
        }

        private static object Item(object target, string index)
        {
            if (target == null)
            {
                return null;
            }

            var dictionary = target as IDictionary;
            if (dictionary != null)
            {
                return dictionary.Contains(index) ? dictionary[index] : null;
            }

            int position;
            if (!int.TryParse(index, NumberStyles.Integer, CultureInfo.InvariantCulture, out position) || position < 0)
            {
                return null;
            }

            var list = target as IList;
            if (list != null)
            {
                return position < list.Count ? list[position] : null;
            }

            var enumerable = target as IEnumerable;
            if (enumerable != null && !(target is string))
            {
                foreach (var item in enumerable)
                {
                    if (position-- == 0)
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        private static object Format(object value, string format, string dateFormat, string dateTimeFormat, Func<MeasurementTypes, double?, string> measurementFormatter)
        {
            MeasurementTypes measurementType;
            if (!string.IsNullOrEmpty(format) && measurementFormatter != null && Enum.TryParse(format, true, out measurementType) && !IsNumber(format))
            {
                return measurementFormatter(measurementType, value == null ? (double?)null : Convert.ToDouble(value, CultureInfo.InvariantCulture));
            }

            if (value == null)
            {
                return null;
            }

            if (value is DateTime)
            {
                var date = (DateTime)value;
                if (string.Equals(format, "date", StringComparison.OrdinalIgnoreCase))
                {
                    return date.ToString(dateFormat);
                }

                if (string.Equals(format, "datetime", StringComparison.OrdinalIgnoreCase))
                {
                    return date.ToString(dateTimeFormat);
                }

                if (string.IsNullOrEmpty(format))
                {
                    return date.ToString(date.TimeOfDay == TimeSpan.Zero ? dateFormat : dateTimeFormat);
                }
            }

            var formattable = value as IFormattable;
            if (!string.IsNullOrEmpty(format) && formattable != null)
            {
                return formattable.ToString(format, CultureInfo.CurrentCulture);
            }

            return format == null ? value : value.ToString();
        }

        private static bool IsNumber(string text)
        {
            int number;
            return int.TryParse(text, out number);
        }
    }
}
