/*
 * Reads and rewrites a small ini file one line at a time. Each call loads the whole file, and a
 * write saves all of it again. Section names and keys match in any letter case, and a missing file
 * reads as empty.
 */
namespace CoreLibrary.Config
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Reads and writes an ini file ("[Section]" headers, "key=value" lines).
    /// </summary>
    public class IniRw2
    {
        private readonly string _filePath;

        public IniRw2(string filePath)
        {
            _filePath = filePath;
        }

        public string Read(string section, string key)
        {
            var inSection = false;
            foreach (var line in ReadLines())
            {
                var text = line.Trim();
                // Any line that starts with "[" switches sections, so a key is found only between
                // its own header and the next one.
                if (text.StartsWith("["))
                {
                    inSection = string.Equals(text.Trim('[', ']'), section, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection && text.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
                {
                    // The value is everything after the first "=" of the trimmed line, so
                    // "Key=a=b" reads as "a=b".
                    return text.Substring(key.Length + 1);
                }
            }
            return null;
        }

        public void Write(string section, string key, string value)
        {
            var lines = ReadLines();
            int sectionAt = -1, insertAt = -1;
            for (var i = 0; i < lines.Count; i++)
            {
                var text = lines[i].Trim();
                if (text.StartsWith("["))
                {
                    // The matched section ends at the next header, so a key of the same name in a
                    // later section is not touched.
                    if (sectionAt >= 0) break;
                    if (string.Equals(text.Trim('[', ']'), section, StringComparison.OrdinalIgnoreCase))
                    {
                        sectionAt = i;
                        insertAt = i + 1;
                    }
                }
                else if (sectionAt >= 0 && text.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
                {
                    lines[i] = key + "=" + value;
                    Save(lines);
                    return;
                }
                else if (sectionAt >= 0 && text != "")
                {
                    // insertAt follows the section's last non-empty line, so a new key goes after
                    // it and not after any trailing blank lines.
                    insertAt = i + 1;
                }
            }

            if (sectionAt < 0)
            {
                // With no such section, a header is added at the end of the file and the key goes
                // right after it.
                lines.Add("[" + section + "]");
                insertAt = lines.Count;
            }
            lines.Insert(insertAt, key + "=" + value);
            Save(lines);
        }

        private List<string> ReadLines()
        {
            return File.Exists(_filePath) ? new List<string>(File.ReadAllLines(_filePath, Encoding.UTF8)) : new List<string>();
        }

        private void Save(List<string> lines)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
            File.WriteAllLines(_filePath, lines, Encoding.UTF8);
        }
    }
}
