using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace OneNoteGardeBex.Features
{
    /// <summary>
    /// Mandarin readings of the GB2312 Chinese characters, read from the embedded Pinyin.txt (one
    /// reading a line followed by its characters).
    /// </summary>
    public static class PinyinHelper
    {
        private static Dictionary<char, string> _readings;

        private static Dictionary<char, string> Readings
        {
            get
            {
                if (_readings != null) return _readings;
                var table = new Dictionary<char, string>();
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("OneNoteGardeBex.Features.Pinyin.txt"))
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        int space = line.IndexOf(' ');
                        if (line.StartsWith("#") || space < 0) continue;
                        string reading = line.Substring(0, space);
                        foreach (char c in line.Substring(space + 1))
                            if (!table.ContainsKey(c)) table[c] = reading;
                    }
                }
                return _readings = table;
            }
        }

        /// <summary>The reading with tone marks, or null for a character that is not in the table.</summary>
        private static string GetReading(char c)
        {
            string reading;
            return Readings.TryGetValue(c, out reading) ? reading : null;
        }

        /// <summary>The text with each Chinese character's reading in brackets after it; other characters stay as they are.</summary>
        public static string Annotate(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            var sb = new StringBuilder(text.Length * 4);
            foreach (char c in text)
            {
                sb.Append(c);
                string reading = GetReading(c);
                if (reading != null) sb.Append('(').Append(reading).Append(')');
            }
            return sb.ToString();
        }

        /// <summary>The text with each Chinese character replaced by its reading without tone marks.</summary>
        public static string ToToneless(string text)
        {
            var sb = new StringBuilder(text.Length * 3);
            foreach (char c in text)
            {
                string reading = GetReading(c);
                if (reading == null) { sb.Append(c); continue; }
                foreach (char r in reading.Normalize(NormalizationForm.FormD))
                    if (CharUnicodeInfo.GetUnicodeCategory(r) != UnicodeCategory.NonSpacingMark) sb.Append(r);
            }
            return sb.ToString();
        }
    }
}
