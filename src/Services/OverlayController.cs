using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;
using Lorvavo.Controls;
using Lorvavo.Models;
using Lorvavo.Windows;

namespace Lorvavo.Services;

/// <summary>
/// In-game overlay (FPS + GPU + CPU + RAM + ping). Free — every game — and keeps
/// working in the background while the main window is closed.
/// </summary>
public sealed class OverlayController : IDisposable
{
    /// <summary>
    /// Probed once per process on first use; the sensor object is disposed right after reading
    /// availability and source, so the probe holds nothing open.
    /// </summary>
    private static readonly Lazy<(bool Available, string Source)> GpuProbe = new(() =>
    {
        using var v = new GpuVendorSensors();
        return (v.Available, v.Source);
    });

    /// <summary>Does this PC have a readable GPU sensor (temperature / real usage)?</summary>
    public static (bool Available, string Source) GpuSensorInfo => GpuProbe.Value;

    /// <summary>Metrics that are always available.</summary>
    public static readonly MetricId[] FreeMetrics =
    [
        MetricId.CurrentFps
    ];

    private readonly Dispatcher _ui;
    private readonly GameDetector _detector;
    private readonly DispatcherTimer _uiTimer;
    private readonly Timer _sensorTimer;
    /// <summary>
    /// Frame capture, CPU and ping monitors live for the controller's whole life; GPU sensors are
    /// created lazily on the first game start.
    /// </summary>
    private readonly LiveFrameCapture _capture = new();
    private readonly SystemMonitor _cpu = new();
    private readonly PingMonitor _ping = new();

    private OverlayWindow? _window;
    private GpuVendorSensors? _vendor;
    private GpuMonitor? _gpu;
    private SessionRecorder? _recorder;

    private int _tick;
    private bool _userHidden;
    /// <summary>
    /// Reset to zero on every session start; the UI tick stops retrying after 5.
    /// </summary>
    private int _restarts;               // capture restart attempts for the current session
    private int _sampling;               // re-entrancy guard for the sample tick
    private int _sensorError;            // log a sensor failure once, not every second
    private int _recordError;
    /// <summary>
    /// Null when nothing was auto-applied; otherwise the profile and name that were active before
    /// the game, where a null profile means nothing was applied and closing the game resets.
    /// </summary>
    private (ColorValues? Profile, string Name)? _colorBeforeGame; // auto-applied per-game color, restored when the game closes

    private static bool ReportsOn => Features.GameReports && AppServices.Settings.Data.SessionReports;

    /// <summary>A session report is ready to show.</summary>
    public event Action<SessionReport>? ReportReady;

    // --- state visible to the Home page / tray ---
    public GameSession? Session => _detector.Current;
    public OverlaySnapshot Latest { get; private set; } = new();
    public LiveFrameCapture Capture => _capture;

    public event Action? Updated;
    public event Action? StateChanged;
    public event Action? GamesChanged;
    public event Action<GameSession>? GameStarted;
    public event Action<GameSession>? GameEnded;

    private static OverlaySettings S => AppServices.Settings.Data.Overlay;

    public OverlayController(Dispatcher ui)
    {
        _ui = ui;
        // Detector events are marshalled onto the UI dispatcher, so session handlers run on the UI
        // thread alongside the DispatcherTimer.
        _detector = new GameDetector(new DispatcherSynchronizationContext(ui));
        _detector.SessionStarted += OnSessionStarted;
        _detector.SessionEnded += OnSessionEnded;
        _detector.ForegroundChanged += _ => UpdateVisibility();
        _detector.GamesChanged += () => GamesChanged?.Invoke();

        // Four ticks per second; every other counter in UiTick is expressed in these 250 ms ticks.
        _uiTimer = new DispatcherTimer(DispatcherPriority.Background, ui) { Interval = TimeSpan.FromMilliseconds(250) };
        _uiTimer.Tick += (_, _) => UiTick();

        // Created stopped; it only runs between a session start and end, at 1 Hz.
        _sensorTimer = new Timer(_ => SampleSensors(), null, Timeout.Infinite, Timeout.Infinite);
    }

    // -------------------------------------------------------- lifecycle

