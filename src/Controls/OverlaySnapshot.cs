/*
 * Carries what the HUD displays: frame statistics, capture state and message, runtime and present
 * mode, hardware readings, names, and ping. All members but PingMs and PingLost are init-only, so
 * those two alone can be changed after construction. Sample returns a fully filled instance with
 * fixed values and a synthetic frame-time graph for previews.
 */
using Lorvavo.Services;

namespace Lorvavo.Controls;

/// <summary>
/// Everything the HUD shows, decoupled from the profiler.
/// <see cref="Sample"/> provides fixed example values for previews.
/// </summary>
public sealed class OverlaySnapshot
{
    public FrameSnapshot Frames { get; init; }
    public CaptureState Capture { get; init; }
    public string CaptureMessage { get; init; } = "";

    public string Runtime { get; init; }
    public string PresentMode { get; init; }

    public double? GpuUsage { get; init; }
    public double? GpuTemp { get; init; }
    public double? GpuClock { get; init; }
    public double? VramUsedGb { get; init; }
    public double? VramTotalGb { get; init; }
    public double? CpuUsage { get; init; }
    public double? RamUsedGb { get; init; }
    public double? RamTotalGb { get; init; }

    public string Resolution { get; init; }
    public string GpuName { get; init; }
    public string CpuName { get; init; }
    public double? PingMs { get; set; }
    public int PingLost { get; set; }

    public static OverlaySnapshot Sample()
    {
        var graph = new double[200];
        // The fixed seed makes every call produce the same graph.
        var rnd = new Random(7);
        // Each of the 200 points lies between 6.9 and 7.8, and indices 0, 67 and 134 get 9 added,
        // giving spikes of roughly 16 to 16.8.
        for (int i = 0; i < graph.Length; i++)
            graph[i] = 6.9 + rnd.NextDouble() * 0.9 + (i % 67 == 0 ? 9 : 0);

        // Reads straight off our mockup.
        return new OverlaySnapshot
        {
            Frames = new FrameSnapshot
            {
                Frames = 9_999, CurrentFps = 144, AvgFps = 141,
                Low1 = 102, Low01 = 87, P99Fps = 110, FrameTimeMs = 6.9,
                AvgFrameTimeMs = 7.1, Stutters = 3, RecentStutters = 0,
                Graph = graph,
            },
            Capture = CaptureState.Running,
            Runtime = "DXGI",
            PresentMode = "Hardware: Independent Flip",
            GpuUsage = 97, GpuTemp = 64, GpuClock = 2850, VramUsedGb = 7.4, VramTotalGb = 16,
            CpuUsage = 38, RamUsedGb = 14.2, RamTotalGb = 32,
            Resolution = "2560 × 1440",
            GpuName = HardwareInfo.GpuName ?? "GPU",
            CpuName = HardwareInfo.CpuName,
            PingMs = 18,
        };
    }
}
