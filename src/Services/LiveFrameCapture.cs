using System.Diagnostics;
using System.Globalization;
using System.Security.Principal;
using System.Text;
using System.Threading;

namespace Lorvavo.Services;

/// <summary>
/// Merenje frejmova igre uživo: ugrađeni PresentMon prati jedan proces, a svaki frejm
/// najaktivnije swap chain ide u <see cref="Stats"/>. Bez admin prava i bez članstva u grupi
/// Performance Log Users merenje traži UAC, i to samo kad je pozivalac to dozvolio.
/// </summary>
public sealed class LiveFrameCapture : IDisposable
{
    /// <summary>Drugačije od FpsService-ovog "LorvavoFps", da FPS test i overlay ne gase jedan drugog.</summary>
    private const string SessionName = "LorvavoLive";

    // Admin rights and group membership only change at the next logon, so one check is enough.
    private static readonly Lazy<bool> CanCapture = new(() =>
    {
        try
        {
            var p = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return p.IsInRole(WindowsBuiltInRole.Administrator) ||
                   p.IsInRole(new SecurityIdentifier("S-1-5-32-559"));   // Performance Log Users
        }
        catch { return false; }
    });

    public CaptureState State { get; private set; } = CaptureState.Off;
    /// <summary>Replaced only when a different pid starts, so a restart keeps the game's statistics.</summary>
    public FrameStats Stats { get; private set; } = new();
    public string Message { get; private set; } = "";
    public string Runtime { get; private set; } = "";
    public string PresentMode { get; private set; } = "";
    /// <summary>The last pid asked for; kept after a failure so the caller can tell it is the same game.</summary>
    public int Pid { get; private set; }

    private Run? _run;

    /// <summary>Elevated, or a member of Performance Log Users (S-1-5-32-559): PresentMon runs without a prompt.</summary>
    public static bool CanCaptureWithoutPrompt() => CanCapture.Value;

