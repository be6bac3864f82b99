using System.Diagnostics;
using System.Text;
using Lorvavo.Models;
using Lorvavo.Native;

namespace Lorvavo.Services;

/// <summary>
/// Jednom u sekundi proverava prozor u prvom planu i prepoznaje igru: overlay lista igara,
/// biblioteka Game Mode-a ili, uz „Sam prepoznaj igre”, folder biblioteke nekog launchera.
/// Sesija traje dok proces igre radi. Svi događaji stižu na kontekst dat u konstruktoru.
/// </summary>
public sealed class GameDetector
{
    /// <summary>Folderi u koje launcheri instaliraju igre (mala slova, obrnute kose crte).</summary>
    private static readonly string[] LauncherLibraries =
    [
        @"\steamapps\common\", @"\epic games\", @"\gog galaxy\games\", @"\gog games\", @"\xboxgames\",
        @"\riot games\", @"\ea games\", @"\origin games\", @"\ubisoft game launcher\games\",
    ];

    /// <summary>Sami launcheri koji stoje unutar foldera biblioteke.</summary>
    private static readonly string[] LauncherDirs = [@"\epic games\launcher\", @"\riot games\riot client\"];

    /// <summary>Session plus its process start time, swapped as one object so the timer thread reads both together.</summary>
    private sealed record Tracked(GameSession Session, DateTime? Start);

    private readonly SynchronizationContext _ui;
    private readonly object _gate = new();
    private Timer? _timer;
    private volatile Tracked? _tracked;
    /// <summary>1 while a tick's evaluation waits on the UI context; a busy UI never piles up ticks.</summary>
    private int _busy;

    public event Action<GameSession>? SessionStarted;
    public event Action<GameSession>? SessionEnded;
    /// <summary>Igra je došla u prvi plan (true) ili ga je napustila (false).</summary>
    public event Action<bool>? ForegroundChanged;
    /// <summary>Lista overlay igara je promenjena (nova igra ili vreme poslednjeg pokretanja).</summary>
    public event Action? GamesChanged;

    public GameDetector(SynchronizationContext ui) => _ui = ui;

    public bool Running { get { lock (_gate) return _timer != null; } }
    public GameSession? Current => _tracked?.Session;
    public bool GameInForeground { get; private set; }

    public void Start()
    {
        lock (_gate)
        {
            if (_timer != null) return;
            _timer = new Timer(_ => Tick(), null, 0, 1000);
        }
    }

    /// <summary>Zaustavlja praćenje; igra koja je bila u toku dobija SessionEnded.</summary>
    public void Stop()
    {
        Tracked? ended;
        lock (_gate)
        {
            if (_timer == null) return;
            _timer.Dispose();
            _timer = null;
            ended = _tracked;
            _tracked = null;
        }
        bool wasInForeground = GameInForeground;
        GameInForeground = false;
        if (ended != null) _ui.Send(_ => SessionEnded?.Invoke(ended.Session), null);
        if (wasInForeground) _ui.Send(_ => ForegroundChanged?.Invoke(false), null);
    }

    /// <summary>Timer thread: only the Win32 reads; recognition runs on the UI context, where the settings lists live.</summary>
    private void Tick()
    {
        if (Interlocked.Exchange(ref _busy, 1) == 1) return;
        try
        {
            var fg = NativeMethods.GetForegroundWindow();
            int pid = 0;
            if (fg != IntPtr.Zero) NativeMethods.GetWindowThreadProcessId(fg, out pid);
            string? path = pid == 0 || pid == Environment.ProcessId ? null : ExePathOf(pid);
            var tracked = _tracked;
            bool alive = tracked == null || AppCloser.IsAlive(new ProcInfo { Pid = tracked.Session.Pid, StartTime = tracked.Start });
            _ui.Post(_ =>
            {
                try { Evaluate(fg, pid, path, tracked, alive); }
                catch (Exception ex) { AppServices.Log.Warn("Overlay", Loc.T("Greška u prepoznavanju igre: ") + ex.Message); }
                finally { Volatile.Write(ref _busy, 0); }
            }, null);
        }
        catch { Volatile.Write(ref _busy, 0); }
    }

    private void Evaluate(nint fg, int pid, string? path, Tracked? checkedSession, bool alive)
    {
        if (!Running) return;
        var t = _tracked;
        // Only the session whose process was checked on the timer thread can be ended by that check.
        if (t != null && t == checkedSession && !alive)
        {
            _tracked = t = null;
            SessionEnded?.Invoke(checkedSession.Session);
        }
        if (t == null && path != null && Recognize(path) is { } game)
        {
            DateTime? start = null;
            // Start time guards against PID reuse; if it cannot be read, only the PID is checked.
            try { using var p = Process.GetProcessById(pid); start = p.StartTime; } catch { }
            var s = new GameSession { Pid = pid, Name = game.Name, ExeName = Path.GetFileName(path), ExePath = path, Rule = game.Rule, Window = fg };
            _tracked = t = new Tracked(s, start);
            SessionStarted?.Invoke(s);
        }
        bool inForeground = t != null && t.Session.Pid == pid;
        if (inForeground) t!.Session.Window = fg;
        if (inForeground != GameInForeground)
        {
            GameInForeground = inForeground;
            ForegroundChanged?.Invoke(inForeground);
        }
    }

    /// <summary>Ime i overlay pravilo igre, ili null ako .exe nije igra. Nova igra se dodaje na overlay listu kao "Auto".</summary>
    private (string Name, OverlayGameRule? Rule)? Recognize(string path)
    {
        var data = AppServices.Settings.Data;
        var overlay = data.Overlay;
        var rule = overlay.Games.FirstOrDefault(r => r.ExePath.Equals(path, StringComparison.OrdinalIgnoreCase));
        if (rule != null)
        {
            // The overlay page sorts games by LastSeen.
            rule.LastSeen = DateTime.Now;
            AppServices.Settings.Save();
            GamesChanged?.Invoke();
            return (rule.Name, rule);
        }

        bool ignored = overlay.IgnoredExes.Contains(path, StringComparer.OrdinalIgnoreCase);
        var entry = data.Games.FirstOrDefault(g => string.Equals(g.ExePath, path, StringComparison.OrdinalIgnoreCase)
                                                   || GameLibrary.NormalizeDir(g.InstallDir) is { } d && path.StartsWith(d, StringComparison.OrdinalIgnoreCase));
        string? name = entry?.Name;
        // An ignored exe is never picked up by auto-detection; a library game is the user's own
        // choice and is still recognised, only not added back to the overlay list.
        if (name == null && !ignored && overlay.AutoDetectGames && InLauncherLibrary(path)) name = FriendlyName(path);
        if (name == null) return null;
        if (ignored) return (name, null);

        rule = new OverlayGameRule { Name = name, ExePath = path, Source = "Auto" };
        overlay.Games.Add(rule);
        AppServices.Settings.Save();
        AppServices.Log.Info("Overlay", Loc.T("Prepoznata nova igra: {0} ({1})", name, path));
        GamesChanged?.Invoke();
        return (name, rule);
    }

    /// <summary>
    /// .exe iz foldera biblioteke nekog launchera (Steam, Epic, GOG, Xbox, Riot, EA, Ubisoft…),
    /// a da nije sam launcher niti poznata aplikacija iz kataloga (Steam, Discord, overlay…).
    /// </summary>
    internal static bool InLauncherLibrary(string exePath)
    {
        var p = exePath.Replace('/', '\\').ToLowerInvariant();
        if (!LauncherLibraries.Any(p.Contains) || LauncherDirs.Any(p.Contains)) return false;
        var file = p[(p.LastIndexOf('\\') + 1)..];
        if (file.EndsWith(".exe")) file = file[..^4];
        return AppCatalog.FindByName(file) == null;
    }

    /// <summary>Ime za prikaz: naziv proizvoda iz .exe fajla, inače ime fajla.</summary>
    public static string FriendlyName(string exePath)
    {
        string name = Path.GetFileNameWithoutExtension(exePath);
        try
        {
            var vi = FileVersionInfo.GetVersionInfo(exePath);
            // The product name replaces the file name only when it is non-blank and shorter than
            // 60 characters. An unreadable version block keeps the file name.
            if (!string.IsNullOrWhiteSpace(vi.ProductName) && vi.ProductName.Length < 60) name = vi.ProductName.Trim();
        }
        catch { }
        return name;
    }

    private static string? ExePathOf(int pid)
    {
        IntPtr h = NativeMethods.OpenProcess(NativeMethods.PROCESS_QUERY_LIMITED_INFORMATION, false, pid);
        if (h == IntPtr.Zero) return null;
        try
        {
            var sb = new StringBuilder(1024);
            uint size = (uint)sb.Capacity;
            return NativeMethods.QueryFullProcessImageName(h, 0, sb, ref size) ? sb.ToString() : null;
        }
        finally { NativeMethods.CloseHandle(h); }
    }
}