    /// <summary>Re-reads settings after the user saves something.</summary>
    public void Refresh()
    {
        // The detector must run if anything reacts to games: the overlay, reports, auto boost, or
        // a Pro per-game color profile that some game actually has.
        if (S.Enabled || ReportsOn || AppServices.Settings.Data.AutoBoost ||
            (AppServices.IsPro && AppServices.Settings.Data.Color.AutoApplyPerGame &&
             S.Games.Any(g => g.ColorProfile is not null)))
            _detector.Start();
        else
            _detector.Stop();

        if (Session is not null)
        {
            // If the game was skipped because both toggles were off, turn capture on now the
            // user has just enabled something that needs it.
            if (WantCapture(Session) && _capture.State == CaptureState.Off)
                StartCapture(allowUac: false);
            // Capture is stopped only when neither the overlay nor reports need it.
            if (!S.Enabled && !ReportsOn) _capture.Stop();
        }

        RebuildWindow();
        UpdateVisibility();
        StateChanged?.Invoke();
    }

    public bool DetectorRunning => _detector.Running;

    private void OnSessionStarted(GameSession s)
    {
        AppServices.Log.Info("Overlay", Loc.T("Igra je pokrenuta: {0} ({1}).", s.Name, s.ExeName));
        _vendor ??= new GpuVendorSensors();
        _gpu ??= new GpuMonitor();
        // First sample immediately, so the overlay has sensor values before the first second
        // passes.
        _sensorTimer.Change(0, 1000);
        _uiTimer.Start();
        if (WantCapture(s)) StartCapture(allowUac: false);
        // A recorder exists only while reports are on; a null recorder is what makes FinishReport
        // a no-op.
        if (ReportsOn) _recorder = new SessionRecorder(s);
        _restarts = 0;
        _userHidden = false;
        _sensorError = _recordError = 0;
        AppServices.Log.Info(Loc.T("Izveštaj igre"), ReportsOn
            ? Loc.T("Snimanje sesije je počelo.")
            : Loc.T("Izveštaji su isključeni — sesija se ne snima."));
        ApplyGameColor(s);
        GameStarted?.Invoke(s);
        RebuildWindow();
        UpdateVisibility();
        StateChanged?.Invoke();
    }

  // ----- tests (no real windows available) -----

    /// <summary>Drive the session path without a real window. Test use only.</summary>
    internal void TestSessionStart(GameSession s) => OnSessionStarted(s);
    internal void TestSessionEnd(GameSession s) => OnSessionEnded(s);
    internal int TestSamples => _recorder?.Count ?? -1;

    private void OnSessionEnded(GameSession s)
    {
        // Snapshot is taken before capture stops, so the final statistics still include the last
        // frames.
        var snap = _capture.Stats.Snapshot();
        if (snap.Frames > 0)
            AppServices.Log.Info("Overlay", Loc.T("Igra zatvorena: {0}. Prosek {1:0} FPS, 1% low {2}, frejmova {3}, štucanja {4}.",
                s.Name, snap.AvgFps ?? 0, snap.Low1 is { } l ? $"{l:0}" : "N/A", snap.Frames, snap.Stutters));
        else
            AppServices.Log.Info("Overlay", Loc.T("Igra zatvorena: {0}.", s.Name));

        // FinishReport clears the recorder first, so a later Dispose will not save the same
        // session again.
        FinishReport(snap);

        _capture.Stop();
        _ping.Stop();
        _sensorTimer.Change(Timeout.Infinite, Timeout.Infinite);
        _uiTimer.Stop();
        _window?.Hide();

        RestoreGameColor();
        GameEnded?.Invoke(s);
        // An empty snapshot so the Home page stops showing the last game's numbers.
        Latest = new OverlaySnapshot();
        Updated?.Invoke();
        StateChanged?.Invoke();
    }

    /// <summary>Sampling supports both the overlay and post-game reports.</summary>
    private static bool WantCapture(GameSession s) => S.Enabled && (s.Rule?.OverlayEnabled ?? true) || ReportsOn;

    /// <summary>Seals the recording and stores it. Callers must ensure it runs once per session.</summary>
    private void FinishReport(FrameSnapshot final)
    {
        // The field is cleared before anything can throw, making this method run at most once per
        // recording.
        var rec = _recorder;
        _recorder = null;
        if (rec is null) return;
        try
        {
            var report = rec.Finish(final);
            // A null report means the session was too short to be worth storing.
            if (report is null)
            {
                AppServices.Log.Info(Loc.T("Izveštaj igre"), Loc.T("Sesija je kraća od minuta ({0} s) — izveštaj se ne pravi.", rec.Count));
                return;
            }
            SessionStore.Save(report);
            AppServices.Log.Info(Loc.T("Izveštaj igre"), report.Game + ": " + report.Headline);
            ReportReady?.Invoke(report);
        }
        catch (Exception ex) { AppServices.Log.Warn(Loc.T("Izveštaj igre"), ex.Message); }
    }

