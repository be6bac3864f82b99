using Lorvavo.Services;

namespace Lorvavo.Tests;

public class FrameStatsTests
{
    [Fact]
    public void Smoke() => Assert.False(Loc.English);
}
