using System.Diagnostics;
using System.Text;
using System.Windows.Threading;

namespace Lorvavo.Services;

/// <summary>
/// Samoprovera bez prozora (App: --selftest FAJL). Svaka provera upisuje red PASS/FAIL u
/// izlazni fajl, a poslednji red je ukupan rezultat.
/// </summary>
public static class SelfTest
{
    /// <summary>The program's own checks; with --cleantest DIR also TempCleaner on DIR.</summary>
    public static async Task RunAsync(string outPath, string? cleanDir)
    {
        var r = new Results();
        r.Check("translations", () =>
        {
            var bad = Loc.BadTranslations();
            return (bad.Count == 0, bad.Count == 0 ? "ok" : string.Join(" | ", bad));
        });
        await r.CheckAsync("process scan", async () =>
        {
            var scan = await AppServices.Scanner.ScanAsync();
            return (scan.TotalProcesses > 0, $"{scan.TotalProcesses} procesa, {scan.Groups.Count} grupa");
        });
        await r.CheckAsync("system check", async () =>
        {
            var list = await Task.Run(SystemCheck.Run);
            return (list.Count > 0, $"{list.Count} stavki, problema {list.Count(c => c.Status == CheckStatus.Problem)}");
        });
        if (cleanDir is not null)
            r.Check("temp cleaner", () =>
            {
                var loc = new TempLocation { Name = "selftest", Path = cleanDir };
                TempCleaner.Scan([loc]);
                var found = loc.Files;
                var res = TempCleaner.Clean([loc]);
                return (loc.Note.Length == 0, $"{cleanDir}: staro {found}, obrisano {res.Deleted} ({res.FreedBytes} B), preskočeno {res.Skipped} {loc.Note}");
            });
        r.Write(outPath);
    }

    /// <summary>
    /// A game session without a real game: start, a minute of 1 Hz samples, end, then the report
    /// must be in SessionStore. The report it made is deleted again.
    /// </summary>
    public static async Task SessionPipelineAsync(string outPath)
    {
        var r = new Results();
        var settings = AppServices.Settings.Data;
        var reportsWere = settings.SessionReports;
        settings.SessionReports = true;
        var ctl = new OverlayController(Dispatcher.CurrentDispatcher);
        SessionReport? ready = null;
        ctl.ReportReady += rep => ready = rep;
        var s = new GameSession { Pid = Environment.ProcessId, Name = "Lorvavo SelfTest", ExeName = "Lorvavo.exe", ExePath = Environment.ProcessPath ?? "" };
        try
        {
            ctl.TestSessionStart(s);
            r.Check("session start", () => (ctl.TestSamples >= 0, "recorder " + (ctl.TestSamples >= 0 ? "radi" : "nije napravljen")));
            // The recorder makes a report only from 60 samples on.
            var watch = Stopwatch.StartNew();
            while (ctl.TestSamples is >= 0 and < 62 && watch.Elapsed < TimeSpan.FromSeconds(120))
                await Task.Delay(500);
            var samples = ctl.TestSamples;
            r.Check("samples", () => (samples >= 62, $"{samples} uzoraka za {watch.Elapsed.TotalSeconds:0} s"));
            ctl.TestSessionEnd(s);
            r.Check("report", () => (ready is not null, ready is null ? "nije napravljen" : $"{ready.Headline} ({ready.DurationSec} s, CPU {ready.AvgCpu}%)"));
            if (ready is { } made)
            {
                r.Check("store", () => (SessionStore.Load().Any(x => x.Id == made.Id), "sačuvan i učitan"));
                SessionStore.Delete(made);
                r.Check("delete", () => (SessionStore.Load().All(x => x.Id != made.Id), "obrisan"));
            }
        }
        finally
        {
            ctl.Dispose();
            settings.SessionReports = reportsWere;
        }
        r.Write(outPath);
    }

    /// <summary>Live capture on a running process (pid or exe name) for ten seconds.</summary>
    public static async Task LiveCaptureAsync(string outPath, string target)
    {
        var r = new Results();
        var pid = int.TryParse(target, out var n) ? n
            : Process.GetProcessesByName(Path.GetFileNameWithoutExtension(target)).Select(p => p.Id).FirstOrDefault();
        r.Check("target", () => (pid > 0, pid > 0 ? $"{target} → PID {pid}" : $"{target} nije pokrenut"));
        if (pid > 0)
        {
            using var cap = new LiveFrameCapture();
            var states = new List<CaptureState>();
            // No UAC prompt: the self-test runs without any window.
            cap.Start(pid, allowUac: false);
            states.Add(cap.State);
            for (int i = 0; i < 40 && cap.State is CaptureState.Starting or CaptureState.Running or CaptureState.NoFrames; i++)
            {
                await Task.Delay(250);
                cap.CheckHealth();
                if (states[^1] != cap.State) states.Add(cap.State);
            }
            var f = cap.Stats.Snapshot();
            r.Check("capture", () => (cap.State == CaptureState.Running && f.Frames > 0,
                $"{string.Join(" → ", states)}; {cap.Message}; frejmova {f.Frames}, prosek {f.AvgFps:0.0} FPS, {cap.Runtime}, {cap.PresentMode}"));
        }
        r.Write(outPath);
    }

    private sealed class Results
    {
        private readonly StringBuilder _text = new();
        private bool _failed;

        public void Check(string name, Func<(bool Ok, string Detail)> check)
        {
            try { var (ok, detail) = check(); Add(name, ok, detail); }
            catch (Exception ex) { Add(name, false, ex.GetType().Name + ": " + ex.Message); }
        }

        public async Task CheckAsync(string name, Func<Task<(bool Ok, string Detail)>> check)
        {
            try { var (ok, detail) = await check(); Add(name, ok, detail); }
            catch (Exception ex) { Add(name, false, ex.GetType().Name + ": " + ex.Message); }
        }

        private void Add(string name, bool ok, string detail)
        {
            _failed |= !ok;
            _text.AppendLine($"{(ok ? "PASS" : "FAIL")} {name}: {detail}");
        }

        public void Write(string path) => File.WriteAllText(path, _text + (_failed ? "SELFTEST FAIL" : "SELFTEST PASS") + Environment.NewLine);
    }
}
