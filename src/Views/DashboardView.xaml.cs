/*
 * Shows the dashboard: live CPU, RAM and GPU gauges, a top-ten list of app groups, process counts,
 * a game launcher and the latest boost result. A one-second background DispatcherTimer calls
 * TickAsync while the page is visible. OnShown starts the timer and runs one tick at once, and
 * OnHidden stops it. Each tick samples CPU and memory, samples the GPU on a worker thread when the
 * tick counter is even, and scans processes when the counter is a multiple of three. Flags keep
 * slow async work from piling up across ticks, and boost results arrive through an event posted to
 * the UI thread.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Lorvavo.Models;
using Lorvavo.Services;
using Lorvavo.Windows;

namespace Lorvavo.Views;

public partial class DashboardView : IPageView
{
    private readonly MainWindow _main;
    private readonly DispatcherTimer _timer;
    /// <summary>
    /// Tick counter. Even values also sample the GPU and multiples of three also scan processes; it
    /// is read before the scan check and incremented inside it.
    /// </summary>
    private int _tick;
    /// <summary>
    /// Set while a process scan is awaited, so a tick that fires in the meantime skips scanning
    /// instead of starting a second scan.
    /// </summary>
    private bool _scanning;
    /// <summary>
    /// True only during RefreshGames, so setting ItemsSource and SelectedItem there does not write
    /// the selection back to settings.
    /// </summary>
    private bool _loadingGames;
    private bool _gpuBusy;
    /// <summary>
    /// Bound once as TopList's source and refilled in place on each scan, so the binding never has
    /// to be reset.
    /// </summary>
    private readonly ObservableCollection<AppGroup> _top = new();

    public DashboardView(MainWindow main)
    {
        InitializeComponent();
        Loc.Apply(this);
        _main = main;
        TopList.ItemsSource = _top;

        // Ticks run at Background priority, behind input and rendering. The async handler returns
        // at its first await, so the next tick can start while earlier GPU or scan work is still
        // pending, which is why the busy flags exist.
        _timer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromSeconds(1) };
        _timer.Tick += async (_, _) => await TickAsync();
        SizeChanged += (_, _) => ApplyLayout();

        var mem = SystemMonitor.GetMemory();
        SysInfoText.Text = $"{WindowsGameModeService.CpuName()}  •  {Loc.T("{0} logičkih jezgara", Environment.ProcessorCount)}  •  {mem.TotalGb:0} GB RAM  •  {OsName()}";
        // BoostCompleted may be raised off the UI thread, so BeginInvoke posts ShowLastResult to
        // this view's dispatcher before any controls are touched.
        AppServices.BoostCompleted += r => Dispatcher.BeginInvoke(() => ShowLastResult(r));
    }

    private static string OsName()
    {
        var v = Environment.OSVersion.Version;
        // Windows 11 still reports major version 10, so a build of 22000 or higher tells it apart:
        // 10.0.22631 gives "Windows 11 (build 22631)" and 10.0.19045 gives "Windows 10 (build
        // 19045)".
        return $"{(v.Major == 10 && v.Build >= 22000 ? "Windows 11" : "Windows " + v.Major)} (build {v.Build})";
    }

    public void OnShown()
    {
        RefreshGames();
        _timer.Start();
        // Runs one tick immediately and discards the task, so the gauges fill without waiting a
        // second for the first timer event.
        _ = TickAsync();
    }

    public void OnHidden() => _timer.Stop();

    // Jedna KOLONA ispod 980 px da ništa ne iscuri od prozora.
    private void ApplyLayout()
    {
        // When narrow, the second column shrinks to zero width and the monitor card and right
        // column move to row 1 of column 0, stacking under their neighbours. The 8 px inner
        // gutters are also dropped.
        bool narrow = ActualWidth < 980;
        TopCol1.Width = narrow ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
        Grid.SetColumn(MonitorCard, narrow ? 0 : 1);
        Grid.SetRow(MonitorCard, narrow ? 1 : 0);
        HeroCard.Margin = narrow ? new Thickness(0, 0, 0, 16) : new Thickness(0, 0, 8, 16);
        MonitorCard.Margin = narrow ? new Thickness(0, 0, 0, 16) : new Thickness(8, 0, 0, 16);

        BotCol1.Width = narrow ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
        Grid.SetColumn(RightColumn, narrow ? 0 : 1);
        Grid.SetRow(RightColumn, narrow ? 1 : 0);
        AppsCard.Margin = narrow ? new Thickness(0, 0, 0, 16) : new Thickness(0, 0, 8, 0);
        RightColumn.Margin = narrow ? new Thickness(0) : new Thickness(8, 0, 0, 0);
    }

    private async Task TickAsync()
    {
        double cpu = AppServices.Monitor.SampleCpu();
        var mem = SystemMonitor.GetMemory();
        CpuGauge.Value = cpu;
        CpuGauge.Caption = Loc.T("{0} niti", Environment.ProcessorCount);
        RamGauge.Value = mem.Percent;
        RamGauge.Caption = $"{mem.UsedGb:0.0} / {mem.TotalGb:0} GB";
        Spark.Push(cpu, mem.Percent);

        // The GPU sample runs off the UI thread and may outlast a 1 s tick. The busy flag stops
        // overlapping samples from stacking up; a throwing Sample is logged and the finally block
        // clears the flag, so the process scan below still runs.
        if (_tick % 2 == 0 && !_gpuBusy)
        {
            _gpuBusy = true;
            try
            {
                var gpu = await Task.Run(() => AppServices.Gpu.Sample());
                GpuGauge.Value = gpu.Usage;
                GpuGauge.Caption = !gpu.Available ? Loc.T("nedostupno") : gpu.VramTotal > 0 ? $"VRAM {gpu.VramUsedGb:0.0} / {gpu.VramTotalGb:0} GB" : $"VRAM {gpu.VramUsedGb:0.0} GB";
            }
            catch (Exception ex) { AppServices.Log.Error("Dashboard", "GPU merenje nije uspelo: " + ex.Message); }
            finally { _gpuBusy = false; }
        }

        // The left operand is always evaluated, so the counter increments here on every tick that
        // reaches this line. A scan happens only on multiples of three, when no scan is pending
        // and the main window is not minimized.
        if (_tick++ % 3 != 0 || _scanning || _main.WindowState == WindowState.Minimized) return;
        _scanning = true;
        try
        {
            var scan = await AppServices.Scanner.ScanAsync();
            // Groups containing any process with PID 4 or lower are left out. The rest are ranked
            // by CPU, ties are broken by RAM, and the first ten are kept.
            var top = scan.Groups.Where(g => g.Processes.All(p => p.Pid > 4)).OrderByDescending(g => g.Cpu).ThenByDescending(g => g.RamBytes).Take(10).ToList();
            _top.Clear();
            foreach (var g in top) _top.Add(g);
            TopEmpty.Visibility = _top.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

            ProcCount.Text = scan.TotalProcesses.ToString();
            AppCount.Text = scan.Groups.Count(g => g.HasWindow).ToString();
            ProtectedCount.Text = scan.Groups.Count(g => g.Protection is Protection.Critical or Protection.Protected).ToString();
            AppsUpdated.Text = Loc.T("ažurirano {0}", DateTime.Now.ToString("HH:mm:ss"));
        }
        catch (Exception ex) { AppServices.Log.Error("Dashboard", "Skeniranje procesa nije uspelo: " + ex.Message); }
        finally { _scanning = false; }
    }

    public void RefreshGames()
    {
        _loadingGames = true;
        var games = AppServices.Settings.Data.Games.OrderBy(g => g.Name).ToList();
        GameCombo.ItemsSource = games;
        // If the saved id matches no game, the first game alphabetically is selected, and null if
        // the list is empty.
        GameCombo.SelectedItem = games.FirstOrDefault(g => g.Id == AppServices.Settings.Data.SelectedGameId) ?? games.FirstOrDefault();
        NoGamesText.Visibility = games.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        GameCombo.Visibility = games.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        LaunchButton.IsEnabled = games.Count > 0;
        _loadingGames = false;
    }

    private void GameCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Ignores selection changes raised by RefreshGames and changes that leave nothing
        // selected.
        if (_loadingGames || GameCombo.SelectedItem is not GameEntry g) return;
        AppServices.Settings.Data.SelectedGameId = g.Id;
        AppServices.Settings.Save();
    }

    private void ShowLastResult(BoostResult r)
    {
        LastEmpty.Visibility = Visibility.Collapsed;
        LastGrid.Visibility = Visibility.Visible;
        LastTime.Text = r.Time.ToString("HH:mm:ss");
        // After can be null, and then only the before values are shown, without arrows.
        if (r.After is not null)
        {
            LastCpu.Text = $"{r.Before.Cpu:0}% → {r.After.Cpu:0}%";
            LastRam.Text = $"{r.Before.RamUsedGb:0.0} → {r.After.RamUsedGb:0.0} GB";
        }
        else
        {
            LastCpu.Text = $"{r.Before.Cpu:0}%";
            LastRam.Text = $"{r.Before.RamUsedGb:0.0} GB";
        }
        // A full cancel replaces the counts with a single message. Otherwise, any system actions
        // are appended, joined by semicolons.
        LastSummary.Text = r.CancelledAll
            ? Loc.T("Otkazano — ništa nije promenjeno.")
            : Loc.T("Zatvoreno aplikacija: {0}  •  Nije zatvoreno / problem: {1}", r.Closed, r.Problems) + (r.SystemActions.Count > 0 ? "  •  " + string.Join("; ", r.SystemActions) : "");
    }

    /// <summary>
    /// ShowDialog blocks this handler until the boost window closes, and the window is owned by the
    /// main window.
    /// </summary>
    private void Boost_Click(object sender, RoutedEventArgs e) => new BoostWindow(BoostMode.Boost) { Owner = _main }.ShowDialog();
    private void Clean_Click(object sender, RoutedEventArgs e) => new BoostWindow(BoostMode.Clean) { Owner = _main }.ShowDialog();
    private void GameMode_Click(object sender, RoutedEventArgs e) => _main.NavigateTo("game");

    private void Launch_Click(object sender, RoutedEventArgs e)
    {
        if (GameCombo.SelectedItem is not GameEntry g) return;
        // Launch returns a success flag and a message. The message is shown in the status line and
        // logged as success or error either way.
        var (ok, msg) = GameLibrary.Launch(g);
        LaunchStatus.Text = (ok ? "✓ " + g.Name + ": " : "✗ ") + msg;
        LaunchStatus.Foreground = ok ? UiBrushes.Success : UiBrushes.Danger;
        if (ok) AppServices.Log.Success("Igra", Loc.T("Pokrenuta {0} ({1}).", g.Name, msg));
        else AppServices.Log.Error("Igra", Loc.T("{0}: pokretanje nije uspelo — {1}", g.Name, msg));
    }
}
