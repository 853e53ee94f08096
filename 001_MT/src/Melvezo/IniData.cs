/*
 * Parses INI-style text into an ordered list of named sections, each holding its key/value pairs
 * in file order. Load first strips ';' comments and surrounding whitespace from every line, then
 * reads the lines in order. A [name] line opens a new section, and later key=value lines go into
 * the most recent one. Repeated sections or keys are all stored, but lookups take the first match,
 * so only the earliest is found.
 */
using System.Collections.Generic;

namespace Melvezo
{
    public class IniData
    {
        public class Section
        {
            public string Name;
            public List<KeyValuePair<string, string>> KeyValues = new List<KeyValuePair<string, string>>();
        }

        public List<Section> Sections = new List<Section>();

        public IniData()
        {
        }

        public IniData(string content)
        {
            Load(content);
        }

        /// <summary>
        /// Returns null when FileEx.ReadAllText gives null, rather than an empty IniData.
        /// </summary>
        public static IniData LoadFromFile(string path)
        {
            string content = FileEx.ReadAllText(path);
            if (content == null)
            {
                return null;
            }

            return new IniData(content);
        }

        public void Load(string content)
        {
            Sections.Clear();

            // Empty lines are dropped by the split. Lines that become empty after comment removal
            // are skipped in the loop below.
            string[] lines = content.Split(Separator.LINE_SEPARATORS, System.StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < lines.Length; ++i)
            {
                lines[i] = RemoveComment(lines[i]);
            }

            Section curSection = null;

            for (int i = 0; i < lines.Length; ++i)
            {
                string line = lines[i];
                if (line.IsNullOrEmpty())
                {
                    continue;
                }

                // An empty name, as from "[]" or "[ ]", is not taken as a section; the line ends
                // up reported as invalid.
                string sectionName = ExtractSectionName(line);
                if (!sectionName.IsNullOrEmpty())
                {
                    curSection = new Section
                    {
                        Name = sectionName
                    };
                    Sections.Add(curSection);
                    continue;
                }

                var entry = ExtractKeyValue(line);
                if (!entry.Key.IsNullOrEmpty())
                {
                    // Pairs that appear before the first section header have nowhere to go, so
                    // they are dropped with a warning.
                    if (curSection == null)
                    {
                        LogSystem.Warning($"IniData.Load(): Section required. Line: {line}");
                        continue;
                    }

                    curSection.KeyValues.Add(entry);
                    continue;
                }

                LogSystem.Warning($"IniData.Load(): Invalid line: {line}");
            }
        }

        public Section FindSection(string sectionName)
        {
            foreach (var section in Sections)
            {
                if (section.Name == sectionName)
                {
                    return section;
                }
            }

            return null;
        }

        /// <summary>
        /// fullName has the form section.key. The result is null when the separator is missing, and
        /// also for an unknown section or key.
        /// </summary>
        public string FindKey(string fullName)
        {
            if (!fullName.Slice('.', out var sectName, out var keyName))
            {
                return null;
            }

            var section = FindSection(sectName);
            if (section == null)
            {
                return null;
            }

            foreach (var entry in section.KeyValues)
            {
                if (entry.Key == keyName)
                {
                    return entry.Value;
                }
            }

            return null;
        }

        static string RemoveComment(string line)
        {
            // Everything from the first ';' on is treated as a comment, including a ';' inside a
            // value.
            int index = line.IndexOf(';');
            if (index != -1)
            {
                line = line.Substring(0, index);
            }

            return line.Trim();
        }

        /// <summary>
        /// The loop skips empty lines before calling this, so line[0] is in range.
        /// </summary>
        static bool IsSection(string line)
        {
            return line[0] == '[' && line[line.Length - 1] == ']';
        }

        static string ExtractSectionName(string line)
        {
            if (IsSection(line))
            {
                return line.Substring(1, line.Length - 2).Trim();
            }

            return string.Empty;
        }

        /// <summary>
        /// Requires an '=' that is neither the first nor the last character. An empty key or value
        /// therefore makes the line invalid: "a=" is warned about and skipped.
        /// </summary>
        static bool IsKeyValue(string line)
        {
            int index = line.IndexOf('=');
            if (index == -1)
            {
                return false;
            }

            if (index == 0)
            {
                return false;
            }

            if (index == line.Length - 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A default pair has a null key, which Load treats as no match.
        /// </summary>
        static KeyValuePair<string, string> ExtractKeyValue(string line)
        {
            if (!IsKeyValue(line))
            {
                return default;
            }

            int index = line.IndexOf('=');
            line.Slice(index, out var key, out var value);

            key = key.Trim();
            value = value.Trim();

            return new KeyValuePair<string, string>(key, value);
        }
    }
}
