/*
 * Identifiers for overlay metrics and screen positions; OverlayPanel sorts metrics by numeric
 * MetricId, so declaration order sets display order.
 */
namespace Lorvavo.Models;

public enum MetricId
{
    CurrentFps,
    AvgFps,
    Low1,
    Low01,
    P99Fps,
    FrameTime,
    AvgFrameTime,
    FrameGraph,
    Stutter,
    GpuUsage,
    GpuTemp,
    GpuClock,
    GpuVram,
    CpuUsage,
    CpuTemp,
    RamUsage,
    Api,
    PresentMode,
    Resolution,
    GpuModel,
    CpuModel,
    Ping
}

public enum OverlayPosition { TopLeft, TopCenter, TopRight, BottomLeft, BottomRight }
