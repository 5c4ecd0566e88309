using System.Collections.Generic;
using System.Text.RegularExpressions;

public sealed class VersionComparer : IComparer<string>
{
    #region public methods

    public VersionComparer()
    {
    }

    /// <summary>
    /// Compares the digit strings as single ints, so "1.10" (110) sorts after "1.9" (19), but "2.0"
    /// (20) sorts before "1.10" (110). Throws on null, on strings with no digits, and when the
    /// digits exceed int range.
    /// </summary>
    public int Compare(string x, string y)
    {
        int result = int.Parse(RemoveSeparators(x));
        int result2 = int.Parse(RemoveSeparators(y));
        return result.CompareTo(result2);
    }
    #endregion

    #region indirect methods

    /// <summary>
    /// Splitting on every non-digit and joining drops the separators, e.g. "1.2.10" becomes "1210".
    /// </summary>
    public static string RemoveSeparators(string str) => string.Join(null, Regex.Split(str, "[^\\d]"));
    #endregion
}
