/*
 * Models for the process view: ProcInfo holds what was read for one PID, and AppGroup bundles a
 * list of them with totals and the flags that decide what may be offered. AppGroup's text and
 * brush properties are computed again on every read, with CategoryInfo supplying a frozen brush
 * and a localized heading for each AppCategory. Only IsSelected and InSavedList raise
 * PropertyChanged.
 */
using System.Windows.Media;

namespace Lorvavo.Models;

public readonly record struct WindowInfo(IntPtr Handle, int Pid, string Title);

/// <summary>Sirove informacije za jedan proces (jedan PID).</summary>
public sealed class ProcInfo
{
    public int Pid { get; init; }
    public string Name { get; init; } = "";
    public string? Path { get; set; }
    public DateTime? StartTime { get; set; }
    public long WorkingSet { get; set; }
    public double Cpu { get; set; }
    public bool AccessDenied { get; set; }
    public bool TokenDenied { get; set; }
    public bool IsCritical { get; set; }
    public bool? IsElevated { get; set; }
    /// <summary>
    /// Starts at -1 rather than 0 because session 0 is a real Windows session, so the default
    /// cannot be mistaken for a value that was read.
    /// </summary>
    public int SessionId { get; set; } = -1;
    public System.Security.Principal.SecurityIdentifier? Owner { get; set; }
    public string? ServiceName { get; set; }
    public string? Company { get; set; }
    public string? Description { get; set; }
    public string? Product { get; set; }
    public List<WindowInfo> Windows { get; set; } = new();
}

/// <summary>
/// Jedna aplikacija = jedna putanja do .exe fajla. Svi procesi koji dele istu putanju
/// spadaju u istu grupu (Chrome renderere, brojne verzije Discord helpera i slično).
/// </summary>
public sealed class AppGroup : ObservableObject
{
    public string Key { get; init; } = "";            // ključ grupe
    public string? Path { get; init; }                // puna putanja do .exe — null ako nije pročitana
    public string ExeName { get; init; } = "";        // npr. chrome.exe
    public string DisplayName { get; set; } = "";     // čitljivo ime
    public string? Company { get; init; }
    public string? Description { get; init; }
    public string? Product { get; init; }
    public double Cpu { get; init; }
    public long RamBytes { get; init; }
    public int WindowCount { get; init; }
    public bool HasWindow => WindowCount > 0;
    public List<ProcInfo> Processes { get; init; } = new();

    public AppCategory Category { get; set; } = AppCategory.Unknown;
    public Protection Protection { get; set; }        // nivo zaštite grupe
    public bool Recognized { get; set; }              // prepoznata aplikacija
    public bool Selectable { get; set; }              // sme da se bira
    public bool CanForce { get; set; }                // „Zatvori i ovaj” dostupno
    public bool Suggested { get; set; }               // predložena za zatvaranje
    public bool IsAutostart { get; set; }             // registrovana za automatsko pokretanje pri prijavi
    public string Reason { get; set; } = "";
    public string Warning { get; set; } = "";

    private bool _isSelected;
    public bool IsSelected
    {
        get => _isSelected;
        // Stores value && Selectable, so selecting a group that may not be chosen leaves it false.
        // Selectable is checked only here, so clearing it later keeps a selection already made.
        set => Set(ref _isSelected, value && Selectable);
    }

    /// <summary>
    /// Exposes the enum's numeric value, so sorting on it follows the numeric order of
    /// AppCategory's values.
    /// </summary>
    public int CategoryOrder => (int)Category;
    public string CategoryName => CategoryInfo.Name(Category);
    public Brush CategoryBrush => CategoryInfo.Brush(Category);

    /// <summary>
    /// Upper-cases the first UTF-16 character with invariant rules, so "lorvavo" gives "L"; an
    /// empty or null name gives "?".
    /// </summary>
    public string Initial => string.IsNullOrEmpty(DisplayName) ? "?" : DisplayName[..1].ToUpperInvariant();

    public string RamText => FormatBytes(RamBytes);
    private bool _inSavedList;
    /// <summary>Da li je ova grupa trenutno u sačuvanoj „ono što zatvaram” listi (checkbox u dijalogu).</summary>
    public bool InSavedList { get => _inSavedList; set => Set(ref _inSavedList, value); }
    public string CpuText => $"{Cpu:0.0}%";
    /// <summary>Širina CPU trake na Dashboard-u: 0–100% na traci od 55 px.</summary>
    public double CpuBarWidth => Math.Clamp(Cpu, 0, 100) * 55 / 100;

