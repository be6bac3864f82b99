/*
 * Stores the analyzed results of one game session and derives the strings shown in lists and
 * headlines, with a shorter headline for non-Pro users.
 */
namespace Lorvavo.Services;

public sealed class SessionReport
{
    /// <summary>
    /// A fresh GUID written as 32 hex digits without hyphens.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Game { get; set; } = "";
    public string Exe { get; set; } = "";
    public string Headline { get; set; } = "";
    public string Bottleneck { get; set; } = "";
    public List<StutterCause> Causes { get; set; } = new();
    public List<SessionFinding> Findings { get; set; } = new();
    public DateTime Start { get; set; }
    public int DurationSec { get; set; }
    /// <summary>
    /// Under an hour, whole minutes are shown, at least 1, so 59 s gives 1 min. Longer sessions
    /// show hours and minutes, so 3725 s gives 1 h 2 min.
    /// </summary>
    public string DurationText => DurationSec < 3600
        ? $"{Math.Max(1, DurationSec / 60)} min"
        : $"{DurationSec / 3600} h {DurationSec % 3600 / 60} min";
    public bool HasFrames { get; set; }
    public double? AvgFps { get; set; }
    public double? Low1 { get; set; }
    public double? Low01 { get; set; }
    public long Frames { get; set; }
    public long Stutters { get; set; }
    public double StuttersPerMin { get; set; }
    public double? AvgGpu { get; set; }
    public double? AvgCpu { get; set; }
    public double? MaxGpuTemp { get; set; }
    public double? MaxVramPct { get; set; }
    public double? AvgPing { get; set; }
    public double? PingLossPct { get; set; }
    public int Smoothness { get; set; }
    /// <summary>
    /// Start is shown as day, month and time, without the year.
    /// </summary>
    public string ListText => $"{Game}  •  {Start:dd.MM. HH:mm}  •  {DurationText}";
    public override string ToString() => ListText;
    public List<double?> FpsLine { get; set; } = new();
    public List<double?> GpuLine { get; set; } = new();
    public List<double?> CpuLine { get; set; } = new();
    public List<int> StutterLine { get; set; } = new();

    // Besplatno vs. Pro
    public string FreeHeadline =>
        HasFrames && Smoothness != 0
            ? Loc.T("Igra je štucala {0} puta ({1} u minuti). Saznaj zašto uz Lorvavo Pro.", Stutters, StuttersPerMin)
            : Headline;
    /// <summary>
    /// Pro users get the full Headline. Others get the stutter-count teaser when frame data exists
    /// and Smoothness is nonzero, and the same Headline otherwise.
    /// </summary>
    public string HeadlineFor(bool pro) => pro ? Headline : FreeHeadline;
}
