/*
 * Keeps the whole file in memory as a list of lines, loaded once by the constructor. Each lookup
 * scans those lines from the top through FindKey and matches section and key names without regard
 * to case. Reads parse the value with the invariant culture and return the default when parsing
 * fails. Write either replaces the key's line, inserts it into its section or appends a new
 * section, and then rewrites the whole file from the list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;

namespace Client
{
    /// <summary>
    /// Reads and writes "[Section]" / "Key=Value" lines of one INI file. Each Write saves the
    /// file; a Read of an absent key writes its default. Colours are stored as ARGB integers and
    /// points as "X,Y".
    /// </summary>
    public class InIReader
    {
        /// <summary>
        /// When the file does not exist the list starts empty, and the first Write creates the
        /// file.
        /// </summary>
        private readonly string _fileName;
        private readonly List<string> _lines = new List<string>();

        public InIReader(string fileName)
        {
            _fileName = fileName;
            if (File.Exists(fileName))
                _lines.AddRange(File.ReadAllLines(fileName));
        }

        /// <summary>
        /// Returns the line of the key, or -1. insert is the line after the section's last
        /// entry (-1 when the section is absent).
        /// </summary>
        private int FindKey(string section, string key, out int insert)
        {
            // The search stops at the first section header after the wanted section, so when a
            // section name appears twice only its first occurrence is read or extended.
            insert = -1;
            bool inSection = false;

            for (int i = 0; i < _lines.Count; i++)
            {
                string line = _lines[i].Trim();

                if (line.StartsWith("["))
                {
                    if (inSection) break;
                    inSection = string.Equals(line, "[" + section + "]", StringComparison.OrdinalIgnoreCase);
                    // When the section's header is the last line, or the section holds no entries,
                    // new keys go directly under the header.
                    if (inSection) insert = i + 1;
                    continue;
                }

                // Blank lines are skipped and do not move insert, so a new key goes after the last
                // non-blank line rather than after trailing blank lines. For example, with
                // "[Game]", "Volume=5", "", "[Net]", a missing key of Game gets insert = 2 and
                // lands before the blank line.
                if (!inSection || line.Length == 0) continue;
                insert = i + 1;

                int equals = line.IndexOf('=');
                // equals > 0 ignores lines that start with '='. Every other non-blank line in the
                // section moves insert forward, whether or not it is a key.
                if (equals > 0 && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }

            return -1;
        }

        private string ReadValue(string section, string key, string defaultValue)
        {
            // An absent key is written to disk with its default, so the file fills up with every
            // setting that has been read.
            int index = FindKey(section, key, out _);
            if (index < 0)
            {
                Write(section, key, defaultValue);
                return defaultValue;
            }

            string line = _lines[index];
            // Only the first '=' splits key from value, so a value such as "a=b" comes back whole,
            // trimmed of surrounding spaces.
            return line.Substring(line.IndexOf('=') + 1).Trim();
        }

        public string ReadString(string section, string key, string defaultValue)
        {
            return ReadValue(section, key, defaultValue ?? string.Empty);
        }

        public bool ReadBoolean(string section, string key, bool defaultValue)
        {
            // bool.ToString writes "True" or "False", and bool.TryParse accepts either spelling
            // regardless of case.
            return bool.TryParse(ReadValue(section, key, defaultValue.ToString()), out bool value) ? value : defaultValue;
        }

        public byte ReadByte(string section, string key, byte defaultValue)
        {
            return byte.TryParse(ReadValue(section, key, defaultValue.ToString(CultureInfo.InvariantCulture)), NumberStyles.Integer, CultureInfo.InvariantCulture, out byte value) ? value : defaultValue;
        }

        public ushort ReadUInt16(string section, string key, ushort defaultValue)
        {
            return ushort.TryParse(ReadValue(section, key, defaultValue.ToString(CultureInfo.InvariantCulture)), NumberStyles.Integer, CultureInfo.InvariantCulture, out ushort value) ? value : defaultValue;
        }

        public int ReadInt32(string section, string key, int defaultValue)
        {
            return int.TryParse(ReadValue(section, key, defaultValue.ToString(CultureInfo.InvariantCulture)), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : defaultValue;
        }

        public float ReadSingle(string section, string key, float defaultValue)
        {
            return float.TryParse(ReadValue(section, key, defaultValue.ToString(CultureInfo.InvariantCulture)), NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : defaultValue;
        }

        public Color ReadColor(string section, string key, Color defaultValue)
        {
            // Stored as a signed integer; for example, opaque white gives ToArgb() = -1, which is
            // written as "-1".
            return int.TryParse(ReadValue(section, key, defaultValue.ToArgb().ToString(CultureInfo.InvariantCulture)), NumberStyles.Integer, CultureInfo.InvariantCulture, out int argb) ? Color.FromArgb(argb) : defaultValue;
        }

        public Point ReadPoint(string section, string key, Point defaultValue)
        {
            string[] parts = ReadValue(section, key, defaultValue.X + "," + defaultValue.Y).Split(',');
            // Exactly two parts must parse, so "10,20,30" or "10" falls back to the default.
            if (parts.Length == 2 &&
                int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int x) &&
                int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int y))
                return new Point(x, y);
            return defaultValue;
        }

        public void Write(string section, string key, string value)
        {
            string line = key + "=" + value;
            int index = FindKey(section, key, out int insert);

            // A key that already exists is overwritten in place, so its position in the file and
            // any comment lines around it stay as they were.
            if (index >= 0)
                _lines[index] = line;
            else if (insert >= 0)
                _lines.Insert(insert, line);
            else
            {
                // A blank line separates the new section from existing text, but an empty file
                // does not start with a blank line.
                if (_lines.Count > 0) _lines.Add(string.Empty);
                _lines.Add("[" + section + "]");
                _lines.Add(line);
            }

            // Every call rewrites the whole file, so code that sets many keys writes the file once
            // per key.
            File.WriteAllLines(_fileName, _lines);
        }

        public void Write(string section, string key, bool value) => Write(section, key, value.ToString());
        public void Write(string section, string key, int value) => Write(section, key, value.ToString(CultureInfo.InvariantCulture));
        public void Write(string section, string key, float value) => Write(section, key, value.ToString(CultureInfo.InvariantCulture));
        /// <summary>
        /// The colour goes through the int overload, giving the same signed ARGB text that
        /// ReadColor parses.
        /// </summary>
        public void Write(string section, string key, Color value) => Write(section, key, value.ToArgb());
        public void Write(string section, string key, Point value) => Write(section, key, value.X + "," + value.Y);
    }
}
