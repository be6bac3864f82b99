using Lorvavo.Services;

namespace Lorvavo.Tests;

public class LocTests
{
    /// <summary>
    /// An empty result means every translation keeps exactly the placeholders of its source string.
    /// </summary>
    [Fact]
    public void EveryTranslationKeepsThePlaceholders() => Assert.Empty(Loc.BadTranslations());
}
