/*
 * Code-behind for a WPF page that measures a running game's frame rate, keeps a persisted history
 * of results and compares before and after runs. RefreshTargetsAsync fills the target combo from a
 * process scan. Measure_Click hands the selected target to FpsService, then appends the result to
 * _history, saves it and calls ShowHistory. ShowHistory rebuilds the list and comparison panel and
 * also sets the _shareBefore/_shareAfter pair that Share_Click reads. _measuring and the disabled
 * button keep one measurement at a time.
 */
using System.IO;
using System.Media;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using Lorvavo.Models;
using Lorvavo.Services;
using Lorvavo.Windows;

namespace Lorvavo.Views;

public partial class FpsView : UserControl, IPageView
{
    private bool _measuring;
    /// <summary>
    /// History is loaded once when the view is built; new results go at the end, and the whole list
    /// is saved after each change.
    /// </summary>
    private List<FpsResult> _history = FpsService.LoadHistory();
    /// <summary>
    /// Set only by ShowHistory; _shareBefore is null whenever no matching before/after pair exists.
    /// </summary>
    private FpsResult? _shareBefore, _shareAfter;

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(nint h);

    public FpsView()
    {
        InitializeComponent();
        Loc.Apply(this);
        // Below 900 px the right column collapses to zero width and CompareCard moves under
        // SetupCard in column 0, row 1, dropping the 8 px inner gutters. At a width of 850 the
        // narrow layout applies.
        SizeChanged += (_, _) =>
        {
            bool narrow = ActualWidth < 900;
            RightCol.Width = narrow ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
            Grid.SetColumn(CompareCard, narrow ? 0 : 1);
            Grid.SetRow(CompareCard, narrow ? 1 : 0);
            SetupCard.Margin = narrow ? new Thickness(0, 0, 0, 16) : new Thickness(0, 0, 8, 16);
            CompareCard.Margin = narrow ? new Thickness(0, 0, 0, 16) : new Thickness(8, 0, 0, 16);
        };
        ShowHistory();
    }

    /// <summary>
    /// Re-scans every time the page is shown, so the list reflects whatever is running at that
    /// moment.
    /// </summary>
    public async void OnShown() => await RefreshTargetsAsync();
    public void OnHidden()
    {
    }

    /// <summary>
    /// Configured games found running come first, with a window handle of 0 when the process has no
    /// windows. Windowed app groups other than Protected follow, active games first and then by
    /// RAM, descending.
    /// </summary>
    private async Task RefreshTargetsAsync()
    {
        var scan = await AppServices.Scanner.ScanAsync();
        var targets = new List<FpsTarget>();
        foreach (var g in AppServices.Settings.Data.Games)
        {
            var p = GameLibrary.FindRunning(g, scan.Processes);
            if (p != null)
                targets.Add(new FpsTarget
                {
                    Title = $"🎮 {g.Name}  ({Path.GetFileName(p.Path)})",
                    Name = g.Name,
                    Pid = p.Pid,
                    Window = p.Windows.Count > 0 ? p.Windows[0].Handle : 0
                });
        }

        foreach (var ag in scan.Groups.Where(a => a.HasWindow && a.Category != AppCategory.Protected)
                                      .OrderByDescending(a => a.Category == AppCategory.ActiveGame)
                                      .ThenByDescending(a => a.RamBytes))
        {
            // Within a group, the windowed process with the largest working set stands for the
            // whole group.
            var proc = ag.Processes.Where(p => p.Windows.Count > 0).OrderByDescending(p => p.WorkingSet)
                           .First();
            // A configured game already listed above would otherwise appear a second time under
            // its group name.
            if (targets.Any(t => t.Pid == proc.Pid)) continue;
            targets.Add(new FpsTarget
            {
                Title = ag.DisplayName,
                Name = ag.DisplayName,
                Pid = proc.Pid,
                Window = proc.Windows[0].Handle
            });
        }

        // The previous selection is kept by Pid across refreshes. If that process is gone, the
        // first target is selected, or none when the list is empty.
        var prevPid = (TargetCombo.SelectedItem as FpsTarget)?.Pid;
        TargetCombo.ItemsSource = targets;
        TargetCombo.SelectedItem = targets.FirstOrDefault(t => t.Pid == prevPid) ?? targets.FirstOrDefault();
    }

    private async void Refresh_Click(object sender, RoutedEventArgs e) => await RefreshTargetsAsync();

