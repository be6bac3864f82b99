using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Lorvavo.Services;

/// <summary>
/// Opterećenje GPU-a i zauzeće VRAM-a iz PDH/Windows brojača. Ukupan VRAM se čita iz registry-ja.
/// </summary>
public sealed class GpuMonitor : IDisposable
{
    /// <summary>
    /// Opens a live PDH query; the constructor adds counters to it and Sample re-collects it on
    /// every call.
    /// </summary>
    [DllImport("pdh.dll", CharSet = CharSet.Unicode)]
    private static extern uint PdhOpenQuery(string? dataSource, nint userData, out nint query);

    [DllImport("pdh.dll", CharSet = CharSet.Unicode)]
    private static extern uint PdhAddEnglishCounter(nint query, string path, nint userData, out nint counter);

    [DllImport("pdh.dll")] private static extern uint PdhCollectQueryData(nint query);

    [DllImport("pdh.dll", CharSet = CharSet.Unicode)]
    private static extern uint PdhGetFormattedCounterArray(nint counter, uint format, ref uint bufferSize,
        ref uint itemCount, nint buffer);

    [DllImport("pdh.dll")] private static extern uint PdhCloseQuery(nint query);

    /// <summary>
    /// Handles stay zero when setup fails; Dispose closes the query only when it is non-zero.
    /// </summary>
    private nint _query, _engineCounter, _memCounter;
    private readonly ulong _vramTotal;
    private bool _ok;

    private const uint PDH_FMT_DOUBLE = 0x00000200;
    /// <summary>
    /// Without NOCAP100, PDH clamps values to 100, so the per-adapter sums in Sample would be cut
    /// off before their maximum is taken.
    /// </summary>
    private const uint PDH_FMT_NOCAP100 = 0x00008000;
    /// <summary>
    /// Returned by the sizing call when the buffer is too small; here it is the expected answer to
    /// the first call, which passes a zero size.
    /// </summary>
    private const uint PDH_MORE_DATA = 0x800007D2;

    public GpuMonitor()
    {
        // VRAM iz registry-ja uvek — to ne zavisi od PDH (i koristan je već kao nominalni
        // kapacitet, ako se GPU telemetrija ne može čitati).
        _vramTotal = ReadLargestVram();

        try
        {
            // On any failure _ok stays false, so Sample returns only the registry VRAM total,
            // marked invalid.
            if (PdhOpenQuery(null, 0, out _query) != 0) return;

            // NAPOMENA: AddEnglishCounter (ne AddCounter) — radi nezavisno od Windows jezika/LCID-a.
            if (PdhAddEnglishCounter(_query, @"\GPU Engine(*)\Utilization Percentage", 0, out _engineCounter) != 0) return;
            // The status is ignored; when this counter is missing, _memCounter stays zero and
            // Sample reports zero VRAM in use.
            PdhAddEnglishCounter(_query, @"\GPU Adapter Memory(*)\Dedicated Usage", 0, out _memCounter); // best-effort — nekim drajverima nedostaje

            // Prvi uzorak na startu — bez njega nema ništa da se računa.
            PdhCollectQueryData(_query);
            // Set only after the engine counter and the first collection, because rate counters
            // need two samples to produce a value.
            _ok = true;
        }
        catch { _ok = false; }
    }

    /// <summary>
    /// Tekuće opterećenje GPU-a i zauzeće VRAM-a iz `GPU Engine(*)` i `GPU Adapter Memory(*)` brojača.
    /// </summary>
    public GpuSample Sample()
    {
        // An invalid sample still carries the registry VRAM total, so callers can show capacity
        // without telemetry.
        if (!_ok) return new GpuSample(false, 0, 0, _vramTotal);
        try
        {
            if (PdhCollectQueryData(_query) != 0) return new GpuSample(false, 0, 0, _vramTotal);

            // Instanca je `pid_<PID>_luid_0x<HI>_0x<LO>_phys_<N>_eng_<E>_engtype_<3D/Copy/...>`.
            // Vrednosti se sabiraju po adapteru (luid) i tipu engine-a, a uzima se najveći zbir.
            var perGpu = new Dictionary<string, double>();
            foreach (var (name, v) in ReadArray(_engineCounter))
            {
                // Instances without both a luid and an engtype part cannot be grouped and are
                // skipped.
                int luidAt = name.IndexOf("luid_", StringComparison.Ordinal);
                int typeAt = name.IndexOf("engtype_", StringComparison.Ordinal);
                if (luidAt < 0 || typeAt < 0) continue;

                // The search starts at luidAt so "_phys" is looked for only after the luid. If it
                // is absent, every such instance shares the empty adapter key.
                int physAt = name.IndexOf("_phys", luidAt, StringComparison.Ordinal);
                string adapter = physAt > luidAt ? name[luidAt..physAt] : "";
                // For example, two processes using the 3D engine at 30 and 25 percent on one
                // adapter sum to 55 under one key; a Copy engine at 80 has a key of its own.
                string key = $"{adapter}|{name[(typeAt + "engtype_".Length)..]}";
                perGpu[key] = perGpu.GetValueOrDefault(key) + v;
            }

            // Sums from several processes can pass 100, so the result is clamped to 0–100; with no
            // instances, load is zero.
            double util = perGpu.Count > 0 ? Math.Clamp(perGpu.Values.Max(), 0, 100) : 0;

            double vramUsed = 0;
            if (_memCounter != 0)
            {
                // Po instanci se zbirka preklapa — uzmemo najveću.
                foreach (var (_, v) in ReadArray(_memCounter)) vramUsed = Math.Max(vramUsed, v);
            }

            // Casting truncates the fraction of a byte; a negative value is not guarded here.
            return new GpuSample(true, util, (ulong)vramUsed, _vramTotal);
        }
        catch { return new GpuSample(false, 0, 0, _vramTotal); }
    }

