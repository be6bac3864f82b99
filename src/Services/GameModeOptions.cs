namespace Lorvavo.Services;

/// <summary>Opcije jedne Game Mode sesije (iz profila igre ili globalnih podešavanja).</summary>
public sealed class GameModeOptions
{
    public bool CloseList { get; init; }
    public bool EnsureWindowsGameMode { get; init; }
    public bool HighPerformance { get; init; }
    public bool HighPriority { get; init; }
    public bool Launch { get; init; }
    public bool AutoRestore { get; init; }
    public bool ReopenApps { get; init; }
    /// <summary>Ključevi aplikacija (ime .exe, malim slovima) koje se zatvaraju pre igre.</summary>
    public List<string> CloseKeys { get; init; } = [];
}
