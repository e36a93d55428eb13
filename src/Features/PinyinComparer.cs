using System.Collections.Generic;
using System.Globalization;

namespace OneNoteGardeBex.Features
{
    /// <summary>
    /// Compares names as if each Chinese character were its reading without tone marks, and the
    /// rest as the current culture does ignoring case: 阿里, Apple, 北京, beta.
    /// </summary>
    public class PinyinComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (x == null || y == null) return x == null ? (y == null ? 0 : -1) : 1;
            int result = string.Compare(PinyinHelper.ToToneless(x), PinyinHelper.ToToneless(y),
                CultureInfo.CurrentCulture, CompareOptions.IgnoreCase);
            return result != 0 ? result : string.CompareOrdinal(x, y);
        }
    }
}
