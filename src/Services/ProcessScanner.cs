/*
 * Takes snapshots of running processes and rolls them up into per-executable groups. ScanAsync
 * lets one caller in at a time through a one-slot semaphore and runs ScanCore on the thread pool.
 * ScanCore lists processes, attaches service names and top-level windows by PID, fills in cached
 * per-instance data from ReadStatic, and computes CPU percentages against the previous scan's
 * sample. The caches are keyed by PID plus start time and are pruned of instances missing from the
 * current scan. BuildGroups then groups processes by image path and passes each group to the
 * safety classifier.
 */
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Text;
using Lorvavo.Models;
using Lorvavo.Native;

namespace Lorvavo.Services;

/// <summary>
/// Heavy fields (path, token, metadata) are read once per process instance and
/// cached; cheap fields read live each scan.
/// </summary>
public sealed class ProcessScanner
{
    /// <summary>
    /// Scans never overlap, so each scan has the dictionaries below to itself even though they have
    /// no locking of their own.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly Dictionary<string, StaticInfo> _static = new();
    private readonly Dictionary<string, FileMeta> _fileMeta = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// For each process instance: CPU time and timestamp of the baseline sample, plus the last
    /// percentage reported.
    /// </summary>
    private readonly Dictionary<string, (TimeSpan cpu, long ts, double last)> _cpuPrev = new();
    private readonly SafetyClassifier _classifier = new();
    private long _lastScanTs;
    public ScanResult? Last { get; private set; }

    /// <param name="includeSystem">Sistemski procesi su uvek u rezultatu (klasifikator ih označava kao
    /// zaštićene, a prikaz ih filtrira); parametar samo imenuje tu želju pozivaoca.</param>
    public async Task<ScanResult> ScanAsync(bool measure = false, CancellationToken ct = default, bool includeSystem = false)
    {
        await _gate.WaitAsync(ct);
        try
        {
            return await Task.Run(async () =>
            {
                // A measuring scan needs a recent baseline. If the last scan is more than three
                // seconds old, a throwaway scan reseeds the CPU samples. The 900 ms wait then
                // exceeds the 0.5 s minimum interval, so the real scan reports fresh CPU figures.
                if (measure && Stopwatch.GetTimestamp() - _lastScanTs > Stopwatch.Frequency * 3)
                {
                    ScanCore(false);
                    await Task.Delay(900, ct);
                }
                // Last is set only after a full scan finishes; cancelling during the priming delay
                // throws and leaves Last unchanged.
                var r = ScanCore(true);
                Last = r;
                return r;
            }, ct);
        }
        finally { _gate.Release(); }
    }

    private ScanResult ScanCore(bool buildGroups)
    {
        long now = Stopwatch.GetTimestamp();
        var svcMap = ServiceMap.GetServicePids();
        var windowsByPid = WindowEnumerator.GetTopLevelWindows()
            .GroupBy(w => w.Pid).ToDictionary(g => g.Key, g => g.ToList());

        var list = new List<ProcInfo>(400);
        var seen = new HashSet<string>();
        int cores = Environment.ProcessorCount;

        foreach (var p in Process.GetProcesses())
        {
            using (p)
            {
                if (p.Id == 0) continue;
                var pi = new ProcInfo { Pid = p.Id, Name = SafeName(p) };
                try { pi.SessionId = p.SessionId; } catch { }
                try { pi.WorkingSet = p.WorkingSet64; } catch { }
                try { pi.StartTime = p.StartTime; } catch { }

                // PIDs can be reused, so start-time ticks make the key unique per instance; when
                // StartTime can't be read, the suffix is 0.
                string key = $"{pi.Pid}:{pi.StartTime?.Ticks ?? 0}";
                seen.Add(key);

                if (!_static.TryGetValue(key, out var st))
                {
                    st = ReadStatic(pi.Pid);
                    _static[key] = st;
                }
                pi.Path = st.Path;
                pi.AccessDenied = st.AccessDenied;
                pi.TokenDenied = st.TokenDenied;
                pi.IsCritical = st.IsCritical;
                pi.IsElevated = st.Elevated;
                pi.Owner = st.Owner;
                pi.Company = st.Company;
                pi.Description = st.Description;
                pi.Product = st.Product;

                // cpu
                try
                {
                    var cpu = p.TotalProcessorTime;
                    // The first time an instance is seen, only a baseline is stored and pi.Cpu is
                    // not set for this scan.
                    if (_cpuPrev.TryGetValue(key, out var prev))
                    {
                        // Seconds since the baseline sample, converted from Stopwatch ticks.
                        double dt = (double)(now - prev.ts) / Stopwatch.Frequency;
                        if (dt >= 0.5)
                        {
                            // CPU-time delta as a share of all cores' wall time, clamped to 0–100.
                            // For example, 0.2 s used over 1 s on 4 cores gives 0.2 / (1 × 4) ×
                            // 100 = 5%.
                            pi.Cpu = Math.Clamp((cpu - prev.cpu).TotalSeconds / (dt * cores) * 100.0, 0, 100);
                            _cpuPrev[key] = (cpu, now, pi.Cpu);
                        }
                        else
                        {
                            // The baseline is not advanced here, so the next scan measures over
                            // the full, longer interval.
                            pi.Cpu = prev.last; // keep stable between fast scans
                        }
                    }
                    else _cpuPrev[key] = (cpu, now, 0);
                }
                catch { }

                // service
                if (svcMap.TryGetValue(pi.Pid, out var svcName)) pi.ServiceName = svcName;

                // windows
                if (windowsByPid.TryGetValue(pi.Pid, out var wl)) pi.Windows = wl;

                list.Add(pi);
            }
        }

        // drop stale static/cpu entries
        foreach (var k in _static.Keys.Where(k => !seen.Contains(k)).ToList()) _static.Remove(k);
        foreach (var k in _cpuPrev.Keys.Where(k => !seen.Contains(k)).ToList()) _cpuPrev.Remove(k);
        // Read by ScanAsync's staleness check; priming scans update it too.
        _lastScanTs = now;

        // Priming scans only refresh the caches; ScanAsync discards their null result.
        if (!buildGroups) return null!;
        return new ScanResult { Processes = list, Groups = BuildGroups(list) };
    }

