namespace Lorvavo.Services;

/// <summary>
/// Dostupnost funkcija u ovoj verziji. Pojedine su uvek otvorene,
/// ostale samo kada je All uključen.
/// </summary>
public static class Features
{
    public static bool All { get; set; }

    /// <summary>
    /// These three are always true, whatever All is set to.
    /// </summary>
    public static bool NetBoost => All || true;
    public static bool GameReports => All || true;
    public static bool ShareCards => All || true;
    /// <summary>
    /// These two are on only when All is on.
    /// </summary>
    public static bool AutoBoost => All;
    public static bool DiskVramChecks => All;
}
