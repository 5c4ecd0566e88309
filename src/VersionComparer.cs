using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

public sealed class VersionComparer : IComparer<string>
{
    public VersionComparer()
    {
    }

    /// <summary>
    /// Compares the versions number by number, so "1.9" sorts before "1.10" and "1.10" before
    /// "2.0"; where one is a prefix of the other, the shorter sorts first. Throws on null and when
    /// a number exceeds int range.
    /// </summary>
    public int Compare(string x, string y)
    {
        int[] left = ParseNumbers(x);
        int[] right = ParseNumbers(y);
        for (int i = 0; i < left.Length && i < right.Length; i++)
        {
            int result = left[i].CompareTo(right[i]);
            if (result != 0)
                return result;
        }
        return left.Length.CompareTo(right.Length);
    }

    /// <summary>
    /// Splitting on every non-digit and joining drops the separators, e.g. "1.2.10" becomes "1210".
    /// </summary>
    public static string RemoveSeparators(string str) => string.Join(null, Regex.Split(str, "[^\\d]"));

    private static int[] ParseNumbers(string version) => Regex.Matches(version, "\\d+").Cast<Match>().Select(m => int.Parse(m.Value)).ToArray();
}
