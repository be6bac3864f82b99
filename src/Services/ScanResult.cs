using Lorvavo.Models;

namespace Lorvavo.Services;

/// <summary>What the background poller produces and the UI consumes.</summary>
public sealed class ScanResult
{
    public List<ProcInfo> Processes { get; init; } = [];
    public List<AppGroup> Groups { get; init; } = [];
    public int TotalProcesses => Processes.Count;
    /// <summary>
    /// Local time at which the result object was created.
    /// </summary>
    public DateTime Time { get; init; } = DateTime.Now;
}