    /// <summary>
    /// Joins the non-blank parts with a spaced bullet. The localized process count appears only for
    /// two or more processes, so one process with no company and no reason gives just ExeName.
    /// </summary>
    public string SubText
    {
        get
        {
            var bits = new List<string> { ExeName };
            if (Processes.Count > 1) bits.Add(Services.Loc.T("{0} procesa", Processes.Count));
            if (!string.IsNullOrWhiteSpace(Company)) bits.Add(Company.Trim());
            if (!string.IsNullOrWhiteSpace(Reason)) bits.Add(Reason);
            return string.Join("  •  ", bits);
        }
    }
    /// <summary>
    /// Falls back to the bare exe name when the full path was not read.
    /// </summary>
    public string Tooltip => Path ?? ExeName;

    public static string FormatBytes(long bytes)
    {
        // Uses binary units: 524,288,000 bytes is 500 MB and prints "500 MB"; 1,610,612,736 bytes
        // is 1536 MB and prints "1.5 GB". A value of 1023.6 MB stays below the switch yet prints
        // "1024 MB".
        var mb = bytes / 1024.0 / 1024.0;
        return mb >= 1024 ? $"{mb / 1024:0.0} GB" : $"{mb:0} MB";
    }
}

/// <summary>Boja i naziv kategorije usklađeni sa mockup-om.</summary>
public static class CategoryInfo
{
    /// <summary>
    /// Parses a hex colour and falls back to gray if the conversion yields null. It freezes the
    /// brush so it is immutable and can be shared across threads.
    /// </summary>
    private static Brush Make(string hex)
    {
        var b = new SolidColorBrush((Color?)ColorConverter.ConvertFromString(hex) ?? Colors.Gray);
        b.Freeze();
        return b;
    }

    /// <summary>
    /// Built once, when the class is first used; Protected and System share the same dark colour.
    /// </summary>
    private static readonly Dictionary<AppCategory, Brush> Brushes = new()
    {
        [AppCategory.Browser] = Make("#3B82F6"),
        [AppCategory.Chat] = Make("#14B8C8"),
        [AppCategory.Launcher] = Make("#A23BFF"),
        [AppCategory.Startup] = Make("#E8892B"),
        [AppCategory.OpenApp] = Make("#5B6478"),
        [AppCategory.HardwareUtility] = Make("#C0392B"),
        [AppCategory.GamingRelated] = Make("#D99A12"),
        [AppCategory.Unknown] = Make("#4B4B58"),
        [AppCategory.ActiveGame] = Make("#1FAF7F"),
        [AppCategory.Protected] = Make("#2E2E3A"),
        [AppCategory.System] = Make("#2E2E3A"),
    };

    /// <summary>
    /// Plain indexer lookup, so a category with no entry in Brushes throws KeyNotFoundException.
    /// </summary>
    public static Brush Brush(AppCategory c) => Brushes[c];

    /// <summary>
    /// Protected, System and any other value fall to the last arm and share the "do not touch"
    /// heading. Loc.T runs on every call, so the text follows the language active at that moment.
    /// </summary>
    public static string Name(AppCategory c) => c switch
    {
        AppCategory.Browser => Services.Loc.T("WEB BROWSERI"),
        AppCategory.Chat => Services.Loc.T("CHAT APLIKACIJE"),
        AppCategory.Launcher => Services.Loc.T("LAUNCHERI I NEPOTREBNE APLIKACIJE"),
        AppCategory.Startup => Services.Loc.T("PROGRAMI KOJI SE AUTOMATSKI POKREĆU"),
        AppCategory.OpenApp => Services.Loc.T("OSTALE OTVORENE APLIKACIJE"),
        AppCategory.HardwareUtility => Services.Loc.T("GRAFIČKI I PERIFERIJSKI SOFTVER (AMD, NVIDIA, RAZER, LOGITECH…)"),
        AppCategory.GamingRelated => Services.Loc.T("LAUNCHERI, GLAS I SNIMANJE (STEAM, DISCORD, OBS…) — SAMO RUČNI IZBOR"),
        AppCategory.Unknown => Services.Loc.T("NEPOZNATI PROCESI"),
        AppCategory.ActiveGame => Services.Loc.T("IGRE IZ TVOJE BIBLIOTEKE"),
        _ => Services.Loc.T("ZAŠTIĆENO — NE DIRA SE"),
    };
}