    public void Start(int pid, bool allowUac)
    {
        Stop();
        if (pid != Pid) { Stats = new FrameStats(); Runtime = PresentMode = ""; }
        Pid = pid;

        var elevate = !CanCaptureWithoutPrompt();
        if (elevate && !allowUac)
        {
            Set(CaptureState.NeedsPermission, Loc.T("FPS merenje traži dozvolu (vidi FPS Overlay → Dozvola za merenje)."));
            return;
        }
        try
        {
            var exe = FpsService.EnsureTool();
            var args = $"--process_id {pid} --stop_existing_session --session_name {SessionName} --v1_metrics " +
                       "--no_console_stats --terminate_on_proc_exit --no_track_input --no_track_gpu";
            var run = new Run { Exe = exe, Elevated = elevate };
            if (!elevate)
            {
                var psi = new ProcessStartInfo(exe, args + " --output_stdout")
                {
                    UseShellExecute = false, CreateNoWindow = true,
                    RedirectStandardOutput = true, RedirectStandardError = true,
                };
                run.Process = Process.Start(psi) ?? throw new InvalidOperationException(Loc.T("PresentMon nije pokrenut."));
                // PresentMon writes its errors to stderr; the last one explains a failure.
                run.Process.ErrorDataReceived += (_, e) => { if (!string.IsNullOrWhiteSpace(e.Data)) run.LastError = e.Data.Trim(); };
                run.Process.BeginErrorReadLine();
                run.Reader = new Thread(() => ReadStdout(run)) { IsBackground = true, Name = "PresentMon stdout" };
            }
            else
            {
                // An elevated process cannot hand its stdout to a non-elevated one: it writes a
                // CSV file that is tailed instead.
                run.Csv = Path.Combine(Path.GetTempPath(), $"lorvavo_live_{Guid.NewGuid():N}.csv");
                run.Process = Process.Start(new ProcessStartInfo(exe, args + $" --output_file \"{run.Csv}\"")
                { UseShellExecute = true, Verb = "runas", WindowStyle = ProcessWindowStyle.Hidden })
                    ?? throw new InvalidOperationException(Loc.T("PresentMon nije pokrenut."));
                run.Reader = new Thread(() => TailFile(run)) { IsBackground = true, Name = "PresentMon csv" };
            }
            run.Started = Environment.TickCount64;
            _run = run;
            run.Reader.Start();
            Set(CaptureState.Starting, Loc.T("Čekam frejmove igre…"));
        }
        catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == 1223)
        {
            // 1223: the user declined the UAC prompt.
            Set(CaptureState.NeedsPermission, Loc.T("Admin dozvola nije data — FPS se ne meri."));
        }
        catch (Exception ex) { Set(CaptureState.Failed, Loc.T("Merenje FPS-a nije uspelo: {0}", ex.Message)); }
    }

    /// <summary>
    /// UI thread, every 250 ms: turns what the reader saw into a state. Frames within the last 2 s
    /// mean running; none for 5 s mean no frames; an ended PresentMon means the game closed or a failure.
    /// </summary>
    public void CheckHealth()
    {
        var run = _run;
        if (run is null) return;
        bool exited;
        try { exited = run.Process!.HasExited; } catch { exited = false; }
        if (exited && run.Reader?.IsAlive != true)
        {
            var code = -1;
            try { code = run.Process!.ExitCode; } catch { }
            var error = run.LastError ?? Loc.T("PresentMon (kod {0})", code);
            Stop();
            if (!GameAlive(Pid)) Set(CaptureState.Off, Loc.T("Merenje je završeno (igra je zatvorena)."));
            else Set(CaptureState.Failed, Loc.T("Merenje FPS-a nije uspelo: {0}", error));
            return;
        }
        var now = Environment.TickCount64;
        var last = Interlocked.Read(ref run.LastFrame);
        if (last > 0 && now - last < 2000)
            Set(CaptureState.Running, run.Elevated ? Loc.T("Merenje radi (admin režim).") : Loc.T("Merenje radi."));
        else if (now - Math.Max(last, run.Started) > 5000)
            Set(CaptureState.NoFrames, Loc.T("Nema frejmova od igre. Možda je u meniju/minimizovana ili koristi način prikaza koji PresentMon ne vidi."));
    }

    public void Stop()
    {
        var run = _run;
        _run = null;
        if (run is not null)
        {
            run.Cancel.Cancel();
            var p = run.Process!;
            bool running;
            try { running = !p.HasExited; } catch { running = false; }
            // Ending the trace session lets PresentMon exit by itself and leaves no ETW session
            // behind; that needs the same right as capturing, so only without elevation.
            if (running && !run.Elevated)
            {
                try
                {
                    using var t = Process.Start(new ProcessStartInfo(run.Exe, $"--terminate_existing_session --session_name {SessionName}")
                    { UseShellExecute = false, CreateNoWindow = true });
                    t?.WaitForExit(3000);
                }
                catch { }
            }
            try { if (!p.WaitForExit(running && !run.Elevated ? 2000 : 0)) p.Kill(); } catch { }
            run.Reader?.Join(1000);
            p.Dispose();
            if (run.Csv is not null) try { File.Delete(run.Csv); } catch { }
        }
        State = CaptureState.Off;
    }

    public void Dispose() => Stop();

    private void Set(CaptureState state, string message)
    {
        State = state;
        Message = message;
    }

    private static bool GameAlive(int pid)
    {
        try { using var p = Process.GetProcessById(pid); return !p.HasExited; }
        catch (ArgumentException) { return false; }
        catch { return true; }   // protected process: exists, but can't be queried
    }

    private void ReadStdout(Run run)
    {
        try
        {
            string? line;
            while (!run.Cancel.IsCancellationRequested && (line = run.Process!.StandardOutput.ReadLine()) != null)
                Feed(run, line);
        }
        catch { }
    }

    /// <summary>Follows the CSV the elevated PresentMon writes; a line counts only once its newline is written.</summary>
    private void TailFile(Run run)
    {
        var buf = new char[8192];
        var line = new StringBuilder();
        StreamReader? reader = null;
        try
        {
            while (!run.Cancel.IsCancellationRequested)
            {
                if (reader is null && File.Exists(run.Csv))
                {
                    try { reader = new StreamReader(new FileStream(run.Csv!, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)); }
                    catch (IOException) { }
                }
                var n = reader?.Read(buf, 0, buf.Length) ?? 0;
                if (n == 0)
                {
                    // Read once more after the exit, so the last written lines are not lost.
                    bool exited;
                    try { exited = run.Process!.HasExited; } catch { exited = true; }
                    if (exited && (reader is null || reader.Peek() < 0)) break;
                    Thread.Sleep(100);
                    continue;
                }
                for (int i = 0; i < n; i++)
                {
                    if (buf[i] != '\n') { line.Append(buf[i]); continue; }
                    Feed(run, line.ToString().TrimEnd('\r'));
                    line.Clear();
                }
            }
        }
        catch { }
        finally { reader?.Dispose(); }
    }

    private void Feed(Run run, string line)
    {
        if (run.Cancel.IsCancellationRequested || run.Lines.Parse(line) is not { } f) return;
        Stats.Add(f.Ms);
        Interlocked.Exchange(ref run.LastFrame, Environment.TickCount64);
        if (f.Runtime.Length > 0) Runtime = f.Runtime;
        if (f.PresentMode.Length > 0) PresentMode = f.PresentMode;
    }

    /// <summary>One PresentMon process with its reader.</summary>
    private sealed class Run
    {
        public string Exe = "";
        public Process? Process;
        public Thread? Reader;
        public bool Elevated;
        public string? Csv;
        public volatile string? LastError;
        public long Started, LastFrame;
        public readonly CancellationTokenSource Cancel = new();
        public readonly PresentMonLines Lines = new();
    }
}