    /// <summary>
    /// Returns the Tag of the checked radio button, or "" when none is checked or its Tag is not a
    /// string.
    /// </summary>
    private static string Checked(Panel panel)
        => (panel.Children.OfType<RadioButton>().FirstOrDefault(r => r.IsChecked == true)?.Tag as string)
           ?? "";

    private async void Measure_Click(object sender, RoutedEventArgs e)
    {
        if (_measuring) return;
        if (TargetCombo.SelectedItem is not FpsTarget t)
        {
            MessageDialog.Show(Window.GetWindow(this), Loc.T("Nema izabrane igre"),
                Loc.T("Pokreni igru, klikni osveži i izaberi je sa liste."), Loc.T("U redu"));
            return;
        }
        // A missing or non-numeric duration Tag falls back to 20 seconds.
        int seconds = int.TryParse(Checked(DurationPanel), out var sd) ? sd : 20;
        var label = Checked(LabelPanel);

        _measuring = true;
        MeasureButton.IsEnabled = false;
        StatusText.Text = Loc.T("Čekam admin dozvolu (UAC)…");
        AppServices.Log.Info(Loc.T("FPS test"), Loc.T("Merenje: {0} (PID {1}), {2} s.", t.Name, t.Pid, seconds));

        try
        {
            // The callback updates the status with the same 5 that is passed as the delay. It then
            // brings the game window to the front so the game keeps focus during the run; targets
            // without a handle skip that step.
            var r = await FpsService.MeasureAsync(t.Pid, t.Name, label, seconds, 5, () =>
            {
                StatusText.Text = Loc.T("Merenje počinje za {0} s i traje {1} s — igraj normalno…", 5, seconds);
                if (t.Window != 0) SetForegroundWindow(t.Window);
            });
            _history.Add(r);
            FpsService.SaveHistory(_history);
            ShowHistory();
            StatusText.Text = Loc.T("Gotovo: prosečno {0:0} FPS, 1% low {1:0} FPS ({2} frejmova).",
                r.AvgFps, r.Low1, r.Frames);
            AppServices.Log.Success(Loc.T("FPS test"), $"{t.Name} [{r.LabelText}]: {StatusText.Text}");
            SystemSounds.Asterisk.Play();
        }
        catch (OperationCanceledException oc)
        {
            StatusText.Text = oc.Message;
        }
        catch (Exception ex)
        {
            StatusText.Text = Loc.T("Merenje nije uspelo: {0}", ex.Message);
            AppServices.Log.Error(Loc.T("FPS test"), StatusText.Text);
            SystemSounds.Hand.Play();
        }
        finally
        {
            // Runs on success, cancel and failure alike, so the button always comes back.
            _measuring = false;
            MeasureButton.IsEnabled = true;
        }
    }

    private void ShowHistory()
    {
        // Reversed so the newest result is first; every FirstOrDefault below therefore picks the
        // most recent match.
        var rows = _history.AsEnumerable().Reverse().ToList();
        HistoryList.ItemsSource = rows;
        HistoryEmpty.Visibility = rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

        // Upoređivanje: poslednji "Posle" naspram odgovarajućeg "Pre" za istu igru
        var lastAfter = rows.FirstOrDefault(r => r.Label == "Posle");
        // The before run is the newest "Pre" for the same game anywhere in history, whether it was
        // taken before or after that "Posle".
        var before = lastAfter == null ? null
            : rows.FirstOrDefault(r => r.Label == "Pre" && r.Game == lastAfter.Game);
        bool show = lastAfter != null && before != null;
        CompareEmpty.Visibility = show ? Visibility.Collapsed : Visibility.Visible;
        CompareGrid.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        CompareGame.Text = show ? lastAfter!.Game : "";
        _shareBefore = show ? before : null;
        // Without a pair, sharing falls back to the latest result on its own.
        _shareAfter = show ? lastAfter : rows.FirstOrDefault();
        FpsShareButton.Visibility = _shareAfter != null && Features.ShareCards ? Visibility.Visible
            : Visibility.Collapsed;
        if (!show) return;

        CmpAvg.Text = $"{before!.AvgFps:0} → {lastAfter!.AvgFps:0}";
        CmpLow.Text = $"{before.Low1:0} → {lastAfter.Low1:0}";
        SetDelta(CmpAvgDelta, before.AvgFps, lastAfter.AvgFps);
        SetDelta(CmpLowDelta, before.Low1, lastAfter.Low1);
    }

