using Lorvavo.Services;

namespace Lorvavo.Tests;

public class AppVersionTests
{
    // UpdateDialog shows TryParse(manifest.Version)?.ToString(3), falling back to the raw text on null.
    [Theory]
    [InlineData("1.4", "1.4.0")]
    [InlineData("1.4.2", "1.4.2")]
    [InlineData("1.4.2.7", "1.4.2")]
    [InlineData("novo", null)]
    [InlineData(null, null)]
    public void TryParse_GivesThreePartsOrNull(string? text, string? expected) =>
        Assert.Equal(expected, AppVersion.TryParse(text)?.ToString(3));
}
