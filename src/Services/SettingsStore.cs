/*
 * Holds the application settings loaded from and saved to JSON, plus the static AppServices
 * registry that creates the shared services at startup. Init first migrates the previous data
 * folder and renames old logs, then creates the logger, then loads settings and sets the language.
 * The logger exists before settings load so a load failure can be logged. The rest of the services
 * are built after that, several from the loaded settings.
 */
using System.IO;
using System.Text.Json;
using Lorvavo.Models;

namespace Lorvavo.Services;

public sealed class AppSettings
{
    public string? SelectedGameId { get; set; }
    public bool GmHighPerformance { get; set; }
    public bool AutoBoost { get; set; }
    public string? UpdateManifestUrl { get; set; }
    public List<string> PreGameList { get; set; } = new();
    public List<GameEntry> Games { get; set; } = new();
    public bool GmCloseList { get; set; } = true;
    public bool GmWindowsGameMode { get; set; } = true;
    public bool GmHighPriority { get; set; } = true;
    public bool GmLaunch { get; set; } = true;
    public bool GmAutoRestore { get; set; } = true;
    public bool AutoCheckUpdates { get; set; } = true;
    /// <summary>When the start-time update check last asked (UTC); it asks at most once a day.</summary>
    public DateTime? LastUpdateCheck { get; set; }
    public string Language { get; set; } = "sr";
    public string Theme { get; set; } = "dark";
    public OverlaySettings Overlay { get; set; } = new();
    public ColorSettings Color { get; set; } = new();
    public bool SessionReports { get; set; } = true;
}

public sealed class SettingsStore
{
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };
    private readonly string _path;

    /// <summary>
    /// Replaced wholesale by Load, so references taken before loading point to the old defaults.
    /// </summary>
    public AppSettings Data { get; private set; } = new();

    public SettingsStore(string path)
    {
        _path = path;
    }

    public void Load()
    {
        try
        {
            // A missing file keeps the defaults, and JSON null also yields fresh defaults.
            if (File.Exists(_path))
                Data = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(_path)) ?? new AppSettings();
        }
        catch (Exception ex)
        {
            Data = new AppSettings();
            // The unreadable file is copied aside because the next Save writes over its path.
            try { File.Copy(_path, _path + ".broken", overwrite: true); } catch { }
            AppServices.Log?.Error(Loc.T("Podešavanja"), Loc.T("settings.json nije moguće pročitati ({0}). Napravljena su nova podešavanja, stari fajl sačuvan kao .broken.", ex.Message));
        }
    }

    public void Save()
    {
        try
        {
            // Writing a temporary file and moving it over the target keeps a failed write from
            // leaving a half-written settings file.
            var tmp = _path + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(Data, Json));
            File.Move(tmp, _path, overwrite: true);
        }
        catch (Exception ex)
        {
            AppServices.Log.Error(Loc.T("Podešavanja"), Loc.T("Čuvanje podešavanja nije uspelo: ") + ex.Message);
        }
    }
}

public static class AppServices
{
    /// <summary>Prenosi podatke iz foldera prethodne verzije u novi folder.</summary>
    private static string? MigrateOldData()
    {
        try
        {
            // Runs before the logger exists, so it returns text for Init to log, or null when
            // there is nothing to report.
            if (!Directory.Exists(OldDataDir)) return null;
            if (!Directory.Exists(DataDir))
            {
                // When the new folder does not exist yet, the old one is simply moved.
                Directory.Move(OldDataDir, DataDir);
                return "Podaci iz prethodne verzije su preneti u novi folder.";
            }

            // Oba foldera postoje: kopiraju se samo fajlovi koji su noviji od postojećih.
            int copied = 0;
            foreach (var src in Directory.GetFiles(OldDataDir, "*", SearchOption.AllDirectories))
            {
                var dst = Path.Combine(DataDir, Path.GetRelativePath(OldDataDir, src));
                // Skipped when the new copy is at least as recent; for example, a settings file
                // saved later in the new folder wins over the old one.
                if (File.Exists(dst) && File.GetLastWriteTimeUtc(dst) >= File.GetLastWriteTimeUtc(src)) continue;
                Directory.CreateDirectory(Path.GetDirectoryName(dst)!);
                File.Copy(src, dst, overwrite: true);
                copied++;
            }
            // Reached only after every copy succeeded. An earlier exception leaves the old folder
            // in place.
            Directory.Delete(OldDataDir, recursive: true);
            return copied > 0 ? $"Podaci iz prethodne verzije su spojeni sa novim folderom ({copied} fajlova)." : null;
        }
        catch (Exception ex) { return "Prenos starih podataka nije uspeo (stari folder je ostao netaknut): " + ex.Message; }
    }

