using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Lorvavo.Services;

/// <summary>
/// Šta se sve pali sa Windows-om, kao skup putanja i imena (bez .exe) za brzo poređenje sa
/// procesima. Uzima samo uključene stavke: Run ključeve i Startup foldere onako kako ih čita
/// StartupManager (uz StartupApproved prekidač), plus RunOnce ključeve. Rezultat se kratko pamti,
/// jer ga traži svako skeniranje procesa.
/// </summary>
public sealed class StartupScanner
{
    private static readonly TimeSpan CacheFor = TimeSpan.FromSeconds(30);

    private static readonly (RegistryKey Hive, string Path)[] RunOnceKeys =
    {
        (Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\RunOnce"),
        (Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\RunOnce"),
        (Registry.LocalMachine, @"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\RunOnce")
    };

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
            void Add(string? exe)
            {
                if (string.IsNullOrWhiteSpace(exe)) return;
                paths.Add(exe);
                names.Add(Path.GetFileNameWithoutExtension(exe));
            }

            foreach (var e in StartupManager.GetEntries())
                if (e.Enabled) Add(e.ExePath);

            // RunOnce has no StartupApproved toggle: whatever is there runs at the next sign-in.
            foreach (var (hive, path) in RunOnceKeys)
            {
                try
                {
                    using var key = hive.OpenSubKey(path);
                    if (key == null) continue;
                    foreach (var name in key.GetValueNames())
                        if (key.GetValue(name) is string cmd) Add(ExtractExe(cmd));
                }
                catch { }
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
