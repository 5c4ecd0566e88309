// Stand-in for the program's hidden string table, which the first commit does not hold.
// The strings stay hidden: each id answers with its own text, with no table and no decoder.
using System.Globalization;

internal static class StringResolver
{
    internal static string GetString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
