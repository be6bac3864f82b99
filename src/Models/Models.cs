/*
 * Holds the data types for the game list, the results of a boost run and the status log. GameEntry
 * may carry a GameProfile with per-game boost options. A BoostResult keeps a MeasureSnapshot from
 * before the run, an optional one from after, and one CloseOutcome per application. Each
 * CloseOutcome maps its CloseStatus to localised text through Loc.T and to a colour from
 * UiBrushes. UiBrushes provides three frozen accent brushes used there and in StatusItem, plus a
 * theme-dependent Dim brush.
 */
using System.Text.Json.Serialization;
using System.Windows.Media;
using Lorvavo.Services;

namespace Lorvavo.Models;

// ════════════════════════════════════════════════════════════════
//  Game list
// ════════════════════════════════════════════════════════════════

public sealed class GameEntry
{
    /// <summary>
    /// Each new entry gets a 32-hex-digit GUID with no hyphens. When JSON supplies an Id, the
    /// setter replaces it.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Name { get; set; } = "";
    public string? ExePath { get; set; }
    public string? InstallDir { get; set; }
    public string Source { get; set; } = "Ručno";
    public string? SteamAppId { get; set; }
    public string? LaunchUri { get; set; }

    [JsonIgnore]
    public string SourceUpper => Loc.T(Source).ToUpperInvariant();

    [JsonIgnore]
    public string Location => ExePath ?? InstallDir ?? "";

    public GameProfile? Profile { get; set; }

    public override string ToString() => Name;
}

public sealed class GameProfile
{
    public bool UseOwnList { get; set; }      // nadjačava globalnu listu
    public bool CloseApps { get; set; } = true;
    public List<string> CloseList { get; set; } = new();
    public bool WindowsGameMode { get; set; } = true;
    public bool HighPriority { get; set; } = true;
    public bool Launch { get; set; } = true;
    public bool AutoRestore { get; set; } = true;
    public bool ReopenApps { get; set; } = true;
    public bool HighPerformance { get; set; }
}

// ════════════════════════════════════════════════════════════════
//  Runtime results
// ════════════════════════════════════════════════════════════════

public sealed record MeasureSnapshot(double Cpu, ulong RamUsed, ulong RamTotal,
                                     int ProcessCount, DateTime Time)
{
    /// <summary>
    /// A zero RamTotal gives 0 rather than dividing by zero. The GB values divide by 1024³, so
    /// 8,589,934,592 bytes gives 8.0.
    /// </summary>
    public double RamPercent => RamTotal == 0 ? 0 : RamUsed * 100.0 / RamTotal;
    public double RamUsedGb => RamUsed / 1024.0 / 1024 / 1024;
    public double RamTotalGb => RamTotal / 1024.0 / 1024 / 1024;
}

public sealed class CloseOutcome
{
    public required AppGroup App { get; init; }
    public string Name => App.DisplayName;
    public CloseStatus Status { get; set; }
    public string Detail { get; set; } = "";
    public int RemainingProcesses { get; set; }

    /// <summary>
    /// AlreadyClosed counts as success here but is left out of BoostResult.Closed.
    /// </summary>
    public bool IsSuccess => Status is CloseStatus.Closed or CloseStatus.ForceClosed
                                    or CloseStatus.AlreadyClosed;

    /// <summary>
    /// Skipped, and any status not listed, falls through to the last label.
    /// </summary>
    public string StatusText => Status switch
    {
        CloseStatus.Closed       => Loc.T("ZATVORENO"),
        CloseStatus.ForceClosed  => Loc.T("FORSIRANO ZATVORENO"),
        CloseStatus.Partial      => Loc.T("DELIMIČNO"),
        CloseStatus.NotClosed    => Loc.T("NIJE ZATVORENO"),
        CloseStatus.NoWindow     => Loc.T("NEMA PROZOR"),
        CloseStatus.Failed       => Loc.T("GREŠKA"),
        CloseStatus.Cancelled    => Loc.T("OTKAZANO"),
        CloseStatus.AlreadyClosed=> Loc.T("VEĆ ZATVORENO"),
        _                        => Loc.T("PRESKOČENO"),
    };

    /// <summary>
    /// Only NotClosed, Failed and any unlisted status fall through to Danger.
    /// </summary>
    public Brush StatusBrush => Status switch
    {
        CloseStatus.Closed or CloseStatus.ForceClosed or CloseStatus.AlreadyClosed
            => UiBrushes.Success,
        CloseStatus.Partial or CloseStatus.NoWindow or CloseStatus.Cancelled
            or CloseStatus.Skipped => UiBrushes.Warning,
        _ => UiBrushes.Danger,
    };
}

public sealed class BoostResult
{
    public required MeasureSnapshot Before { get; init; }
    public MeasureSnapshot? After { get; set; }
    public List<CloseOutcome> Outcomes { get; } = new();
    public List<string> SystemActions { get; } = new();
    /// <summary>
    /// The timestamp is taken when the result object is constructed.
    /// </summary>
    public DateTime Time { get; } = DateTime.Now;
    public bool CancelledAll { get; set; }
    public string Mode { get; init; } = "Boost";

    /// <summary>
    /// Closed counts only apps actually closed during this run. Problems counts every outcome that
    /// is not a success, including Partial, Skipped and Cancelled.
    /// </summary>
    public int Closed => Outcomes.Count(o => o.Status is CloseStatus.Closed
                                                     or CloseStatus.ForceClosed);
    public int Problems => Outcomes.Count(o => !o.IsSuccess);
}

public sealed class StatusItem
{
    public string Glyph { get; init; } = "\uE946";  // Info
    public Brush Color { get; init; } = UiBrushes.Dim;
    public string Title { get; init; } = "";
    public string Detail { get; init; } = "";
    /// <summary>
    /// The timestamp is captured once at construction, in 24-hour format.
    /// </summary>
    public string Time { get; } = DateTime.Now.ToString("HH:mm:ss");
    public bool HasDetail => !string.IsNullOrWhiteSpace(Detail);

    public static StatusItem Ok(string t, string d = "") => new()
        { Glyph = "\uE73E", Color = UiBrushes.Success, Title = t, Detail = d };
    public static StatusItem Fail(string t, string d = "") => new()
        { Glyph = "\uE711", Color = UiBrushes.Danger, Title = t, Detail = d };
    public static StatusItem Warn(string t, string d = "") => new()
        { Glyph = "\uE7BA", Color = UiBrushes.Warning, Title = t, Detail = d };
    public static StatusItem Info(string t, string d = "") => new()
        { Glyph = "\uE946", Color = UiBrushes.Dim, Title = t, Detail = d };
}

/// <summary>Zamrznute akcent boje; Dim se uzima iz aktivne teme.</summary>
public static class UiBrushes
{
    /// <summary>
    /// Frozen brushes are immutable and can be shared across threads, which suits these static
    /// fields.
    /// </summary>
    static Brush Make(byte r, byte g, byte b)
    {
        var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
        brush.Freeze();
        return brush;
    }

    public static readonly Brush Success = Make(0x2B, 0xD9, 0x9F);
    public static readonly Brush Warning = Make(0xFF, 0xB6, 0x27);
    public static readonly Brush Danger = Make(0xFF, 0x4D, 0x5E);
    public static readonly Brush Accent = Make(0x22, 0xD3, 0xEE);

    public static Brush Dim => ThemeManager.Get("TextDim");
}
