using Lorvavo.Services;

namespace Lorvavo.Tests;

public class AppCatalogTests
{
    [Fact]
    public void FindByNameIgnoresCaseAndKnowsOnlyListedExes()
    {
        Assert.Equal("Google Chrome", AppCatalog.FindByName("CHROME")?.Name);
        Assert.Null(AppCatalog.FindByName("chrome.exe"));
        Assert.Null(AppCatalog.FindByName("surely-not-a-known-app"));
    }

    [Fact]
    public void VerifyPublisherNeedsAMarker()
    {
        var chrome = AppCatalog.FindByName("chrome")!;
        Assert.True(AppCatalog.VerifyPublisher(chrome, "Google LLC", "Google Chrome", null));
        Assert.False(AppCatalog.VerifyPublisher(chrome, null, null, null));
        Assert.False(AppCatalog.VerifyPublisher(chrome, "Evil Corp", "Chrome", "browser"));
    }

    [Fact]
    public void BareAmdMarkerCountsOnlyAsCompanyOrWord()
    {
        var amd = AppCatalog.FindByName("radeonsoftware")!;
        Assert.True(AppCatalog.VerifyPublisher(amd, " amd ", null, null));
        Assert.True(AppCatalog.VerifyPublisher(amd, "Someone", "AMD Radeon Software", null));
        Assert.False(AppCatalog.VerifyPublisher(amd, "OBS Project", "obs-amd_ags", "amdfx"));
    }
}