    private void StartCapture(bool allowUac)
    {
        var s = Session;
        if (s is null) return;

        // No FPS metrics selected => no need to start frame capture. Sensors still work.
        if (!Layout().Metrics.Any(m => m is >= MetricId.CurrentFps and <= MetricId.Stutter))
        {
            if (!ReportsOn) return;
            // A report still has to measure frames, or every session is a blank report.
        }

        _capture.Start(s.Pid, allowUac);
        if (_capture.State == CaptureState.NeedsPermission)
            AppServices.Log.Warn("Overlay", _capture.Message);
    }

    /// <summary>User clicked "Retry" — may trigger the UAC prompt this time.</summary>
    public void StartCaptureWithPrompt()
    {
        if (Session is null) return;
        StartCapture(allowUac: true);
        StateChanged?.Invoke();
    }

    /// <summary>
    /// The layout in force right now: the free set, the session rule's saved
    /// layout, or the global one. Free users never get to compose one.
    /// </summary>
    public OverlayLayout Layout()
    {
        // Free users always get the fixed free set, keeping only their saved position.
        if (!AppServices.IsPro)
            return new OverlayLayout { Name = "Free", Metrics = [.. FreeMetrics], Position = S.Layout.Position };

        var saved = Session?.Rule?.LayoutName;
        if (saved is not null)
        {
            var found = S.SavedLayouts.FirstOrDefault(l => l.Name == saved);
            // A rule pointing at a deleted layout falls back to the global layout.
            if (found is not null) return found;
        }
        return S.Layout;
    }

    /// <summary>
    /// Pro just ended. Color Settings was, by definition, just turned off — and a
    /// full gamut mapping must not stay on with nobody to manage it.
    /// </summary>
    public void LicenseChanged()
    {
        if (!AppServices.IsPro)
        {
            // Color applied under Pro is reset and the saved pre-game color forgotten, so nothing
            // restores a Pro profile later.
            if (AppServices.Color.Applied is not null)
                AppServices.Color.Reset(Loc.T("Color Settings je deo Lorvavo Pro"));
            _colorBeforeGame = null;
        }
        Refresh();
        LayoutChanged();
    }

    private void UpdatePing()
    {
        // Ping runs for the overlay only when the Ping metric is shown and NetBoost is enabled,
        // and always while reports are on.
        var want = Session is not null &&
                   (S.Enabled &&
                    (Session.Rule?.OverlayEnabled ?? true) &&
                    Layout().Metrics.Contains(MetricId.Ping) &&
                    Features.NetBoost || ReportsOn);
        if (want) _ping.Start();
        else _ping.Stop();
    }

    private void RebuildWindow()
    {
        UpdatePing();

        // No game or overlay disabled means the window is hidden, not destroyed, so it can be
        // reused.
        if (Session is null || !S.Enabled) { _window?.Hide(); return; }
        _window ??= new OverlayWindow();
        _window.Build(Layout(), S.ShowGraph);
        _window.UpdateData(Latest);
    }

    public void LayoutChanged()
    {
        if (Session is not null && WantCapture(Session) && _capture.State == CaptureState.Off)
            StartCapture(allowUac: false);
        RebuildWindow();
        UpdateVisibility();
    }

    private void UpdateVisibility()
    {
        var visible = Session is not null && S.Enabled && !_userHidden &&
                      (Session.Rule?.OverlayEnabled ?? true) &&
                      (!S.HideWhenNotForeground || _detector.GameInForeground);
        if (visible)
        {
            _window ??= new OverlayWindow();
            // Rebuilding only when hidden avoids flicker on a visible overlay.
            if (!_window.IsVisible) _window.Build(Layout(), S.ShowGraph);
            _window.ShowOver(Session!.Window);
        }
        else
        {
            _window?.Hide();
        }
    }

    /// <summary>Hotkey: show/hide just for this game session.</summary>
    public void ToggleHidden()
    {
        _userHidden = !_userHidden;
        AppServices.Log.Info("Overlay", _userHidden ? Loc.T("Overlay sakriven prečicom.") : Loc.T("Overlay prikazan prečicom."));
        UpdateVisibility();
        StateChanged?.Invoke();
    }

    public bool UserHidden => _userHidden;

    // -------------------------------------------------------- tick