/// <summary>
/// Reads PresentMon's CSV output line by line: the header gives the column positions, and each
/// row is returned only when it belongs to the busiest swap chain (the game's own picture;
/// overlays and launchers present on small chains of their own).
/// </summary>
internal sealed class PresentMonLines
{
    private int _ms = -1, _chain = -1, _runtime = -1, _mode = -1, _rows;
    private readonly Dictionary<string, int> _counts = new();
    private string? _main;

    public (double Ms, string Runtime, string PresentMode)? Parse(string line)
    {
        var cols = line.Split(',');
        int Find(string name) => Array.FindIndex(cols, c => c.Trim().Equals(name, StringComparison.OrdinalIgnoreCase));
        var ms = Find("MsBetweenPresents");
        if (ms >= 0)
        {
            // 1.x metrics name the API column Runtime, 2.x PresentRuntime.
            (_ms, _chain, _mode) = (ms, Find("SwapChainAddress"), Find("PresentMode"));
            var runtime = Find("Runtime");
            _runtime = runtime >= 0 ? runtime : Find("PresentRuntime");
            return null;
        }
        if (_ms < 0 || cols.Length <= _ms ||
            !double.TryParse(cols[_ms], NumberStyles.Float, CultureInfo.InvariantCulture, out var frameMs))
            return null;

        // Counts are halved every 500 rows, so a swap chain the game recreates (resolution or
        // fullscreen change) takes over within a few hundred frames.
        var chain = Col(cols, _chain);
        _counts[chain] = _counts.GetValueOrDefault(chain) + 1;
        if (++_rows % 500 == 0)
            foreach (var k in _counts.Keys.ToList()) _counts[k] /= 2;
        if (_main is null || _counts[chain] > _counts.GetValueOrDefault(_main)) _main = chain;
        if (chain != _main) return null;
        return (frameMs, Col(cols, _runtime), Col(cols, _mode));
    }

    private static string Col(string[] cols, int i) => i >= 0 && i < cols.Length ? cols[i].Trim() : "";
}
