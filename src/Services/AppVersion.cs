namespace Lorvavo.Services;

/// <summary>
/// Verzija aplikacije, iz assembly-ja (Version u Lorvavo.csproj).
/// </summary>
public static class AppVersion
{
    /// <summary>Three parts, e.g. "1.0.0".</summary>
    public static string Text { get; } = (typeof(AppVersion).Assembly.GetName().Version ?? new Version(0, 0, 0)).ToString(3);

    /// <summary>
    /// Reads a version string such as the update manifest's. A two-part version gets a third part
    /// of 0, so ToString(3) always works on the result; anything that is not a version gives null.
    /// </summary>
    public static Version? TryParse(string? s)
    {
        if (!Version.TryParse(s, out var v)) return null;
        return v.Build < 0 ? new Version(v.Major, v.Minor, 0) : v;
    }
}