    private void UiTick()
    {
        _tick++;
        _capture.CheckHealth();

        // PIDs get reused, so a finished helper process must not keep answering for this game.
        var want = _tick % 40 == 0 && Session is { } cur && WantCapture(cur) && _capture.Pid == cur.Pid;
        if (want && (_capture.State == CaptureState.Off || _capture.State == CaptureState.Failed) && _restarts < 5)
        {
            _restarts++;
            AppServices.Log.Warn("Overlay", Loc.T("Merenje FPS-a se prekinulo dok igra radi — ponovo pokrećem ({0}/5).", _restarts));
            StartCapture(allowUac: false);
        }

        var sensors = _sensors;
        // Even ticks, so 500 ms.
        var slow = _tick % 2 == 0;

        // Reading the counter is the only heavy part; do it every tick so the low-FPS
        // buckets stay complete, but only push the result to the UI twice a second.
        var fresh = _capture.Stats.Snapshot();
        var snap = new OverlaySnapshot
        {
            Frames = fresh.Frames > 0 ? fresh : null,
            Capture = _capture.State,
            CaptureMessage = _capture.Message,
            Runtime = _capture.Runtime,
            PresentMode = _capture.PresentMode,

            GpuUsage = sensors.GpuUsage,
            GpuTemp = sensors.GpuTemp,
            GpuClock = sensors.GpuClock,
            VramUsedGb = sensors.VramUsedGb,
            VramTotalGb = sensors.VramTotalGb,

            CpuUsage = sensors.Cpu,
            RamUsedGb = sensors.RamUsedGb,
            RamTotalGb = sensors.RamTotalGb,

            Resolution = sensors.Resolution,
            GpuName = HardwareInfo.GpuName,
            CpuName = HardwareInfo.CpuName,
        };
        snap.PingMs = _ping.Running ? _ping.LastMs : null;          // no matching metric -> nothing to sample
        snap.PingLost = _ping.RecentLost;
        Latest = snap;

        // With the graph on, the window gets all four updates per second so the graph stays
        // smooth.
        if (_window?.IsVisible == true && (slow || S.ShowGraph))
            _window.UpdateData(Latest);
        if (slow) Updated?.Invoke();

        // Every 8 ticks, 2 s, to regain topmost if the game took it.
        if (_tick % 8 == 0) _window?.KeepOnTop();
    }

    // -------------------------------------------------------- sensors (1 Hz)

    private void SampleSensors()
    {
        // The threading timer can fire again while a slow sample is still running; overlapping
        // calls are dropped instead of queued.
        if (Interlocked.Exchange(ref _sampling, 1) == 1) return;
        try { SampleSensorsCore(); }
        finally { Volatile.Write(ref _sampling, 0); }
    }

    private void SampleSensorsCore()
    {
        GameSession? s;
        try
        {
            s = Session;
            var mem = SystemMonitor.GetMemory();
            var gpu = _gpu?.Sample();
            var vendor = _vendor?.Sample() ?? default;

            // Published as one new object and read through a volatile field, so the UI tick never
            // sees a half-filled set of values.
            _sensors = new SensorValues
            {
                Cpu = _cpu.SampleCpu(),
                RamUsedGb = mem.UsedGb,
                RamTotalGb = mem.TotalGb,
                GpuUsage = gpu is { Available: true } ? gpu.Value.Usage : null,
                VramUsedGb = gpu is { Available: true, VramUsed: > 0 } g ? g.VramUsedGb : null,
                VramTotalGb = gpu is { VramTotal: > 0 } t ? t.VramTotalGb : null,
                GpuTemp = vendor.TempC,
                GpuClock = vendor.ClockMhz,
                Resolution = s is null ? null : ClientResolution(s.Window)
            };
        }
        catch (Exception ex) { LogOnce(ref _sensorError, Loc.T("Senzori: {0}", ex.Message)); }

        // Observability must never take down the sampling it observes.
        try
        {
            // Runs even when the sensor read failed, reusing the previous sensor values.
            if (_recorder is { } rec)
            {
                var mem = SystemMonitor.GetMemory();
                // Takes and resets the last second's frame counters, so each sample covers about
                // one second.
                var seconds = _capture.Stats.TakeSecond();
                var sensors = _sensors;
                rec.Add(new SessionSample
                {
                    Frames = seconds.Frames,
                    Fps = seconds.Fps is { } f ? Math.Round(f, 1) : null,
                    MaxFrameMs = Math.Round(seconds.MaxMs, 1),
                    Stutters = seconds.Stutters,
                    Cpu = sensors.Cpu is { } c ? Math.Round(c, 1) : null,
                    Gpu = sensors.GpuUsage is { } g ? Math.Round(g, 1) : null,
                    GpuTemp = sensors.GpuTemp,
                    VramPct = sensors.VramUsedGb is { } vu && sensors.VramTotalGb is { } vt && vt > 0
                        ? Math.Round(100.0 * vu / vt, 1) : null,
                    RamPct = Math.Round(mem.Percent, 1),
                    PingMs = _ping.Running ? _ping.LastMs : null,
                    PingLost = _ping.Running && _ping.LastLost
                });
            }
        }
        catch (Exception ex) { LogOnce(ref _recordError, Loc.T("Snimanje izveštaja: {0}", ex.Message)); }
    }

