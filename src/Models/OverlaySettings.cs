/*
 * Describes the FPS overlay's appearance, its preset metric sets, per-game rules and the top-level
 * overlay settings. OverlayLayout holds one look: its metrics, sizes, colours and position. Clone
 * copies the Metrics list, so edits to a copy do not touch the original. OverlaySettings keeps the
 * active layout, saved layouts, game rules and ignored executables. OverlayGameRule stores the
 * full path of a game's executable and derives the file name from it.
 */
using System.IO;
using System.Text.Json.Serialization;

namespace Lorvavo.Models;

// ════════════════════════════════════════════════════════════════
//  FPS overlay — izgled, predefinisani setovi, per-game distribucija
// ════════════════════════════════════════════════════════════════

public sealed class OverlayLayout
{
    public string Name { get; set; } = "Custom";
    /// <summary>
    /// ToList copies the preset array, so editing a layout's metrics never changes
    /// OverlayPresets.Performance.
    /// </summary>
    public List<MetricId> Metrics { get; set; } = OverlayPresets.Performance.ToList();
    public double FontSize { get; set; } = 15;
    public double Scale { get; set; } = 1.0;
    public double BackgroundOpacity { get; set; } = 0.55;
    public string TextColor { get; set; } = "#FFFFFF";
    public string AccentColor { get; set; } = "#22D3EE";
    public OverlayPosition Position { get; set; } = OverlayPosition.TopLeft;
    public double Spacing { get; set; } = 4;                 // razmak između redova
    public bool Compact { get; set; }

    public OverlayLayout Clone() => new()
    {
        Name = Name, Metrics = Metrics.ToList(), FontSize = FontSize, Scale = Scale,
        BackgroundOpacity = BackgroundOpacity, TextColor = TextColor,
        AccentColor = AccentColor, Position = Position, Spacing = Spacing,
        Compact = Compact,
    };

    public override string ToString() => Name;   // za ComboBox
}

public static class OverlayPresets
{
    /// <summary>
    /// These are shared static arrays, and OverlayLayout always copies them before use.
    /// </summary>
    public static readonly MetricId[] Minimal
        = { MetricId.CurrentFps, MetricId.FrameTime };
    public static readonly MetricId[] Performance
        = { MetricId.CurrentFps, MetricId.Low1, MetricId.FrameTime,
            MetricId.GpuUsage, MetricId.CpuUsage };
    public static readonly MetricId[] Enthusiast
        = Enum.GetValues<MetricId>();   // sve
}

/// <summary>
/// Per-game pravila: koji layout koristi, odakle je igra i da li je overlay aktivan.
/// </summary>
public sealed class OverlayGameRule
{
    public string Name { get; set; } = "";
    public string ExePath { get; set; } = "";

    /// <summary>
    /// This is the file name part of ExePath. An empty path gives an empty name.
    /// </summary>
    [JsonIgnore] public string ExeName => Path.GetFileName(ExePath);

    public string Source { get; set; } = "Auto";
    public bool OverlayEnabled { get; set; } = true;
    public string? LayoutName { get; set; }
    /// <summary>
    /// LastSeen defaults to the moment the rule object is created.
    /// </summary>
    public DateTime LastSeen { get; set; } = DateTime.Now;
    public string? ColorProfile { get; set; }
}

public sealed class OverlaySettings
{
    public bool Enabled { get; set; }

    public OverlayLayout Layout { get; set; } = new();

    public List<OverlayLayout> SavedLayouts { get; set; } = new();

    public string Preset { get; set; } = "Performance";

    public bool ShowGraph { get; set; } = true;

    public bool HideWhenNotForeground { get; set; } = true;
    public bool AutoDetectGames { get; set; } = true;

    /// <summary>
    /// Each rule is keyed by its executable path and may name a layout and a colour profile.
    /// </summary>
    public List<OverlayGameRule> Games { get; set; } = new();

    public List<string> IgnoredExes { get; set; } = new();

    public bool Hotkey { get; set; } = true;
}