    private List<AppGroup> BuildGroups(List<ProcInfo> list)
    {
        // Startup entries, the pre-game list and the game library are fetched once and shared by
        // every group's classification.
        var (run, startup) = AppServices.Startup.Get();
        var preGame = new HashSet<string>(AppServices.Settings.Data.PreGameList, StringComparer.OrdinalIgnoreCase);
        var games = AppServices.Games;

        var groups = new List<AppGroup>();
        // Groups by lowercased image path; processes without a path fall back to a
        // "name:"-prefixed lowercased process name.
        foreach (var g in list.GroupBy(p => p.Path != null ? p.Path.ToLowerInvariant() : $"name:{p.Name.ToLowerInvariant()}"))
        {
            var procs = g.ToList();
            // The first process supplies the group's exe name, path and file metadata; CPU, RAM
            // and window counts are summed over all members.
            var first = procs[0];
            // Without a path, the exe name is built from the process name, e.g. "notepad" becomes
            // "notepad.exe".
            string exe = first.Path != null ? Path.GetFileName(first.Path) : first.Name + ".exe";
            var ag = new AppGroup
            {
                Key = exe.ToLowerInvariant(),
                ExeName = exe, Path = first.Path,
                Company = first.Company, Description = first.Description, Product = first.Product,
                Processes = procs,
                Cpu = procs.Sum(p => p.Cpu),
                RamBytes = procs.Sum(p => p.WorkingSet),
                WindowCount = procs.Sum(p => p.Windows.Count)
            };
            _classifier.Classify(ag, run, startup, games.IsLibraryGamePath, preGame);
            groups.Add(ag);
        }
        return groups;
    }

    private static string SafeName(Process p)
    {
        // ProcessName can throw once a process has exited; the "pid N" label keeps the entry
        // listable.
        try { return p.ProcessName; } catch { return "pid " + p.Id; }
    }

    private sealed class StaticInfo
    {
        public string? Path;
        public bool AccessDenied, TokenDenied, IsCritical;
        /// <summary>
        /// Stays null when the token could not be opened, so "unknown" is kept separate from "not
        /// elevated".
        /// </summary>
        public bool? Elevated;
        public SecurityIdentifier? Owner;
        public string? Company, Description, Product;
    }

    private sealed record FileMeta(string? Company, string? Description, string? Product);

    /// <summary>
    /// Opens the process with limited-query rights; if that fails, only AccessDenied is set.
    /// Otherwise it reads the image path, critical flag and token owner/elevation, closing both
    /// handles, then takes version metadata from the path cache.
    /// </summary>
    private StaticInfo ReadStatic(int pid)
    {
        var s = new StaticInfo();
        IntPtr h = NativeMethods.OpenProcess(NativeMethods.PROCESS_QUERY_LIMITED_INFORMATION, false, pid);
        if (h == IntPtr.Zero) { s.AccessDenied = true; return s; }
        try
        {
            var sb = new StringBuilder(1024);
            // On input this is the buffer capacity in characters; the call writes back the length
            // actually used.
            uint sz = (uint)sb.Capacity;
            if (NativeMethods.QueryFullProcessImageName(h, 0, sb, ref sz)) s.Path = sb.ToString();
            if (NativeMethods.IsProcessCritical(h, out bool crit)) s.IsCritical = crit;
            if (NativeMethods.OpenProcessToken(h, NativeMethods.TOKEN_QUERY, out IntPtr tok))
            {
                try
                {
                    s.Owner = NativeMethods.GetTokenUser(tok);
                    s.Elevated = NativeMethods.GetTokenElevation(tok);
                }
                finally { NativeMethods.CloseHandle(tok); }
            }
            else s.TokenDenied = true;
        }
        finally { NativeMethods.CloseHandle(h); }

        if (s.Path != null)
        {
            // Version info is cached per path, so processes sharing an executable read the file
            // once; a failed read caches empty metadata and is not retried.
            if (!_fileMeta.TryGetValue(s.Path, out var fm))
            {
                try
                {
                    var vi = FileVersionInfo.GetVersionInfo(s.Path);
                    fm = new FileMeta(vi.CompanyName, vi.FileDescription, vi.ProductName);
                }
                catch { fm = new FileMeta(null, null, null); }
                _fileMeta[s.Path] = fm;
            }
            s.Company = fm.Company; s.Description = fm.Description; s.Product = fm.Product;
        }
        return s;
    }
}