    private static void LogOnce(ref int flag, string msg)
    {
        // Only the first failure per session is logged; the flag is reset at session start.
        if (Interlocked.Exchange(ref flag, 1) == 0)
            AppServices.Log.Warn(Loc.T("Izveštaj igre"), msg);
    }

    /// <summary>Rendered area of the game, e.g. "1920 × 1080".</summary>
    private static string? ClientResolution(nint hwnd)
    {
        // A minimized window has no meaningful client area.
        if (hwnd == 0 || IsIconic(hwnd)) return null;
        if (!GetClientRect(hwnd, out var r)) return null;
        var w = r.Right - r.Left;
        var h = r.Bottom - r.Top;
        return w <= 0 || h <= 0 ? null : $"{w} × {h}";
    }

    [DllImport("user32.dll")] private static extern bool GetClientRect(nint h, out RECT r);
    [DllImport("user32.dll")] private static extern bool IsIconic(nint h);
    private struct RECT { public int Left, Top, Right, Bottom; }

    private sealed record SensorValues
    {
        public double? GpuUsage, GpuTemp, GpuClock, VramUsedGb, VramTotalGb;
        public double? Cpu, RamUsedGb, RamTotalGb;
        public string? Resolution;
    }
    private volatile SensorValues _sensors = new();

    // -------------------------------------------------------- color profiles

    /// <summary>
    /// Applies the profile of the game that just started. Profiles with no active
    /// component are skipped rather than wiping the user's current settings.
    /// </summary>
    private void ApplyGameColor(GameSession s)
    {
        var cs = AppServices.Settings.Data.Color;
        var profile = s.Rule?.ColorProfile;
        // Auto-apply needs the setting, a profile on this game's rule, and Pro.
        if (!cs.AutoApplyPerGame || profile is null || !AppServices.IsPro)
            return;

        var values = ResolveColorProfile(profile);
        if (values is null) return;

        var tuning = AppServices.Color;
        // Current state is cloned before applying, so the restore is not altered by the game's
        // profile.
        _colorBeforeGame = (tuning.Applied?.Clone(), tuning.AppliedName);
        var (_, message) = tuning.Apply(values, profile);
        AppServices.Log.Info(Loc.T("Color Settings"), Loc.T("Profil boja za {0}: {1}", s.Name, message));
    }

    private void RestoreGameColor()
    {
        if (_colorBeforeGame is not { } before) return;
        var (prev, name) = before;
        _colorBeforeGame = null;

        if (prev is not null)
            AppServices.Color.Apply(prev, name ?? "Custom");
        else
            AppServices.Color.Reset(Loc.T("igra je zatvorena"));
    }

    /// <summary>Built-in preset, user-saved profile, or — for "Custom" — the live Custom block.</summary>
    public static ColorValues? ResolveColorProfile(string name)
    {
        var cs = AppServices.Settings.Data.Color;
        // "Custom" means the live Custom block, not a saved profile with that name.
        if (name == "Custom") return cs.Custom.Clone();

        // Built-in presets take precedence over user profiles that share the name.
        var values = ColorPresets.Get(name)?.Clone();
        if (values is null)
        {
            var saved = cs.SavedProfiles.FirstOrDefault(p => p.Name == name);
            if (saved is null) return null;
            values = saved.Values.Clone();
        }
        return values;
    }

    public void Dispose()
    {
        // Saves a report for a game still running when the app closes.
        if (_recorder is not null)
            FinishReport(_capture.Stats.Snapshot());
        _detector.Stop();
        _capture.Dispose();
        _ping.Dispose();
        using (var done = new ManualResetEvent(false))
        {
            // Waits up to 2 s for a sample in progress to finish before the GPU sensors it uses
            // are disposed.
            if (_sensorTimer.Dispose(done))
                done.WaitOne(TimeSpan.FromSeconds(2));
        }
        _uiTimer.Stop();
        _window?.Close();
        _vendor?.Dispose();
        _gpu?.Dispose();
    }
}
