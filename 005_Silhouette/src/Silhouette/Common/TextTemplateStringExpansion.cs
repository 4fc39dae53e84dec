/*
 * Expands and analyses macros written as {source,path} or {source,path,default}, where the path
 * may carry one ":key=value" option. A single regex finds macros; ParseMatch splits each into a
 * lowercased source, a lowercased path and an option dictionary. ExpandString asks a
 * caller-supplied provider for each macro's values and returns every combination, ParseTemplate
 * turns macros into numbered placeholders with matching parts, and ContainsMacro, RenameMacro and
 * ValidateExpansion search, rewrite or check macros by source and path while ignoring case and
 * options.
 */
namespace Silhouette.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    using Silhouette.Common.Util;

    public static class TextTemplateStringExpansion
    {
        /// <summary>
        /// The lookbehind rejects a brace preceded by another brace, so "{{patient,name}" is not
        /// taken as a macro; the source must be word characters, the path cannot hold a comma or
        /// closing brace, and the optional default runs up to the closing brace.
        /// </summary>
        private static readonly Regex Regex = new Regex(@"(?<tag>(?<!\{)\{(?<source>\w+),(?<path>[^\},]+)(,(?<blank>[^\}]+))?\})");

        public static string[] ExpandString(string value, Func<string, string, Dictionary<string, string>, object> provider, Converter<string, string> valueFormatter)
        {
            var results = new List<string>();

            if (value != null)
            {
                var match = Regex.Match(value);
                if (match.Success)
                {
                    var parts = ParseMatch(match);
                    var source = parts.Source;
                    var path = parts.Path;
                    var parameters = parts.Parameters;
                    // The provider receives the lowercased source and path plus the parsed option
                    // dictionary, and may return null, a string, a List<string> or any other
                    // object, which is turned into text with ToString.
                    var pathResult = provider(source, path, parameters);
                    List<string> values;
                    // Null and the empty string both count as no value, so the macro falls back to
                    // its default.
                    if (pathResult == null || (pathResult is string && ((string)pathResult) == string.Empty))
                    {
                        values = new List<string>();
                    }
                    else if (pathResult is List<string>)
                    {
                        values = (List<string>)pathResult;
                    }
                    else
                    {
                        values = new List<string> { pathResult.ToString() };
                    }

                    // When there is no default, the "blank" group's value is an empty string, so
                    // the macro disappears from the output.
                    if (values.Count == 0)
                    {
                        // An empty result should be expanded to the blank string.
                        var blank = match.Groups["blank"].Value;
                        values.Add(blank);
                    }

                    if (valueFormatter != null)
                    {
                        values = values.ConvertAll(valueFormatter);
                    }

                    // Only the first macro is replaced, once per value, and each result is
                    // expanded recursively, so the output is every combination: "{patient,name}
                    // {wound,site}" with one name "A" and sites "L" and "R" gives "A L" and "A R".
                    // A value that itself contains macro text is expanded too.
                    foreach (var macroResult in values)
                    {
                        var replaced = Regex.Replace(value, m => macroResult, 1);
                        results.AddRange(ExpandString(replaced, provider, valueFormatter));
                    }

                    return results.ToArray();
                }

                results.Add(value);
            }
            else
            {
                results.Add(string.Empty);
            }

            return results.ToArray();
        }

        public static TextTemplate ParseTemplate(this string value)
        {
            var template = new TextTemplate
            {
                Template = value,
            };

            // A blank template returns a template with no parts.
            if (string.IsNullOrWhiteSpace(value))
            {
                return template;
            }

            var templateIndex = 0;
            var match = Regex.Match(value);
            while (match.Success)
            {
                var parts = ParseMatch(match);
                var part = new TextTemplatePart()
                {
                    Macro = match.Value,
                    Parameters = parts.Parameters,
                    VariableName = parts.Path,
                    Type = StringToPartType(parts.Source),
                    Default = match.Groups["blank"].Value,
                };

                template.Parts.Add(part);
                // The macro text is swapped for "{0}", "{1}" and so on in order of appearance, so
                // the index of each part matches its placeholder; those placeholders have no comma
                // and are not matched by the regex again.
                template.Template = template.Template.Replace(match.Value, string.Format("{{{0}}}", templateIndex++));

                match = match.NextMatch();
            }

            return template;
        }

        public static PartType StringToPartType(string path)
        {
            switch (path.ToLowerInvariant())
            {
                case "patient":
                    return PartType.Patient;
                case "assessment":
                    return PartType.Assessment;
                case "wound":
                    return PartType.Wound;
                case "notes":
                    return PartType.Notes;
                case "system":
                    return PartType.System;
                case "order":
                    return PartType.Order;
                default:
                    throw new ArgumentOutOfRangeException("path", path, "The provided path is not valid.");
            }
        }

        public static string PartTypeToString(PartType type)
        {
            switch (type)
            {
                case PartType.Patient:
                    return "patient";
                case PartType.Assessment:
                    return "assessment";
                case PartType.Wound:
                    return "wound";
                case PartType.Notes:
                    return "notes";
                case PartType.System:
                    return "system";
                case PartType.Order:
                    return "order";
                default:
                    throw new ArgumentOutOfRangeException("type", type, "The provided type is not valid.");
            }
        }

        private static MatchParts ParseMatch(Match match)
        {
            var source = match.Groups["source"].Value.ToLower();
            var path = match.Groups["path"].Value;
            var parameters = new Dictionary<string, string>();
            // Text after the first colon is an option: "dob:format=dd/MM" gives path "dob" and
            // parameters {"format": "dd/MM"}, with the key lowercased and the value kept as
            // written.
            var index = path.IndexOf(':');
            if (index != -1)
            {
                var pathWithOptions = path;
                path = pathWithOptions.Substring(0, index);
                var requestOptions = pathWithOptions.Substring(index + 1).Split('=');
                parameters.Add(requestOptions[0].ToLower(), requestOptions[1]);
            }

            // Lowercasing here means providers and ValidateExpansion always see lowercase source
            // and path names.
            path = path.ToLower();
            return new MatchParts
            {
                Source = source,
                Path = path,
                Parameters = parameters,
            };
        }

        public static bool ContainsMacro(string template, string source, string path)
        {
            if (template == null || source == null || path == null)
            {
                return false;
            }

            var match = Regex.Match(template);
            while (match.Success)
            {
                var s = match.Groups["source"].Value;
                // Any option after the colon is ignored, so "{patient,dob:format=x}" matches the
                // path "dob".
                var p = match.Groups["path"].Value.Split(':').First();
                if (string.Compare(s, source, StringComparison.OrdinalIgnoreCase) == 0 && string.Compare(p, path, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }

                match = match.NextMatch();
            }

            return false;
        }

        public static string RenameMacro(string template, string oldSource, string oldPath, string newSource, string newPath)
        {
            if (string.IsNullOrEmpty(template))
            {
                return template;
            }

            return Regex.Replace(template, m =>
            {
                var source = m.Groups["source"];
                var parts = m.Groups["path"].Value.Split(':');
                var path = parts.First();
                // The options are kept so they can be put back after the new path.
                var parameters = string.Join(":", parts.Skip(1));
                if (string.Compare(source.Value, oldSource, StringComparison.OrdinalIgnoreCase) == 0 &&
                    string.Compare(path, oldPath, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    var @default = m.Groups["blank"];
                    // "{patient,dob:format=x,N/A}" renamed from patient/dob to person/birth
                    // becomes "{person,birth:format=x,N/A}"; macros that do not match are returned
                    // unchanged.
                    var newPathParam = parameters != string.Empty ? newPath + ":" + parameters : newPath;
                    if (@default.Success)
                    {
                        return "{" + newSource + "," + newPathParam + "," + @default.Value + "}";
                    }
                    else
                    {
                        return "{" + newSource + "," + newPathParam + "}";
                    }
                }
                else
                {
                    return m.Value;
                }
            });
        }

        public static bool ValidateExpansion(string value, IDictionary<string, IEnumerable<string>> noteSource)
        {
            var match = Regex.Match(value);
            while (match.Success)
            {
                var parts = ParseMatch(match);
                // The source and path are lowercased by ParseMatch before lookup, so the
                // dictionary's keys and listed paths must be lowercase to match unless its
                // comparer ignores case. A template with no macros is valid.
                if (!noteSource.ContainsKey(parts.Source))
                {
                    return false;
                }

                var source = noteSource[parts.Source];
                if (!source.Contains(parts.Path))
                {
                    return false;
                }

                match = match.NextMatch();
            }

            return true;
        }

        /// <summary>
        /// Holds the pieces ParseMatch extracts from one regex match.
        /// </summary>
        private struct MatchParts
        {
            public string Source;
            public string Path;
            public Dictionary<string, string> Parameters;
        }
    }
}
