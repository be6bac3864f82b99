using System.Text.Json;
using Lorvavo.Services;

namespace Lorvavo.Tests;

public class LicenseServiceTests
{
    /// <summary>
    /// A fixed UTC instant keeps the grace and expiry arithmetic independent of when the test runs.
    /// </summary>
    private static readonly DateTime Now = new(2025, 6, 1, 12, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// 6 * 24 + 23 = 167 hours is one hour short of the 168-hour (7-day) grace, so it passes and
    /// 168 fails. A negative value puts LastValidated after Now, which must also fail.
    /// </summary>
    [Theory]
    [InlineData("active", "inst", 0, null, true)]
    [InlineData("active", "inst", 6 * 24 + 23, null, true)]     // just inside the 7-day grace
    [InlineData("active", "inst", 7 * 24, null, false)]         // grace over
    [InlineData("active", "inst", -2, null, false)]             // checked in the future
    [InlineData("active", "inst", 0, -1, false)]                // renewal window expired
    [InlineData("active", "inst", 0, 30, true)]
    [InlineData("expired", "inst", 0, null, false)]
    [InlineData("active", "", 0, null, false)]                  // no instance id
    public void IsValidRules(string status, string instance, int checkedHoursAgo, int? expiresInDays, bool valid)
    {
        // A null expiresInDays leaves ExpiresAt unset, so only the grace window decides.
        var s = new LicenseState
        {
            Status = status, InstanceId = instance, LastValidated = Now.AddHours(-checkedHoursAgo),
            ExpiresAt = expiresInDays is { } d ? Now.AddDays(d) : null,
        };
        Assert.Equal(valid, LicenseService.IsValid(s, Now));
    }

    /// <summary>
    /// Only a reply whose meta carries the store id used here counts as "ours". An explicit
    /// not-found error counts as "gone". Any other error, another store, or missing meta stays
    /// "unknown".
    /// </summary>
    [Theory]
    [InlineData("{\"valid\":true,\"license_key\":{\"status\":\"active\"},\"meta\":{\"store_id\":507284,\"product_id\":0}}", "ours")]
    [InlineData("{\"valid\":true,\"license_key\":{\"status\":\"active\"},\"meta\":{\"store_id\":1,\"product_id\":0}}", "unknown")]
    [InlineData("{\"valid\":true,\"license_key\":{\"status\":\"active\"}}", "unknown")]
    [InlineData("{\"error\":\"license_key not found.\"}", "gone")]
    [InlineData("{\"error\":\"Service unavailable\"}", "unknown")]
    public void ClassifyTrustsOnlyOurProductOrNotFound(string body, string expected)
    {
        using var doc = JsonDocument.Parse(body);
        Assert.Equal(expected, LicenseService.Classify(doc.RootElement));
    }

    [Fact]
    public async Task ShortKeyIsRefusedWithoutServer()
    {
        var lic = new LicenseService();
        // A seven-character key wrapped in spaces must be refused with the prompt text, without a
        // reply from any server.
        var (ok, message) = await lic.ActivateAsync("  abc1234 ");
        Assert.False(ok);
        Assert.Equal("Upiši licencni ključ iz mejla koji si dobio posle kupovine.", message);
        // A local refusal must not be reported as hitting the activation limit.
        Assert.False(lic.LastErrorWasLimit);
    }
}
