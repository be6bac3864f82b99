using System.Runtime.InteropServices;
using static Lorvavo.Native.NativeMethods;
namespace Lorvavo.Services;
/// <summary>
/// Live sistemske metrike i izmerene vrednosti za pre/posle. CPU se meri kao
/// delta preko GetSystemTimes, RAM preko GlobalMemoryStatusEx, procesi preko
/// Process.GetProcesses().
/// </summary>
public sealed class SystemMonitor
{
    public static (ulong Idle, ulong Total) ReadTimes()
    {
        GetSystemTimes(out var idle, out var kernel, out var user);
        return (idle.Value, kernel.Value + user.Value);
    }

    public static double CpuBetween((ulong Idle, ulong Total) a, (ulong Idle, ulong Total) b)
    {
        // Unsigned subtraction; SampleCpu only calls this when total grew, but MeasureAsync does
        // not check.
        var dIdle = b.Idle - a.Idle;
        var dTotal = b.Total - a.Total;
        // No time passed between the two reads, so there is no interval to measure.
        if (dTotal == 0) return 0;
        return Math.Clamp((1.0 - (double)dIdle / dTotal) * 100, 0, 100);
    }

    private ulong _lastIdle, _lastTotal;
    private double _lastValue;
    public double SampleCpu()
    {
        var (idle, total) = ReadTimes();
        // The first call only stores a baseline and returns 0; a non-increasing total keeps the
        // previous value.
        if (_lastTotal != 0 && total > _lastTotal)
            _lastValue = CpuBetween((_lastIdle, _lastTotal), (idle, total));
        _lastIdle = idle;
        _lastTotal = total;
        return _lastValue;
    }

    public static MemoryInfo GetMemory()
    {
        // dwLength must be set before the call, or GlobalMemoryStatusEx rejects the structure.
        var s = new MEMORYSTATUSEX { dwLength = (uint)Marshal.SizeOf<MEMORYSTATUSEX>() };
        GlobalMemoryStatusEx(ref s);
        return new MemoryInfo(s.ullTotalPhys, s.ullAvailPhys);
    }

    /// <summary>
    /// Jedno merenje za pre/posle kartice: CPU za zadati interval
    /// (podrazumevano 2000 ms), RAM u tom trenutku, broj procesa.
    /// </summary>
    public static async Task<Models.MeasureSnapshot> MeasureAsync(int ms = 2000, CancellationToken ct = default)
    {
        var a = ReadTimes();
        await Task.Delay(ms, ct);
        var b = ReadTimes();
        var mem = GetMemory();
        var procs = System.Diagnostics.Process.GetProcesses();
        var count = procs.Length;
        // Process objects hold handles; only the count is needed, so each one is released at once.
        foreach (var p in procs) p.Dispose();
        return new Models.MeasureSnapshot(CpuBetween(a, b), mem.Used, mem.Total, count, DateTime.Now);
    }
}
