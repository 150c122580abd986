/*
 * Reads and writes single values in an INI file by loading all its lines, locating the key with
 * FindKey and, on a write, rewriting the whole file. FindKey reports both the key's line and where
 * a new key of that section belongs. With that, IniWriteValue can replace a line, insert into the
 * section or append a new section. A static lock serializes every read and write in the process,
 * across all instances.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GARDANIXFileIO.INI
{
    /// <summary>
    /// INI file access: "[section]" lines and "key=value" lines, names compared without case.
    /// </summary>
    public class IniFile
    {
        /// <summary>
        /// This lock is static, so every instance shares it whatever its path; it does not
        /// coordinate with other processes.
        /// </summary>
        private static readonly object FileLock = new object();

        private readonly string path;

        public IniFile(string path)
        {
            this.path = FileIOPath.Normalize(path);
        }

        /// <summary>
        /// Returns the value, or "" when the file, section or key is missing.
        /// </summary>
        public string IniReadValue(string section, string key)
        {
            lock (FileLock)
            {
                if (!File.Exists(path))
                {
                    return "";
                }

                List<string> lines = new List<string>(File.ReadAllLines(path));
                int sectionEnd;
                int index = FindKey(lines, section, key, out sectionEnd);
                if (index < 0)
                {
                    return "";
                }

                string line = lines[index];
                // Everything after the first '=' is the value, so "Path = a=b" gives "a=b".
                return line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        /// <summary>
        /// Sets the value, creating the file, section or key when missing.
        /// </summary>
        public void IniWriteValue(string section, string key, string value)
        {
            lock (FileLock)
            {
                List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
                string keyLine = key + "=" + value;

                int sectionEnd;
                int index = FindKey(lines, section, key, out sectionEnd);
                if (index >= 0)
                {
                    lines[index] = keyLine;
                }
                else if (sectionEnd >= 0)
                {
                    // For example, ["[A]", "x=1", "", "[B]"] with key y in A gives sectionEnd 2,
                    // so y lands after x=1 and before the blank line.
                    lines.Insert(sectionEnd, keyLine);
                }
                else
                {
                    lines.Add("[" + section + "]");
                    lines.Add(keyLine);
                }

                string folder = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                File.WriteAllLines(path, lines);
            }
        }

        /// <summary>
        /// Index of the key's line, or -1; sectionEnd is where a new key of the section goes (-1: no section).
        /// </summary>
        private static int FindKey(List<string> lines, string section, string key, out int sectionEnd)
        {
            sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    if (inSection)
                    {
                        sectionEnd = i + 1;
                    }
                    continue;
                }

                // Blank lines do not move sectionEnd, so new keys stay above the blank lines that
                // separate sections.
                if (!inSection || line.Length == 0)
                {
                    continue;
                }

                sectionEnd = i + 1;
                int equals = line.IndexOf('=');
                // A line without '=', or one starting with it, is not a key. The first matching
                // key wins, so a duplicate later in the section is never read or written.
                if (equals > 0 && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
