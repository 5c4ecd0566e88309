/*
 * Checks that VersionComparer sorts dotted versions by the value of each number rather than as
 * text, so 1.9 comes before 1.10.
 */
using System.Collections.Generic;
using Xunit;

public sealed class VersionComparerTests
{
    [Fact]
    public void VersionsSortNumberByNumber()
    {
        var versions = new List<string> { "2.0", "10.0", "1.10", "9.10", "1.9" };

        versions.Sort(new VersionComparer());

        Assert.Equal(new[] { "1.9", "1.10", "2.0", "9.10", "10.0" }, versions);
    }
}
