/*
 * Measures per-process CPU use by copying a native process snapshot into an unmanaged buffer,
 * walking its linked entries into a PID-keyed map of name and cumulative CPU counter, and
 * comparing that map with the one kept from the previous call. Each call both reports and becomes
 * the baseline for the next, so the first call only primes state and returns an empty list. A
 * failure returns empty before the baseline is replaced.
 */
using System.Runtime.InteropServices;

namespace Lorvavo.Services;

public sealed record ProcCpu(string Name, double Cpu, int Pid = 0);

public sealed class ProcessCpuSampler
{
    private readonly int _cores = Environment.ProcessorCount;
    private Dictionary<int, (string name, long ticks)> _prev = new();
    private long _prevTicks;

    [DllImport("ntdll.dll")]
    private static extern int NtQuerySystemInformation(int cls, IntPtr info, int length, out int returned);

    public List<ProcCpu> Sample(double minPct = 1.0, int top = 5)
    {
        var now = new Dictionary<int, (string name, long ticks)>();
        long ticksNow = DateTime.UtcNow.Ticks;
        int len = 1 << 20;
        IntPtr buf = IntPtr.Zero;
        try
        {
            // There are up to four tries. Any status other than the buffer-too-small code returns
            // empty. Otherwise the buffer grows to double its size or to the reported need plus 64
            // KiB, whichever is larger.
            for (int attempt = 0; attempt < 4; attempt++)
            {
                buf = Marshal.AllocHGlobal(len);
                int status = NtQuerySystemInformation(5, buf, len, out int needed);
                if (status == 0) break;
                Marshal.FreeHGlobal(buf); buf = IntPtr.Zero;
                if (status != unchecked((int)0xC0000004)) return new();
                len = Math.Max(len * 2, needed + 65536);
            }
            if (buf == IntPtr.Zero) return new();

            int off = 0;
            while (true)
            {
                IntPtr e = buf + off;
                int nextOffset = Marshal.ReadInt32(e, 0);
                long cpuTicks = Marshal.ReadInt64(e, 40) + Marshal.ReadInt64(e, 48);
                int nameLen = (ushort)Marshal.ReadInt16(e, 56);
                IntPtr namePtr = Marshal.ReadIntPtr(e, 64);
                int pid = (int)Marshal.ReadIntPtr(e, 80);
                // PID 0 is labelled Idle, and an entry without a name becomes System. The length
                // is in bytes, so it is halved to count UTF-16 characters.
                string name = pid == 0 ? "Idle" : namePtr != IntPtr.Zero && nameLen > 0
                    ? Marshal.PtrToStringUni(namePtr, nameLen / 2)! : "System";
                now[pid] = (name, cpuTicks);
                if (nextOffset == 0) break;
                off += nextOffset;
            }
        }
        catch { return new(); }
        finally { if (buf != IntPtr.Zero) Marshal.FreeHGlobal(buf); }

        var result = new List<ProcCpu>();
        // Wall time is multiplied by the core count, so results are shares of the whole machine.
        // For example, two cores and 10,000,000 ticks between calls give 20,000,000, and a counter
        // rise of 5,000,000 then yields 25, rounded to one decimal and capped at 100.
        double elapsed = (ticksNow - _prevTicks) * (double)_cores;
        if (_prevTicks > 0 && elapsed > 0)
        {
            foreach (var (pid, cur) in now)
            {
                if (pid == 0 || !_prev.TryGetValue(pid, out var prev)) continue;
                if (prev.name != cur.name) continue; // PID se prerasporedio
                double pct = (cur.ticks - prev.ticks) * 100.0 / elapsed;
                if (pct >= minPct)
                    result.Add(new ProcCpu(cur.name, Math.Round(Math.Min(pct, 100.0), 1), pid));
            }
        }
        _prev = now;
        _prevTicks = ticksNow;
        return result.OrderByDescending(x => x.Cpu).Take(top).ToList();
    }
}