    /// <summary>
    /// Uses two calls: the first learns the buffer size, the second fills the buffer. Any other
    /// status leaves the list empty.
    /// </summary>
    private static List<(string Name, double Value)> ReadArray(nint counter)
    {
        var list = new List<(string, double)>();

        uint bufSize = 0, itemCount = 0;
        var status = PdhGetFormattedCounterArray(counter, PDH_FMT_DOUBLE | PDH_FMT_NOCAP100, ref bufSize, ref itemCount, 0);
        if (status != PDH_MORE_DATA || bufSize == 0) return list;

        var buf = Marshal.AllocHGlobal((int)bufSize);
        try
        {
            // Item count can change between the two calls; the count from this second call is the
            // one that is used.
            if (PdhGetFormattedCounterArray(counter, PDH_FMT_DOUBLE | PDH_FMT_NOCAP100, ref bufSize, ref itemCount, buf) != 0) return list;

            int itemSize = Marshal.SizeOf<PDH_FMT_COUNTERVALUE_ITEM_DOUBLE>();
            for (int i = 0; i < itemCount; i++)
            {
                var item = Marshal.PtrToStructure<PDH_FMT_COUNTERVALUE_ITEM_DOUBLE>(buf + i * itemSize);
                // Only items with valid status are kept, so instances whose process exited
                // mid-sample drop out rather than being read as zero.
                if (item.CStatus == 0) // PDH_CSTATUS_VALID_DATA
                    list.Add((Marshal.PtrToStringUni(item.szName) ?? "", item.doubleValue));
            }
        }
        finally { Marshal.FreeHGlobal(buf); }

        return list;
    }

    /// <summary>
    /// The field order and sizes must match the native item layout, because items are read by
    /// stride from the PDH buffer.
    /// </summary>
    private struct PDH_FMT_COUNTERVALUE_ITEM_DOUBLE
    {
        public nint szName;
        public uint CStatus;
        public double doubleValue;
    }

    private static ulong ReadLargestVram()
    {
        ulong best = 0;
        try
        {
            using var root = Registry.LocalMachine.OpenSubKey(
                @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}");
            if (root == null) return 0;
            // Only four-digit numeric subkeys (0000, 0001…) are adapter entries; the others are
            // skipped.
            foreach (var name in root.GetSubKeyNames().Where(n => n.Length == 4 && n.All(char.IsDigit)))
            {
                try
                {
                    using var k = root.OpenSubKey(name);
                    var v = k?.GetValue("HardwareInformation.qwMemorySize");
                    // The memory size can be stored as QWORD, binary or DWORD. The binary form is
                    // read as 8 bytes when it can be, otherwise as 4.
                    ulong b = v is long l ? (ulong)l
                            : v is byte[] bytes && bytes.Length >= 8 ? BitConverter.ToUInt64(bytes, 0)
                            : v is byte[] small && small.Length >= 4 ? BitConverter.ToUInt32(small, 0)
                            : v is int i ? (uint)i : 0;
                    // Keeps the largest figure on systems with several adapters, for example
                    // integrated plus discrete graphics.
                    best = Math.Max(best, b);
                }
                catch { /* oštećen ključ — preskoči */ }
            }
        }
        catch { /* nema pristupa */ }
        return best;
    }

    public void Dispose()
    {
        // Zeroing the handle afterwards makes a second Dispose do nothing.
        if (_query != 0) PdhCloseQuery(_query);
        _query = 0;
    }
}
