/*
 * One sample of a session's frame, load, temperature and ping readings. The recorder assigns T as
 * its position and fills Top.
 */
namespace Lorvavo.Services;

public sealed class SessionSample
{
    public int T { get; set; }
    public int Frames { get; set; }
    public double? Fps { get; set; }
    public double MaxFrameMs { get; set; }
    public int Stutters { get; set; }
    public double? Cpu { get; set; }
    public double? Gpu { get; set; }
    public double? GpuTemp { get; set; }
    public double? VramPct { get; set; }
    public double? RamPct { get; set; }
    public double? PingMs { get; set; }
    public bool PingLost { get; set; }
    /// <summary>
    /// Up to five busiest processes other than the game.
    /// </summary>
    public List<ProcCpu> Top { get; set; } = new();
}
