namespace Lorvavo.Services;

/// <summary>
/// Lemon Squeezy konfiguracija. Podešava se u Lemon Squeezy dashboardu.
/// </summary>
public static class LicenseConfig
{
    // Store ID (Lemon Squeezy Settings → Stores).
    public const int StoreId = 0;

    /// <summary>Proizvodi za koje licenca važi.</summary>
    public static readonly int[] ProductIds = { 0, 0, 0 };
    /// <summary>
    /// This tests only the array length, not the IDs, so a non-empty array counts as configured
    /// whatever values it holds.
    /// </summary>
    public static bool SalesConfigured => ProductIds.Length > 0;

    /// <summary>
    /// Each plan has its own checkout link, and the prices below must stay in step with these.
    /// </summary>
    public const string CheckoutMonthly = "https://store.example/checkout/buy/00000000-0000-0000-0000-000000000001";
    public const string CheckoutYearly = "https://store.example/checkout/buy/00000000-0000-0000-0000-000000000002";
    public const string CheckoutLifetime = "https://store.example/checkout/buy/00000000-0000-0000-0000-000000000003";

    public const string ManageUrl = "https://app.lemonsqueezy.com/my-orders";

    // Donacija nije kupovina.
    public const string DonateUrl = "https://store.example/checkout/buy/00000000-0000-0000-0000-000000000004";

    // Cene.
    public const string PriceMonthly = "5 €";
    /// <summary>
    /// The prices are display text only and are not used in any calculation.
    /// </summary>
    public const string PriceYearly = "25 €";
    public const string PriceLifetime = "95 €";
}