    /// <summary>
    /// Change is a percentage of the before value, and a before of 0 yields 0. For example, 60 → 66
    /// gives +10.0% with ▲ and Success, while 60 → 61 gives 1.67%, which is under 3 and shown dim
    /// as "≈". Zero formats as "+0.0".
    /// </summary>
    private static void SetDelta(TextBlock tb, double before, double after)
    {
        double pct = before > 0 ? (after - before) / before * 100 : 0;
        if (Math.Abs(pct) < 3)
        {
            tb.Text = Loc.T("≈ bez značajne razlike ({0:+0.0;-0.0}%)", pct);
            tb.Foreground = UiBrushes.Dim;
        }
        else
        {
            tb.Text = (pct > 0 ? "▲ " : "▼ ") + $"{pct:+0.0;-0.0}%";
            tb.Foreground = pct > 0 ? UiBrushes.Success : UiBrushes.Danger;
        }
    }

    /// <summary>Pre/posle: ako postoji par za istu igru, karta pokazuje izmeren boost.</summary>
    private void Share_Click(object sender, RoutedEventArgs e)
    {
        // Nothing is shared until at least one result exists.
        if (_shareAfter == null) return;
        var before = _shareBefore;
        List<ShareMetric> m = [];
        // With a before run, each metric carries the before value, a delta and an up flag where
        // equality counts as up. Alone, those three are null.
        m.Add(new ShareMetric(Loc.T("PROSEČAN FPS"),
            before == null ? null : $"{before.AvgFps:0}", $"{_shareAfter.AvgFps:0}",
            before == null ? null : ShareDelta(before.AvgFps, _shareAfter.AvgFps),
            before == null ? null : _shareAfter.AvgFps >= before.AvgFps));
        m.Add(new ShareMetric(Loc.T("1% LOW FPS"),
            before == null ? null : $"{before.Low1:0}", $"{_shareAfter.Low1:0}",
            before == null ? null : ShareDelta(before.Low1, _shareAfter.Low1),
            before == null ? null : _shareAfter.Low1 >= before.Low1));
        // The 0.1% low figure is added only for a single result, and only when it is positive.
        if (before == null && _shareAfter.Low01 > 0)
            m.Add(new ShareMetric(Loc.T("0.1% LOW FPS"), null, $"{_shareAfter.Low01:0}", null, null));

        ShareCard.SaveAndShow(Window.GetWindow(this), new ShareCardData
        {
            Kind = before == null ? Loc.T("FPS TEST") : Loc.T("FPS TEST — PRE I POSLE BOOST-A"),
            Title = _shareAfter.Game,
            Subtitle = HardwareInfo.GpuName ?? "",
            Metrics = m,
            Note = Loc.T("Izmereno PresentMon-om, {0} s igranja ({1} frejmova).",
                _shareAfter.Seconds, _shareAfter.Frames)
        });
    }

    /// <summary>
    /// Uses the same 3% threshold as SetDelta, but the negative format section uses the "−" glyph
    /// instead of a hyphen.
    /// </summary>
    private static string ShareDelta(double before, double after)
    {
        double pct = before > 0 ? (after - before) / before * 100 : 0;
        return Math.Abs(pct) < 3 ? Loc.T("≈ isto ({0:+0.0;−0.0}%)", pct)
            : (pct > 0 ? "▲ " : "▼ ") + $"{pct:+0.0;−0.0}%";
    }

    private void ClearHistory_Click(object sender, RoutedEventArgs e)
    {
        // With empty history, no confirmation dialog is shown.
        if (_history.Count == 0) return;
        // Clearing goes ahead only when the dialog returns Primary, the "Obriši" button.
        if (MessageDialog.Show(Window.GetWindow(this), Loc.T("Obriši istoriju"),
                Loc.T("Obrisati sva FPS merenja iz istorije?"),
                Loc.T("Obriši"), secondary: null, danger: true) != DialogChoice.Primary)
            return;
        // The empty list is saved and redrawn, which also hides the comparison and the share
        // button.
        _history.Clear();
        FpsService.SaveHistory(_history);
        ShowHistory();
    }

    /// <summary>
    /// Pid serves as the identity for de-duplication and for keeping the selection. ToString
    /// returns Title, so any display that falls back to ToString shows it.
    /// </summary>
    public sealed class FpsTarget
    {
        public string Title { get; init; } = "";
        public string Name { get; init; } = "";
        public int Pid { get; init; }
        public nint Window { get; init; }
        public override string ToString() => Title;
    }
}
