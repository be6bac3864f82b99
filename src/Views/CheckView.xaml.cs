/*
 * Runs a system audit, shows each non-OK finding as a card and each OK finding as a compact row,
 * and lets the user apply and revert one-click fixes. RunAsync fetches results (from DemoSource or
 * from SystemCheck.Run on a worker thread), logs a tally and calls Render. Render rebuilds both
 * panels from _results every time. Fix and undo outcomes live in _fixed and _undo, keyed by result
 * Id. DoFix and DoUndo update those sets and re-render, so a card's look always follows them. Free
 * users see findings but get a lock bar instead of repair actions.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Lorvavo.Models;
using Lorvavo.Services;
using Lorvavo.Windows;

namespace Lorvavo.Views;

/// <summary>
/// The "system fix" page: audits the system, explains every finding in plain language and fixes the
/// ones that have a one-click fix.
/// </summary>
public partial class CheckView : UserControl, IPageView
{
    /// <summary>
    /// When set, supplies the results shown instead of running the real system audit.
    /// </summary>
    public static Func<List<CheckResult>>? DemoSource { get; set; }

    /// <summary>
    /// _running stops a second audit from starting while one is in flight. _ranOnce is set when the
    /// first run starts, so later page shows only re-render, even if that run failed.
    /// </summary>
    private bool _running, _ranOnce;
    /// <summary>
    /// Holds the last result set the audit returned. It starts empty, so a Render before any run
    /// shows an empty page.
    /// </summary>
    private List<CheckResult> _results = new();
    private readonly HashSet<string> _fixed = new();                        // findings already fixed this session
    private readonly Dictionary<string, Func<(bool Ok, string Message)>> _undo = new(); // their "put it back" hooks

    public CheckView()
    {
        InitializeComponent();
        Loc.Apply(this);
    }

    /// <summary>Called by the host when the page becomes visible — the first time, that's also when the audit starts.</summary>
    public async void OnShown()
    {
        if (!_ranOnce) await RunAsync();
        else Render();
    }

    public void OnHidden() { }

    private async void Run_Click(object sender, RoutedEventArgs e) => await RunAsync();

    /// <summary>Runs the whole audit off the UI thread, then renders the result — swallowing any exception with a log entry, never a crash.</summary>
    private async Task RunAsync()
    {
        // A click during a running audit returns here at once instead of starting a parallel
        // audit.
        if (_running) return;
        _running = _ranOnce = true;
        RunButton.IsEnabled = false;
        RunText.Text = Loc.T("PROVERAVAM…");
        SummaryTitle.Text = Loc.T("Proveravam…");
        SummarySub.Text = "";

        try
        {
            // A demo source that is unset or returns null falls through to the real audit, which
            // runs on a worker thread so the UI stays responsive.
            _results = DemoSource?.Invoke()
                 ?? await Task.Run(SystemCheck.Run);
            // Fixed-state and its undo hooks belong to the previous result set, so they are reset
            // whenever fresh results arrive.
            _fixed.Clear();
            _undo.Clear();

            // These counts cover the fresh results and feed only the log line; Render recomputes
            // its own counts and leaves fixed items out.
            var bad = _results.Count(r => r.Status == CheckStatus.Problem);
            var warn = _results.Count(r => r.Status == CheckStatus.Warning);
            AppServices.Log.Info(Loc.T("Provera sistema"),
                Loc.T("Problema: {0}, upozorenja: {1}, u redu: {2}.", bad, warn, _results.Count(r => r.Status == CheckStatus.Ok))
                + string.Concat(_results.Where(r => r.Status is CheckStatus.Problem or CheckStatus.Warning).Select(r => " • " + r.Title)));
        }
        catch (Exception ex)
        {
            // If the audit throws, the assignment and the clears above never run, so _results,
            // _fixed and _undo keep their earlier contents and the finally block re-renders the
            // previous state.
            AppServices.Log.Error(Loc.T("Provera sistema"), ex.Message);
        }
        finally
        {
            // Runs on success and failure alike, so the button is always re-enabled and the page
            // always re-rendered.
            _running = false;
            RunButton.IsEnabled = true;
            RunText.Text = Loc.T("PROVERI PONOVO");
            Render();
        }
    }

    private void Render()
    {
        IssuesPanel.Children.Clear();
        OkPanel.Children.Clear();

        // Summary counts skip fixed findings: with two problems and one warning, of which one
        // problem was fixed, bad is 1 and warn is 1. Info findings count as neither, so a set of
        // only Ok and Info items gets the all-good title.
        var issues = _results.Where(r => r.Status != CheckStatus.Ok && !_fixed.Contains(r.Id)).ToList();
        var bad = issues.Count(r => r.Status == CheckStatus.Problem);
        var warn = issues.Count(r => r.Status == CheckStatus.Warning);

        SummaryIcon.Text = bad > 0 ? "\uE783" : warn > 0 ? "\uE7BA" : "\uE930";
        SummaryIcon.Foreground = bad > 0 ? UiBrushes.Danger : warn > 0 ? UiBrushes.Warning : UiBrushes.Success;
        SummaryTitle.Text = bad + warn == 0 ? Loc.T("Sve je podešeno kako treba") : Loc.T("Pronađeno: {0}", Count(bad, warn));
        // The fixed-count suffix appears only once something was fixed this session. The Pro hint
        // appears only for free users with open problems or warnings.
        SummarySub.Text = Loc.T("Proverenih stavki: {0}  •  u redu: {1}{2}", _results.Count, _results.Count(r => r.Status == CheckStatus.Ok), _fixed.Count > 0 ? Loc.T("  •  popravljeno sada: {0}", _fixed.Count) : "")
            + (!AppServices.IsPro && bad + warn > 0 ? Loc.T("  •  rešenja i popravke jednim klikom su u Lorvavo Pro") : "");
        ShareButton.IsEnabled = _results.Count > 0;
        ShareButton.Visibility = Features.ShareCards && AppServices.IsPro ? Visibility.Visible : Visibility.Collapsed;

        // Every non-Ok finding gets a card, including fixed ones (drawn as fixed) and Info items,
        // so the card list can be longer than the summary count.
        foreach (var r in _results.Where(r => r.Status != CheckStatus.Ok))
            IssuesPanel.Children.Add(Card(r));

        foreach (var r in _results.Where(r => r.Status == CheckStatus.Ok))
            OkPanel.Children.Add(OkRow(r));

        // The OK header and card are hidden when no check passed.
        var hasOk = OkPanel.Children.Count > 0;
        OkHeader.Visibility = OkCard.Visibility = hasOk ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Joins the nonzero parts with a localized separator. For 2 problems and 1 warning it yields
    /// the plural problem phrase, the separator, then the singular warning phrase. With both counts
    /// zero it returns an empty string, so callers use it only when bad + warn is above zero.
    /// </summary>
    private static string Count(int problems, int warnings)
    {
        var parts = new List<string>();
        if (problems > 0) parts.Add(problems == 1 ? Loc.T("1 problem") : Loc.T("{0} problema", problems));
        if (warnings > 0) parts.Add(warnings == 1 ? Loc.T("1 upozorenje") : Loc.T("{0} upozorenja", warnings));
        return string.Join(Loc.T(" i "), parts);
    }

    /// <summary>
    /// Maps a status to icon, accent brush and overline label. Any status other than Problem,
    /// Warning or Info gets the Ok styling.
    /// </summary>
    private static (string Glyph, Brush Brush, string Label) Look(CheckStatus s) => s switch
    {
        CheckStatus.Problem => ("\uE783", UiBrushes.Danger, Loc.T("PROBLEM")),
        CheckStatus.Warning => ("\uE7BA", UiBrushes.Warning, Loc.T("UPOZORENJE")),
        CheckStatus.Info => ("\uE946", UiBrushes.Accent, Loc.T("SAVET")),
        _ => ("\uE73E", UiBrushes.Success, "OK"),
    };

    /// <summary>
    /// Builds one finding card in this order: label, title, optional detail, then either the Pro
    /// lock or the how-to callout and action buttons. It finally hands the body to Wrap, which adds
    /// the icon and border.
    /// </summary>
    private Border Card(CheckResult r)
    {
        var isFixed = _fixed.Contains(r.Id);
        // A fixed finding replaces its status look with the success styling and its own label.
        var (glyph, brush, label) = isFixed ? ("\uE73E", UiBrushes.Success, Loc.T("POPRAVLJENO")) : Look(r.Status);

        var body = new StackPanel();

        var head = new StackPanel { Orientation = Orientation.Horizontal };
        head.Children.Add(new TextBlock { Text = label, Style = (Style)FindResource("Overline"), Foreground = brush, FontSize = 11 });
        body.Children.Add(head);

        body.Children.Add(new TextBlock
        {
            Text = r.Title, Style = (Style)FindResource("H2"), FontSize = 16, TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 4, 0, 0),
        });

        // An empty Detail adds no line, so the card gets no blank gap.
        if (r.Detail.Length > 0)
            body.Children.Add(new TextBlock
            {
                Text = r.Detail, Style = (Style)FindResource("Dim"), TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 5, 0, 0), LineHeight = 19,
            });

        // The fix itself is gated behind Pro: a free user sees what's wrong, but the explanation,
        // the one-click repair and the links stay behind the lock.
        if (!AppServices.IsPro && !isFixed && r.Status is CheckStatus.Problem or CheckStatus.Warning)
        {
            // Returns early, so a locked card shows no how-to, fix, link or navigate controls.
            body.Children.Add(ProLock.Bar(this, Loc.T("Kako se rešava i popravka jednim klikom — u Lorvavo Pro"), false));
            return Wrap(r, body, isFixed, glyph, brush);
        }

        // The callout is shown only for unfixed findings; once fixed, the card shrinks to title,
        // detail and at most an undo button.
        if (r.HowTo != null && !isFixed)
        {
            // How to solve it, as a soft callout under the issue's own detail line.
            var howToBox = new Border
            {
                Background = (Brush)FindResource("Surface2"), CornerRadius = new CornerRadius(9),
                Padding = new Thickness(12, 9, 12, 9), Margin = new Thickness(0, 10, 0, 0),
            };
            var howToRow = new StackPanel { Orientation = Orientation.Horizontal };
            howToRow.Children.Add(new TextBlock
            {
                Text = "\uE82F", Style = (Style)FindResource("Icon"), Foreground = UiBrushes.Accent,
                Margin = new Thickness(0, 2, 10, 0), VerticalAlignment = VerticalAlignment.Top,
            });
            howToRow.Children.Add(new TextBlock
            {
                Text = r.HowTo, Foreground = (Brush)FindResource("Text"), FontSize = 12.5,
                TextWrapping = TextWrapping.Wrap, MaxWidth = 900,
            });
            howToBox.Child = howToRow;
            body.Children.Add(howToBox);
        }

        var actions = new WrapPanel { Margin = new Thickness(0, 12, 0, 0) };

        // The fix itself runs only through DoFix, which asks for confirmation first.
        if (r.Fix != null && !isFixed)
        {
            var fix = new Button { Style = (Style)FindResource("BtnPrimary"), Content = r.FixLabel, Padding = new Thickness(14, 7, 14, 7), Margin = new Thickness(0, 0, 8, 0) };
            fix.Click += (_, _) => DoFix(r);
            actions.Children.Add(fix);
        }

        // The revert button appears only when the fix returned an undo hook. A fixed finding
        // without one shows no action row at all.
        if (isFixed && _undo.TryGetValue(r.Id, out var undo))
        {
            var b = new Button { Style = (Style)FindResource("BtnSecondary"), Content = Loc.T("Vrati"), Padding = new Thickness(14, 7, 14, 7), Margin = new Thickness(0, 0, 8, 0) };
            b.Click += (_, _) => DoUndo(r, undo);
            actions.Children.Add(b);
        }

        if (r.Link != null && r.LinkLabel != null && !isFixed)
        {
            var open = new Button { Style = (Style)FindResource("BtnSecondary"), Content = r.LinkLabel, Padding = new Thickness(14, 7, 14, 7), Margin = new Thickness(0, 0, 8, 0) };
            open.Click += (_, _) => Open(r.Link!);
            actions.Children.Add(open);
        }

        // In-app navigation is offered only when there is no external Link, so a result with both
        // shows just the link button. Both buttons need LinkLabel; without it, neither appears.
        if (r.Navigate != null && r.LinkLabel != null && r.Link == null && !isFixed)
        {
            var open = new Button { Style = (Style)FindResource("BtnSecondary"), Content = r.LinkLabel, Padding = new Thickness(14, 7, 14, 7), Margin = new Thickness(0, 0, 8, 0) };
            // If the hosting window is not a MainWindow, the click does nothing.
            open.Click += (_, _) => (Window.GetWindow(this) as MainWindow)?.NavigateTo(r.Navigate!);
            actions.Children.Add(open);
        }

        // The panel is added only when it has buttons, so a card without actions gets no extra
        // 12-pixel top gap.
        if (actions.Children.Count > 0) body.Children.Add(actions);

        return Wrap(r, body, isFixed, glyph, brush);
    }

    /// <summary>
    /// Places the tinted icon tile docked left with the body beside it, inside a card whose border
    /// switches to the success brush once the finding is fixed.
    /// </summary>
    private Border Wrap(CheckResult r, StackPanel body, bool isFixed, string glyph, Brush brush)
    {
        var row = new DockPanel();
        var icon = new Border
        {
            Width = 38, Height = 38, CornerRadius = new CornerRadius(10), Margin = new Thickness(0, 0, 14, 0),
            VerticalAlignment = VerticalAlignment.Top, Background = Soft(brush),
            Child = new TextBlock { Text = glyph, Style = (Style)FindResource("Icon"), Foreground = brush, FontSize = 17, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center },
        };
        DockPanel.SetDock(icon, Dock.Left);
        row.Children.Add(icon);
        // The body is added last, so the DockPanel gives it the remaining width.
        row.Children.Add(body);

        return new Border
        {
            Style = (Style)FindResource("Card"),
            Padding = new Thickness(18, 16, 18, 16),
            Margin = new Thickness(0, 0, 0, 12),
            BorderBrush = isFixed ? UiBrushes.Success : (Brush)FindResource("Border"),
            Child = row,
        };
    }

    /// <summary>
    /// Builds a compact row for a passing check: a check glyph, a bold title and an optional
    /// note-styled detail.
    /// </summary>
    private FrameworkElement OkRow(CheckResult r)
    {
        var row = new DockPanel { Margin = new Thickness(0, 6, 0, 6) };
        var icon = new TextBlock { Text = "\uE73E", Style = (Style)FindResource("Icon"), Foreground = UiBrushes.Success, Margin = new Thickness(0, 2, 12, 0), VerticalAlignment = VerticalAlignment.Top };
        DockPanel.SetDock(icon, Dock.Left);
        row.Children.Add(icon);

        var text = new StackPanel();
        text.Children.Add(new TextBlock { Text = r.Title, Foreground = (Brush)FindResource("Text"), FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap });
        if (r.Detail.Length > 0)
            text.Children.Add(new TextBlock { Text = r.Detail, Style = (Style)FindResource("Note"), Margin = new Thickness(0, 1, 0, 0) });
        row.Children.Add(text);
        return row;
    }

    /// <summary>
    /// Returns a translucent copy of a solid brush's color at alpha 38 of 255 (about 15%), used as
    /// the icon tile background. The cast requires a SolidColorBrush, and freezing makes the new
    /// brush immutable.
    /// </summary>
    private static Brush Soft(Brush b)
    {
        var c = ((SolidColorBrush)b).Color;
        var brush = new SolidColorBrush(Color.FromArgb(38, c.R, c.G, c.B));
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// Asks the user to confirm, then runs the result's Fix. On success it marks the finding fixed,
    /// keeps any undo hook and re-renders.
    /// </summary>
    private void DoFix(CheckResult r)
    {
        var win = Window.GetWindow(this);
        // Any choice other than the primary button cancels without running the fix.
        if (MessageDialog.Show(win, r.FixLabel ?? Loc.T("Popravi"), r.Title + "\n\n" + r.Detail,
                r.FixLabel ?? Loc.T("Popravi"), null, false, null, true) != DialogChoice.Primary) return;

        (bool ok, string msg, Func<(bool, string)>? undo) result;
        // An exception from the fix becomes a failed result carrying its message, so it takes the
        // same log-and-dialog path as a reported failure.
        try { result = r.Fix!(); }
        catch (Exception ex) { result = (false, ex.Message, null); }

        if (!result.ok)
        {
            AppServices.Log.Error(Loc.T("Provera sistema"), r.Title + ": " + result.msg);
            MessageDialog.Show(win, Loc.T("Nije uspelo"), result.msg, Loc.T("U redu"), null, false, null, false);
            return;
        }

        _fixed.Add(r.Id);
        // Without an undo hook the finding is still marked fixed, but Card will offer no revert
        // button.
        if (result.undo != null) _undo[r.Id] = result.undo;
        AppServices.Log.Success(Loc.T("Provera sistema"), r.Title + " → " + result.msg);
        Render();
    }

    /// <summary>
    /// Calls the stored undo hook. On success it removes the finding from both sets, so the next
    /// Render shows its original status and fix controls again. On failure the finding stays fixed
    /// and a dialog shows the message.
    /// </summary>
    private void DoUndo(CheckResult r, Func<(bool Ok, string Message)> undo)
    {
        var result = undo();
        if (!result.Ok) { MessageDialog.Show(Window.GetWindow(this), Loc.T("Nije uspelo"), result.Message, Loc.T("U redu"), null, false, null, false); return; }

        _fixed.Remove(r.Id);
        _undo.Remove(r.Id);
        AppServices.Log.Info(Loc.T("Provera sistema"), r.Title + " — " + result.Message);
        Render();
    }

    /// <summary>Opens the target via the shell, so the OS picks the right handler.</summary>
    private static void Open(string target)
    {
        // UseShellExecute lets a URL or file path open in its default handler. Launch errors
        // become a warning log entry rather than a dialog.
        try { Process.Start(new ProcessStartInfo(target) { UseShellExecute = true }); }
        catch (Exception ex) { AppServices.Log.Warn(Loc.T("Provera sistema"), ex.Message); }
    }

    private void Share_Click(object sender, RoutedEventArgs e)
    {
        // Unlike Render's counts, these include fixed findings. The title below prefers the fixed
        // count whenever anything was fixed.
        var bad = _results.Count(r => r.Status == CheckStatus.Problem);
        var warn = _results.Count(r => r.Status == CheckStatus.Warning);

        // Lines lists the first seven non-Info findings in result order, each marked good when it
        // passed or was fixed this session. ShortTitle cuts titles over 64 characters to 61 plus
        // an ellipsis, so a 70-character title becomes 62 characters and a 64-character title is
        // kept whole.
        var card = new ShareCardData
        {
            Kind = Loc.T("PROVERA SISTEMA"),
            Title = _fixed.Count > 0 ? Loc.T("Popravljeno: {0}", _fixed.Count) : bad + warn == 0 ? Loc.T("Sve je podešeno kako treba") : Loc.T("Pronađeno: {0}", Count(bad, warn)),
            Subtitle = HardwareInfo.GpuName ?? "",
            Lines = _results.Where(r => r.Status != CheckStatus.Info).Take(7).Select(r => new ShareLine(_fixed.Contains(r.Id) || r.Status == CheckStatus.Ok, ShortTitle(r))).ToList(),
        };
        ShareCard.SaveAndShow(Window.GetWindow(this), card);
    }

    /// <summary>Shortens long titles for the share image.</summary>
    private static string ShortTitle(CheckResult r) => r.Title.Length > 64 ? r.Title[..61] + "…" : r.Title;
}
