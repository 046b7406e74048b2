using Xunit;

namespace Program.Tests;

public class StringUtilsTests
{
    /// <summary>
    /// Called as each program's WebView2 runtime check calls it: the version comes before the
    /// channel suffix, and a stable runtime has no suffix at all.
    /// </summary>
    [Theory]
    [InlineData("120.0.2210.91 beta")]
    [InlineData("120.0.2210.91")]
    public void RuntimeVersion_IsTheTextBeforeTheChannelSuffix(string available)
    {
        Assert.Equal("120.0.2210.91", PubClient.StringUtils.ExtractString(available, "", " ", false, true));
        Assert.Equal("120.0.2210.91", ClickAndShareWebView.Helper.StringUtils.ExtractString(available, "", " ", false, true));
    }
}
