using Lorvavo.Models;

namespace Lorvavo.Services;

/// <summary>Igra koju je GameDetector prepoznao u prvom planu; traje dok njen proces radi.</summary>
public sealed class GameSession
{
    public int Pid { get; init; }
    public string Name { get; init; } = "";
    /// <summary>Ime .exe fajla, npr. "cs2.exe".</summary>
    public string ExeName { get; init; } = "";
    public string ExePath { get; init; } = "";
    /// <summary>Overlay pravilo igre; null kad igra nije na listi overlay igara.</summary>
    public OverlayGameRule? Rule { get; init; }
    /// <summary>
    /// Poslednji prozor igre viđen u prvom planu; detektor ga osvežava dok je igra u prvom planu.
    /// </summary>
    public nint Window { get; set; }
}
