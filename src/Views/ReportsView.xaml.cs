/*
 * Shows saved post-game session reports. OnShown loads the reports from SessionStore, fills the
 * session combo, picks one and passes it to Show. Show fills the stats, stutter causes and
 * findings, then calls DrawChart. _current is shared by Show, DrawChart, Delete_Click and
 * Share_Click. Toggling the setting or deleting a report reruns OnShown to rebuild the page, and
 * every chart resize redraws the chart. Pro status decides whether the causes, chart and findings
 * cards appear, or whether a lock bar is shown instead.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Lorvavo.Models;
using Lorvavo.Services;
using Lorvavo.Windows;

namespace Lorvavo.Views;

public partial class ReportsView : UserControl, IPageView
{
    /// <summary>
    /// The report on screen. It is kept across OnShown calls so a refresh can reselect the same
    /// session, and it is read by the chart, delete and share code.
    /// </summary>
    private SessionReport? _current;
    /// <summary>
    /// A one-shot id requested through Select. The next OnShown consumes it and clears it.
    /// </summary>
    private string? _selectId;
    /// <summary>
    /// Set while OnShown writes the switch, so that Enabled_Changed ignores that change instead of
    /// saving settings and calling OnShown again.
    /// </summary>
    private bool _loading;
    private List<SessionReport> _reports = [];

    public ReportsView()
    {
        InitializeComponent();
        Loc.Apply(this);
    }

    /// <summary>
    /// Only records the id; the selection takes effect the next time OnShown runs.
    /// </summary>
    public void Select(string id) => _selectId = id;

    public void OnShown()
    {
        // Without this flag, assigning IsChecked could raise Enabled_Changed, which would save the
        // settings and re-enter OnShown.
        _loading = true;
        EnabledSwitch.IsChecked = AppServices.Settings.Data.SessionReports;
        _loading = false;

        _reports = SessionStore.Load();
        // The empty card and the report panel are mutually exclusive. The empty text says either
        // to wait for a session or that reports are switched off.
        EmptyCard.Visibility = _reports.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        ReportPanel.Visibility = _reports.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        EmptyText.Text = AppServices.Settings.Data.SessionReports
            ? Loc.T("Ostavi Lorvavo otvoren i igraj. Kad izađeš iz igre (posle bar minut igranja), izveštaj će se pojaviti ovde.")
            : Loc.T("Izveštaji su isključeni — uključi ih prekidačem gore desno.");

        SessionCombo.ItemsSource = _reports;
        // The order of preference is the requested id, then the previously shown report, then the
        // first report. The result is null when the list is empty. For example, if Select("x")
        // matches no report, the current report is chosen.
        var pick = _reports.FirstOrDefault(r => r.Id == _selectId)
                   ?? _reports.FirstOrDefault(r => r.Id == _current?.Id)
                   ?? _reports.FirstOrDefault();
        // Cleared so that later refreshes do not jump back to the requested report.
        _selectId = null;
        // Show is also called directly, so the panel is filled even if assigning SelectedItem
        // raises no change event.
        SessionCombo.SelectedItem = pick;
        if (pick != null)
            Show(pick);
    }

    public void OnHidden() { }

    private void Enabled_Changed(object sender, RoutedEventArgs e)
    {
        if (_loading) return;
        // A null IsChecked counts as off.
        AppServices.Settings.Data.SessionReports = EnabledSwitch.IsChecked == true;
        AppServices.Settings.Save();
        AppServices.Overlay?.Refresh();
        AppServices.Log.Info(Loc.T("Izveštaj igre"),
            AppServices.Settings.Data.SessionReports ? Loc.T("Izveštaji posle igre su uključeni.") : Loc.T("Izveštaji posle igre su isključeni."));
        // Rebuilds the page so the empty-state wording matches the new setting.
        OnShown();
    }

    private void Session_Changed(object sender, SelectionChangedEventArgs e)
    {
        // SelectedItem can be null after the list is replaced or emptied; the type pattern skips
        // that case.
        if (SessionCombo.SelectedItem is SessionReport r)
            Show(r);
    }

    private void Show(SessionReport r)
    {
        _current = r;
        // The game name is upper-cased and followed by the start time as day.month.year
        // hour:minute.
        HeadGame.Text = $"{r.Game.ToUpperInvariant()}  •  {r.Start:dd.MM.yyyy HH:mm}";
        var pro = AppServices.IsPro;
        Headline.Text = r.HeadlineFor(pro);
        // Smoothness 0 is shown as success, 1 as warning, and any other value as danger.
        Headline.Foreground = r.Smoothness switch
        {
            0 => UiBrushes.Success,
            1 => UiBrushes.Warning,
            _ => UiBrushes.Danger,
        };
        // Without frame data, the smoothness colour is replaced by the neutral text brush.
        if (!r.HasFrames) Headline.Foreground = (Brush)FindResource("Text");

        // A missing value shows N/A; present values are rounded to whole numbers, so 59.6 shows
        // 60.
        StAvg.Text = r.AvgFps is double a ? $"{a:0}" : "N/A";
        StLow.Text = r.Low1 is double l ? $"{l:0}" : "N/A";
        StStutter.Text = r.HasFrames ? r.Stutters.ToString() : "N/A";
        StStutterSub.Text = r.HasFrames ? Loc.T("{0} u minuti", r.StuttersPerMin) : "";
        StTime.Text = r.DurationText;

        // Cleared on every Show so that lock bars do not pile up across reports.
        LockHost.Children.Clear();
        if (!pro)
            LockHost.Children.Add(ProLock.Bar(this,
                Loc.T("Šta je izazvalo štucanje, šta ograničava tvoj FPS, grafikon toka igre i saveti — u Lorvavo Pro"),
                gate: true));
        ChartCard.Visibility = FindingsCard.Visibility = pro ? Visibility.Visible : Visibility.Collapsed;
        ShareButton.Visibility = pro && Features.ShareCards ? Visibility.Visible : Visibility.Collapsed;

        // uzroci štucanja
        CausesPanel.Children.Clear();
        // The card is visible only with frames and Pro, but the panel below is still filled while
        // it is hidden.
        CausesCard.Visibility = r.HasFrames && pro ? Visibility.Visible : Visibility.Collapsed;
        // The placeholder distinguishes a session with no stutters from one whose cause is
        // unknown.
        if (r.Causes.Count == 0)
            CausesPanel.Children.Add(new TextBlock
            {
                Text = r.Stutters == 0 ? Loc.T("Nije bilo štucanja — nema šta da se popravlja.") : Loc.T("Uzrok štucanja nije utvrđen za ovu sesiju."),
                Foreground = r.Stutters == 0 ? UiBrushes.Success : UiBrushes.Dim,
                FontWeight = FontWeights.SemiBold,
            });
        foreach (var c in r.Causes)
        {
            // The cause's percentage of all stutters, so 3 of 12 gives 25. When there are no
            // stutters it is 0, which avoids dividing by zero.
            double share = r.Stutters > 0 ? c.Stutters * 100.0 / r.Stutters : 0;
            var block = new StackPanel { Margin = new Thickness(0, 0, 0, 14) };

            var head = new DockPanel();
            var pct = new TextBlock
            {
                Text = c.Stutters == 1 ? Loc.T("1 štucanje ({0:0}%)", share) : Loc.T("{0} štucanja ({1:0}%)", c.Stutters, share),
                Style = (Style)FindResource("Note"),
                VerticalAlignment = VerticalAlignment.Center,
            };
            // The right-docked count is added before the label, so the label, as the last child,
            // fills the remaining width.
            DockPanel.SetDock(pct, Dock.Right);
            head.Children.Add(pct);
            head.Children.Add(new TextBlock
            {
                Text = c.Label,
                Foreground = (Brush)FindResource("Text"),
                FontWeight = FontWeights.SemiBold,
                FontSize = 14,
            });
            block.Children.Add(head);

            var track = new Border { Height = 6, CornerRadius = new CornerRadius(3),
                Background = (Brush)FindResource("Surface3"), Margin = new Thickness(0, 6, 0, 6) };
            var bar = new Border
            {
                Height = 6,
                CornerRadius = new CornerRadius(3),
                HorizontalAlignment = HorizontalAlignment.Left,
                Background = c.Key == "game" ? (Brush)FindResource("TextMute")
                    : c.Key.StartsWith("proc:") ? UiBrushes.Warning : UiBrushes.Danger,
            };
            track.Child = bar;
            // The width is set on resize because the track's ActualWidth is 0 before layout. A 300
            // px track at 25% gives 75 px, and the 4 px minimum keeps a 1% share visible.
            track.SizeChanged += (_, _) => bar.Width = Math.Max(4, track.ActualWidth * share / 100.0);
            block.Children.Add(track);

            block.Children.Add(new TextBlock
            {
                Text = c.Advice,
                Style = (Style)FindResource("Dim"),
                TextWrapping = TextWrapping.Wrap,
                FontSize = 12.5,
            });
            CausesPanel.Children.Add(block);
        }

        FindingsPanel.Children.Clear();
        // Without frames, an info finding explaining the missing permission is placed first.
        if (!r.HasFrames)
            FindingsPanel.Children.Add(Finding(new SessionFinding
            {
                Level = FindingLevel.Info,
                Title = Loc.T("FPS nije meren"),
                Detail = Loc.T("Windows dozvoljava merenje frejmova samo uz dozvolu „Performance Log Users” — uključi je jednom na stranici FPS Overlay."),
            }));
        foreach (var f in r.Findings)
            FindingsPanel.Children.Add(Finding(f));
        // Checked after both additions, so "no findings" appears only when neither the permission
        // note nor any finding was added.
        if (FindingsPanel.Children.Count == 0)
            FindingsPanel.Children.Add(new TextBlock { Text = Loc.T("Nema posebnih nalaza."), Style = (Style)FindResource("Dim") });

        // If the chart is not laid out yet, DrawChart returns early and Chart_SizeChanged draws it
        // later.
        DrawChart();
    }

    private FrameworkElement Finding(SessionFinding f)
    {
        // Maps the level to an icon glyph and brush; any level not listed falls to the success
        // style.
        var (glyph, brush) = f.Level switch
        {
            FindingLevel.Problem => ("\uE783", UiBrushes.Danger),
            FindingLevel.Warning => ("\uE7BA", UiBrushes.Warning),
            FindingLevel.Info => ("\uE946", UiBrushes.Accent),
            _ => ("\uE73E", UiBrushes.Success),
        };

        var row = new DockPanel { Margin = new Thickness(0, 0, 0, 12) };

        var mark = new TextBlock
        {
            Text = glyph,
            Style = (Style)FindResource("Icon"),
            Foreground = brush,
            Margin = new Thickness(0, 2, 12, 0),
            VerticalAlignment = VerticalAlignment.Top,
        };
        // The mark is docked left, so the text stack added after it fills the rest of the row.
        DockPanel.SetDock(mark, Dock.Left);
        row.Children.Add(mark);

        var text = new StackPanel();
        text.Children.Add(new TextBlock
        {
            Text = f.Title,
            Foreground = (Brush)FindResource("Text"),
            FontWeight = FontWeights.SemiBold,
            TextWrapping = TextWrapping.Wrap,
        });
        // The detail line is added only when it is non-empty.
        if (f.Detail.Length > 0)
            text.Children.Add(new TextBlock
            {
                Text = f.Detail,
                Style = (Style)FindResource("Dim"),
                TextWrapping = TextWrapping.Wrap,
                FontSize = 12.5,
                Margin = new Thickness(0, 2, 0, 0),
            });
        row.Children.Add(text);

        return row;
    }

    // ---------------- grafikon -----------------

    private void Chart_SizeChanged(object sender, SizeChangedEventArgs e) => DrawChart();

    private void DrawChart()
    {
        // Cleared first so that each redraw replaces the previous shapes.
        Chart.Children.Clear();
        var r = _current;
        double w = Chart.ActualWidth, h = Chart.ActualHeight;
        // Skips drawing when there is no report or the chart is under 20 px in either direction,
        // for example before the first layout.
        if (r == null || w < 20 || h < 20) return;

        int n = Math.Max(r.FpsLine.Count, r.GpuLine.Count);
        // At least two points are needed because X divides by n - 1.
        if (n < 2) return;

        var gpuBrush = new SolidColorBrush(Color.FromRgb(167, 139, 250)); // ljubičasta linija GPU-a
        LegendGpu.Fill = gpuBrush;
        LegendStutter.Fill = UiBrushes.Danger;

        // mrežne linije (25/50/75% visine)
        for (int i = 1; i <= 3; i++)
            Chart.Children.Add(new Line
            {
                X1 = 0, X2 = w, Y1 = h * i / 4, Y2 = h * i / 4,
                Stroke = (Brush)FindResource("Border"), StrokeThickness = 1,
            });

        // osa: gornja granica = najveći FPS × 1.15, zaokružena
        double fpsMax = r.FpsLine.Where(v => v.HasValue).Select(v => v!.Value).DefaultIfEmpty(0).Max();
        // For example, a peak of 87 FPS gives 100.05, divided by 10 and ceiled to 11, for a top of
        // 110. The axis never drops below 30.
        double top = Math.Max(30, Math.Ceiling(fpsMax * 1.15 / 10) * 10);
        ChartMax.Text = $"{top:0} FPS";
        ChartEnd.Text = TimeText(r.DurationSec);

        // Maps indices to the full width, first at 0 and last at w. The FPS, GPU and stutter
        // series share this scale, so equal indices line up.
        double X(int i) => i * w / (n - 1);
        // Leaves 3 px of padding at the top and bottom: 0% sits at h - 3 and 100% at 3.
        double Y(double v) => h - (v / 100.0) * (h - 6) - 3;       // GPU 0..100%
        // FPS above the axis top is clamped to the top edge. A stutter mark's height is 10 + 8 per
        // stutter, capped at 35% of the height, so 2 stutters give 26.
        double YF(double v) => h - (Math.Min(v, top) / top) * (h - 6) - 3;

        // štucanja: crvene crtice od dna
        for (int i = 0; i < r.StutterLine.Count; i++)
            if (r.StutterLine[i] > 0)
                Chart.Children.Add(new Line
                {
                    X1 = X(i), X2 = X(i), Y1 = h,
                    Y2 = h - Math.Min(h * 0.35, 10 + r.StutterLine[i] * 8),
                    Stroke = UiBrushes.Danger, StrokeThickness = 2, Opacity = 0.85,
                });

        // GPU i FPS
        Chart.Children.Add(Poly(r.GpuLine, Y, X, gpuBrush, 1.2, 0.45));
        // Added last so the FPS line draws above the GPU line and the stutter marks.
        Chart.Children.Add(Poly(r.FpsLine, YF, X, (Brush)FindResource("Red"), 2.0, 1.0));
    }

    /// <summary>
    /// Null samples are skipped, so the line joins its neighbours across gaps. x still uses the
    /// original index, so later points keep their time position.
    /// </summary>
    private static Polyline Poly(List<double?> data, Func<double, double> y, Func<int, double> x,
        Brush stroke, double thick, double opacity)
    {
        var pts = new PointCollection();
        for (int i = 0; i < data.Count; i++)
            if (data[i] is { } v)
                pts.Add(new Point(x(i), y(v)));
        return new Polyline
        {
            Points = pts, Stroke = stroke, StrokeThickness = thick, Opacity = opacity,
            StrokeLineJoin = PenLineJoin.Round,
        };
    }

    /// <summary>
    /// Under an hour the format is m:ss, so 125 gives 2:05; otherwise h:mm:ss, so 3725 gives
    /// 1:02:05.
    /// </summary>
    private static string TimeText(int sec) =>
        sec < 3600 ? $"{sec / 60}:{sec % 60:00}" : $"{sec / 3600}:{sec % 3600 / 60:00}:{sec % 60:00}";

    // ---------------- akcije -----------------

    private void Delete_Click(object sender, RoutedEventArgs e)
    {
        if (_current == null) return;
        var win = Window.GetWindow(this);
        // Primary means the delete button was chosen. Any other result, including
        // closing the dialog, cancels the deletion.
        if (MessageDialog.Show(win, Loc.T("Obriši izveštaj"), _current.ListText,
                Loc.T("Obriši"), null, false, null, true) != DialogChoice.Primary)
            return;
        // _current is cleared so that OnShown's fallback picks the first remaining report.
        SessionStore.Delete(_current);
        _current = null;
        OnShown();
    }

    private void Share_Click(object sender, RoutedEventArgs e)
    {
        if (_current is not { } r) return;
        var metrics = new List<ShareMetric>();
        // Only metrics that have values are included; stutters per minute shows at most one
        // decimal.
        if (r.AvgFps is { } a) metrics.Add(new ShareMetric(Loc.T("PROSEČAN FPS"), null, $"{a:0}"));
        if (r.Low1 is { } l) metrics.Add(new ShareMetric(Loc.T("1% LOW FPS"), null, $"{l:0}"));
        if (r.HasFrames) metrics.Add(new ShareMetric(Loc.T("ŠTUCANJA U MINUTI"), null, $"{r.StuttersPerMin:0.#}"));

        // The subtitle falls back to an empty string when no GPU name is known.
        ShareCard.SaveAndShow(Window.GetWindow(this), new ShareCardData
        {
            Kind = Loc.T("IZVEŠTAJ IGRE — {0}", r.DurationText.ToUpperInvariant()),
            Title = r.Game,
            Subtitle = HardwareInfo.GpuName ?? "",
            Metrics = metrics,
            Note = r.Headline,
        });
    }
}
