/*
 * Checks VersionHelper's static helpers: stepping back and forth through the version map, refusing
 * bad product keys and email addresses, patching text in a file, and rewriting a UTF-8 file
 * without losing its byte order mark. Each test instance works in a new temporary folder, which
 * Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using App.Views;
using Xunit;

public sealed class VersionHelperTests : IDisposable
{
    private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    [Fact]
    public void TheVersionMapStepsFromNineTo2021()
    {
        // Two names in the map come from the resolver, so the expected values are built from the
        // same ids.
        string nine = "9" + StringResolver.GetString(-646515669);
        string twelve = StringResolver.GetString(-646514736);

        Assert.Equal(nine, VersionHelper.GetPreviousVersion("10"));
        Assert.Equal("10", VersionHelper.GetNextVersion(nine));
        Assert.Equal("11", VersionHelper.GetNextVersion("10"));
        Assert.Equal("12", VersionHelper.GetNextVersion("11"));
        Assert.Equal("11", VersionHelper.GetPreviousVersion("12"));
        Assert.Equal(twelve, VersionHelper.GetPreviousVersion("2020"));
        Assert.Equal("2020", VersionHelper.GetNextVersion(twelve));
        Assert.Equal("2021", VersionHelper.GetNextVersion("2020"));
        Assert.Equal("2020", VersionHelper.GetPreviousVersion("2021"));
        // A version that is not in the map throws KeyNotFoundException rather than returning null.
        Assert.Throws<KeyNotFoundException>(() => VersionHelper.GetPreviousVersion("13"));
    }

    [Fact]
    public void TheProductKeyCheckRefusesAKeyOfTheWrongLengthOrForm()
    {
        Assert.False(VersionHelper.IsValidProductKey("1111-2222"));
        Assert.False(VersionHelper.IsValidProductKey("ABCD-EFGH-IJKL-MNOP-QRST-U"));
        // A 26-character key made only of digits maps to no platform.
        Assert.Equal(VersionHelper.PlatformType.None, VersionHelper.DetectKeyPlatform(new string('1', 26)));
    }

    [Fact]
    public void IsValidEmailRefusesATrailingDotAnEmptyStringAndAMalformedAddress()
    {
        Assert.True(VersionHelper.IsValidEmail("someone@example.com"));
        Assert.False(VersionHelper.IsValidEmail("someone@example.com."));
        Assert.False(VersionHelper.IsValidEmail(string.Empty));
        Assert.False(VersionHelper.IsValidEmail("not an address"));
    }

    [Fact]
    public void PatchFileContentsAppliesAPatchAndItsFollowUpAndReportsWhenNoneMatches()
    {
        string path = Path.Combine(folder, "Settings.cs");
        File.WriteAllText(path, "DllPath = old; Directoryup = old2;");
        // Both file tests call DetectEncoding on the file before reading or patching it.
        VersionHelper.DetectEncoding(path);
        var followUps = new Dictionary<string, KeyValuePair<string, string>> { { "DllPath", new KeyValuePair<string, string>("old2", "new2") } };
        var patches = new Dictionary<string, KeyValuePair<string, string>> { { "DllPath", new KeyValuePair<string, string>("DllPath = old", "DllPath = new") } };

        // The DllPath patch turns "DllPath = old" into "DllPath = new", and the follow-up stored
        // under the same key turns old2 into new2, so the call returns true with both edits made.
        Assert.True(VersionHelper.PatchFileContents(path, 8d, followUps, patches));
        Assert.Equal("DllPath = new; Directoryup = new2;", File.ReadAllText(path));

        // With a search text that is not in the file, no patch matches, so the call returns false
        // and the file, including the follow-up part, keeps its text.
        patches["DllPath"] = new KeyValuePair<string, string>("absent", "new");

        Assert.False(VersionHelper.PatchFileContents(path, 8d, followUps, patches));
        Assert.Equal("DllPath = new; Directoryup = new2;", File.ReadAllText(path));
    }

    [Fact]
    public void RewritingAUtf8FileKeepsItsByteOrderMark()
    {
        string path = Path.Combine(folder, "Settings.cs");
        File.WriteAllText(path, "old", new UTF8Encoding(true));
        VersionHelper.DetectEncoding(path);

        using (FileStream stream = VersionHelper.OpenAndReadFile(path, out string text))
        {
            // The text that is read may start with U+FEFF, so it is trimmed here; the expected
            // bytes then demand exactly one mark, EF BB BF, ahead of new.
            VersionHelper.WriteFileText(text.TrimStart('\uFEFF').Replace("old", "new"), stream, true);
        }

        Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF, (byte)'n', (byte)'e', (byte)'w' }, File.ReadAllBytes(path));
    }
}