    /// <summary>
    /// ForceFree overrides the license, and without a license service the app counts as free.
    /// </summary>
    public static bool IsPro => !ForceFree && (License?.IsPro ?? false);

    public static bool ForceFree { get; set; }
    public static GpuMonitor Gpu => GpuLazy.Value;

    /// <summary>
    /// Created only on first access to Gpu.
    /// </summary>
    private static readonly Lazy<GpuMonitor> GpuLazy = new(() => new GpuMonitor());

    public static bool IsElevated { get; private set; }
    public static string DataDir { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lorvavo");

    private static readonly string OldDataDir = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NexusGameBooster");

    public static BoostResult? LastBoost { get; private set; }
    public static event Action<BoostResult>? BoostCompleted;

    public static void SetLastBoost(BoostResult r)
    {
        // Set before the event so handlers can also read LastBoost.
        LastBoost = r;
        BoostCompleted?.Invoke(r);
    }

    // ───────── mogućnosti ─────────

    public static Logger Log { get; private set; } = null!;
    public static SettingsStore Settings { get; private set; } = null!;
    public static SystemMonitor Monitor { get; private set; } = null!;
    public static StartupScanner Startup { get; private set; } = null!;
    public static GameLibrary Games { get; private set; } = null!;
    public static ProcessScanner Scanner { get; private set; } = null!;
    public static AppCloser Closer { get; private set; } = null!;
    public static PowerPlanService Power { get; private set; } = null!;
    public static WindowsGameModeService WinGameMode { get; private set; } = null!;
    public static ChangeTracker Changes { get; private set; } = null!;
    public static GameModeController GameMode { get; private set; } = null!;
    public static UpdateService Updates { get; private set; } = null!;
    public static OverlayController? Overlay { get; set; }
    public static ColorTuning? Color { get; private set; }
    public static LicenseService? License { get; private set; }

    private static void RenameOldLogs()
    {
        // Dnevnici prethodne verzije dobijaju novo ime
        try
        {
            var log = Path.Combine(DataDir, "logs");
            if (!Directory.Exists(log)) return;
            foreach (var f in Directory.GetFiles(log, "nexus-*.log"))
            {
                // The old prefix is swapped for the new one, keeping the date part. If that name
                // already exists, the old content is appended to it.
                var target = Path.Combine(log, "lorvavo-" + Path.GetFileName(f)["nexus-".Length..]);
                if (File.Exists(target)) { File.AppendAllText(target, File.ReadAllText(f)); File.Delete(f); }
                else File.Move(f, target);
            }
        }
        catch { }
    }

    public static void Init()
    {
        // Both steps move files inside the data folder before the logger starts writing there.
        var migrated = MigrateOldData();
        RenameOldLogs();
        Directory.CreateDirectory(DataDir);
        Log = new Logger(Path.Combine(DataDir, "logs"));
        Settings = new SettingsStore(Path.Combine(DataDir, "settings.json"));
        Settings.Load();
        // Runs after Load because the language comes from the settings.
        Loc.Init(Settings.Data.Language);

        IsElevated = new System.Security.Principal.WindowsPrincipal(
            System.Security.Principal.WindowsIdentity.GetCurrent()).IsInRole(
            System.Security.Principal.WindowsBuiltInRole.Administrator);

        Monitor = new SystemMonitor();
        Startup = new StartupScanner();
        Games = new GameLibrary();
        Games.UpdateMatchers(Settings.Data.Games);
        Scanner = new ProcessScanner();
        Closer = new AppCloser();
        Power = new PowerPlanService();
        WinGameMode = new WindowsGameModeService();
        Changes = new ChangeTracker(Path.Combine(DataDir, "pending-changes.json"));
        Changes.Load();

        GameMode = new GameModeController();
        Updates = new UpdateService();
        Color = new ColorTuning();
        // Called right after construction so ramps left tuned by an earlier session are restored
        // early in startup.
        Color.RecoverIfNeeded();
        License = new LicenseService();

        Log.Info("Pro", License.State is null ? Loc.T("Licenca: nema aktivacije (besplatna verzija).")
            : $"{License.StatusText} ({License.State.Plan}, status {License.State.Status}, provera {License.State.LastValidated:dd.MM. HH:mm} UTC)");

        Log.Info("App", Loc.T("LORVAVO {0} pokrenut. Administrator: {1}. Podaci: {2}", AppVersion.Text, Loc.T(IsElevated ? "da" : "ne"), DataDir));
        if (migrated is not null) Log.Info("App", migrated);
    }
}
