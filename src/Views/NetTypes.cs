/*
 * Provides display models for the network page. NetAppRow is one row for an app or service. It
 * keeps a rolling window of traffic samples, turns them into per-second rates and formatted text,
 * and raises change notifications for the bound fields. NetTip holds one suggestion with an
 * optional button label and the action it runs.
 */
using Lorvavo.Models;
using Lorvavo.Services;
using System.Windows.Media;

namespace Lorvavo.Views;

/// <summary>Jedan red u Mreži – aplikacija ili Windows servis.</summary>
public sealed class NetAppRow : ObservableObject
{
    public required string Key { get; init; }
    public double DownRate { get; private set; }   // bajtova/s, prosek u sekundi
    public double UpRate { get; private set; }
    /// <summary>
    /// Holds at most the five latest (down, up, seconds) samples, the oldest being dropped first.
    /// </summary>
    public readonly Queue<(long down, long up, double sec)> Window = new();
    public AppGroup? Group { get; set; }
    public bool IsService { get; set; }

    private string _name = "", _sub = "", _down = "0", _up = "0";
    private string _tooltip = "";
    private Brush _brush = CategoryInfo.Brush(AppCategory.Unknown);

    /// <summary>
    /// Initial depends on Name, so a real change of Name also raises a notification for Initial.
    /// </summary>
    public string Name { get => _name; set { if (Set(ref _name, value)) OnPropertyChanged(nameof(Initial)); } }
    public string Sub { get => _sub; set => Set(ref _sub, value); }
    public string Tooltip { get => _tooltip; set => Set(ref _tooltip, value); }
    public Brush Brush { get => _brush; set => Set(ref _brush, value); }
    public DateTime LastActive { get; set; } = DateTime.Now;
    /// <summary>
    /// For example, "chrome" gives "C" and an empty name gives "?".
    /// </summary>
    public string Initial => string.IsNullOrEmpty(Name) ? "?" : Name[..1].ToUpperInvariant();
    public string DownText { get => _down; private set => Set(ref _down, value); }
    public string UpText { get => _up; private set => Set(ref _up, value); }
    public string DownLabel => Loc.T("↓ PREUZIMA");
    public string UpLabel => Loc.T("↑ ŠALJE");

    private bool _selectable;
    /// <summary>
    /// When a row becomes unselectable it is also deselected.
    /// </summary>
    public bool Selectable { get => _selectable; set { if (Set(ref _selectable, value) && !value) IsSelected = false; } }

    private bool _selected;
    /// <summary>
    /// Selection only holds while Selectable is true, and a request to select an unselectable row
    /// stores false.
    /// </summary>
    public bool IsSelected { get => _selected; set => Set(ref _selected, value && Selectable); }

    public void Add(long down, long up, double sec)
    {
        Window.Enqueue((down, up, sec));
        while (Window.Count > 5) Window.Dequeue();
        // The rates divide summed bytes by summed seconds, with at least 0.5 s as the divisor.
        // Samples (1000 B, 1 s) and (2000 B, 1 s) give 3000 / 2 = 1500 B/s. A single 100 B sample
        // over 0.1 s gives 100 / 0.5 = 200 B/s, not 1000.
        double totalSec = Math.Max(0.5, Window.Sum(w => w.sec));
        DownRate = Window.Sum(w => w.down) / totalSec;
        UpRate = Window.Sum(w => w.up) / totalSec;
        // LastActive moves only when the new sample carried traffic, so idle samples leave it at
        // the last busy moment.
        if (down + up > 0) LastActive = DateTime.Now;
        DownText = NetConnection.FormatRate(DownRate);
        UpText = NetConnection.FormatRate(UpRate);
    }
}

/// <summary>
/// Jedan predlog u Mreži, sa ugrađenom dugmadi.
/// </summary>
public sealed class NetTip
{
    public string Glyph { get; init; } = "\uE946";   // info (Segoe MDL2)
    public Brush Color { get; init; } = UiBrushes.Accent;
    /// <summary>
    /// The action button is only meaningful when ActionText and Action are both set.
    /// </summary>
    public string Text { get; init; } = "";
    /// <summary>Ime dugmeta za akciju.</summary>
    public string? ActionText { get; init; }
    /// <summary>Šta se dešava klikom na dugme.</summary>
    public Action? Action { get; init; }
}
