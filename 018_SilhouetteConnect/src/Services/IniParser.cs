using System;
using System.Collections.Generic;
using System.IO;

namespace Silhouette.Connect.Services
{
    /// <summary>
    /// Reads an INI file once: "[Section]" lines open a section, "key=value" lines set a value in it,
    /// lines starting with ';' or '#' are comments. Section and key names ignore letter case.
    /// </summary>
    public class IniParser
    {
        private readonly Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public IniParser(string iniPath)
        {
            string section = string.Empty;
            foreach (var rawLine in File.ReadAllLines(iniPath))
            {
                var line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                {
                    continue;
                }

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }

                var separator = line.IndexOf('=');
                if (separator > 0)
                {
                    settings[section + "\n" + line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                }
            }
        }

        /// <summary>
        /// Null when the section or key is not in the file.
        /// </summary>
        public string GetSetting(string sectionName, string settingName)
        {
            return settings.TryGetValue(sectionName + "\n" + settingName, out var value) ? value : null;
        }
    }
}
