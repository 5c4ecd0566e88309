/*
 * Checks that a HyperlinkModel's open command can run for http and https addresses only, not for
 * ftp or a relative path.
 */
using Xunit;

public sealed class HyperlinkModelTests
{
    [Theory]
    [InlineData("http://example.com/article", true)]
    [InlineData("https://example.com/article", true)]
    [InlineData("ftp://example.com/article", false)]
    [InlineData("articles/article.html", false)]
    public void OpenLinkCommandRunsOnlyForWebAddresses(string url, bool canOpen)
    {
        Assert.Equal(canOpen, new HyperlinkModel("Article", url).OpenLinkCommand.CanExecute(null));
    }
}
