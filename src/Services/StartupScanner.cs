using System.Text.RegularExpressions;

namespace Lorvavo.Services;

/// <summary>
/// Šta se sve pali sa Windows-om, kao skup putanja i imena (bez .exe) za brzo poređenje sa
/// procesima. Uzima samo uključene stavke: Run ključeve i Startup foldere onako kako ih čita
/// StartupManager (uz StartupApproved prekidač). Rezultat se kratko pamti, jer ga traži svako
/// skeniranje procesa.
/// </summary>
public sealed class StartupScanner
{
    private static readonly TimeSpan CacheFor = TimeSpan.FromSeconds(30);

    /// <summary>An unquoted command's program ends at the first ".exe" followed by a space or the end.</summary>
    private static readonly Regex UnquotedExe = new(@"^.*?\.exe(?=\s|$)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private readonly object _lock = new();
    private (HashSet<string> Paths, HashSet<string> Names)? _cached;
    private DateTime _cachedAt;

    /// <summary>
    /// Full paths and file names without extension of the enabled startup programs, both
    /// case-insensitive. The same sets are returned while the cache is fresh, so callers only read
    /// them.
    /// </summary>
    public (HashSet<string> Paths, HashSet<string> Names) Get()
    {
        lock (_lock)
        {
            if (_cached is { } c && DateTime.UtcNow - _cachedAt < CacheFor) return c;

            var paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var e in StartupManager.GetEntries())
            {
                if (!e.Enabled || string.IsNullOrWhiteSpace(e.ExePath)) continue;
                paths.Add(e.ExePath);
                names.Add(Path.GetFileNameWithoutExtension(e.ExePath));
            }

            _cached = (paths, names);
            _cachedAt = DateTime.UtcNow;
            return _cached.Value;
        }
    }

    /// <summary>
    /// The program a startup command runs: the quoted part when the command starts with a quote,
    /// otherwise everything up to ".exe" (so unquoted paths with spaces work). %VAR% is expanded
    /// first. Null when there is no program to find.
    /// </summary>
    public static string? ExtractExe(string command)
    {
        if (string.IsNullOrWhiteSpace(command)) return null;
        var cmd = Environment.ExpandEnvironmentVariables(command).Trim();
        if (cmd.StartsWith('"'))
        {
            var end = cmd.IndexOf('"', 1);
            var quoted = (end < 0 ? cmd[1..] : cmd[1..end]).Trim();
            return quoted.Length > 0 ? quoted : null;
        }
        var m = UnquotedExe.Match(cmd);
        return m.Success ? m.Value : null;
    }
}
