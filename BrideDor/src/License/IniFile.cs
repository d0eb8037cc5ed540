/*
 * Reads an ini file: [section] headers, key=value lines, lines starting with the comment marker skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BrideDor.License
{
    public class IniFile
    {
        /// <summary>
        /// Section names and keys are compared ignoring case, so "[Main]" and "[main]" fill one
        /// dictionary.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> _sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public IniFile(string path, string commentMarker)
        {
            // Key=value lines that come before the first header have no section and are dropped.
            Dictionary<string, string> section = null;
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.Length == 0 || (!string.IsNullOrEmpty(commentMarker) && line.StartsWith(commentMarker))) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    var name = line.Substring(1, line.Length - 2).Trim();
                    // A repeated header reopens the existing section, so a later value for the
                    // same key overwrites the earlier one.
                    if (!_sections.TryGetValue(name, out section))
                        _sections[name] = section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    continue;
                }
                // Splits at the first '=', so "a=b=c" gives key "a" and value "b=c".
                var equals = line.IndexOf('=');
                if (section == null || equals < 0) continue;
                section[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
        }

        /// <summary>
        /// Returns defaultValue when either the section or the key is missing.
        /// </summary>
        public string GetValue(string section, string key, string defaultValue)
        {
            return _sections.TryGetValue(section, out var values) && values.TryGetValue(key, out var value) ? value : defaultValue;
        }
    }
}
