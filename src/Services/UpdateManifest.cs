namespace Lorvavo.Services;

/// <summary>
/// Opis objavljene verzije, kako ga server za ažuriranja daje u JSON-u: verzija, datum, šta je
/// novo, adresa installera i njegov SHA-256 (hex).
/// </summary>
public sealed class UpdateManifest
{
    public string Version { get; set; } = "";
    public string Date { get; set; } = "";
    public string? Notes { get; set; }
    public string Url { get; set; } = "";
    public string Sha256 { get; set; } = "";
}
