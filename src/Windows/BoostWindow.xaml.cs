/*
 * Drives a single modal boost flow: it measures CPU and RAM, scans running apps into groups, lets
 * the user pick which to close, asks for confirmation, closes them politely, offers to force-close
 * the ones that resisted, measures again and shows the before and after numbers. The `Stage` field
 * decides which panel is visible, what the three footer buttons say and what each click does, so
 * every step moves forward by calling `ShowStage`. `_result` is created by the first measurement
 * and then collects outcomes, system actions and the after measurement until `FinishAsync`
 * publishes it. A fresh `_cts` is created for each cancellable phase, and the `_working` flag
 * stops the window from closing in the middle of an action.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Lorvavo.Models;
using Lorvavo.Services;

namespace Lorvavo.Windows;

/// <summary>
/// Smart Boost / Game Mode / Net Boost / Background Cleaner — jedan modalni tok:
/// merenje → skeniranje → pregled → izbor → zatvaranje → forsiranje → merenje →
/// rezultati.
/// </summary>
public partial class BoostWindow : Window
{
    /// <summary>
    /// Closing and Force both show step 3 of 4; Busy is reused for the first scan, the force-close
    /// wait and the after measurement.
    /// </summary>
    private enum Stage { Busy, Review, Closing, Force, Results }

    private readonly BoostMode _mode;
    /// <summary>
    /// Null means no explicit list, so the saved or suggested apps are preselected; an empty set
    /// means nothing is preselected.
    /// </summary>
    private readonly HashSet<string>? _preselect;

    private List<AppGroup> _groups = new();
    private List<ForceItem> _forceItems = new();
    private ListCollectionView? _view;
    private CancellationTokenSource? _cts;
    private BoostResult? _result;
    private Stage _stage = Stage.Busy;
    /// <summary>
    /// Set only by `SetupSystemOptions`, so a checkbox counts only when its option was actually
    /// offered.
    /// </summary>
    private bool _offerPower, _offerGameMode;
    /// <summary>
    /// True while an action runs that must not be cut off; `OnClosing` then cancels the action and
    /// keeps the window open.
    /// </summary>
    private bool _working;
    /// <summary>
    /// Set once closing has begun, so the scan's catch blocks do not call `Close` a second time.
    /// </summary>
    private bool _closing;

    /// <summary>Rezultat optimizacije.</summary>
    public BoostResult? Result => _result;

    /// <param name="preselectKeys">Ključevi aplikacija koje treba unapred izabrati. Null = koristi sačuvanu korisničku listu.</param>
    public BoostWindow(BoostMode mode, IEnumerable<string>? preselectKeys = null)
    {
        InitializeComponent();
        WindowLook.Apply(this);
        Loc.Apply(this);
        _mode = mode;
        // Key matching ignores case, so "Chrome" and "chrome" count as the same app.
        _preselect = preselectKeys != null ? new HashSet<string>(preselectKeys, StringComparer.OrdinalIgnoreCase) : null;

        HeaderTitle.Text = mode switch
        {
            BoostMode.Clean => Loc.T("CLEAN BACKGROUND APPS"),
            BoostMode.GameMode => Loc.T("GAME MODE — ZATVARANJE APLIKACIJA"),
            BoostMode.Net => Loc.T("NET BOOST — ZATVARANJE APLIKACIJA"),
            _ => Loc.T("SMART BOOST")
        };

        // The scan starts only after the window has loaded, so the busy panel is on screen while
        // it runs.
        Loaded += async (_, _) => await RunScanAsync();
        Closing += OnClosing;
    }

    // ---------------------------------------------------------------- stepovi

    private void ShowStage(Stage s)
    {
        // The stage is stored before anything else because `UpdatePrimary` and every click handler
        // branch on it.
        _stage = s;
        BusyPanel.Visibility = s == Stage.Busy ? Visibility.Visible : Visibility.Collapsed;
        ReviewPanel.Visibility = s == Stage.Review ? Visibility.Visible : Visibility.Collapsed;
        ClosingPanel.Visibility = s == Stage.Closing ? Visibility.Visible : Visibility.Collapsed;
        ForcePanel.Visibility = s == Stage.Force ? Visibility.Visible : Visibility.Collapsed;
        ResultsPanel.Visibility = s == Stage.Results ? Visibility.Visible : Visibility.Collapsed;
        // The tertiary button is hidden on every stage change; only Review, and Results when there
        // is something to reopen, show it again.
        TertiaryButton.Visibility = Visibility.Collapsed;

        switch (s)
        {
            case Stage.Busy:
                StepText.Text = Loc.T("1 / 4  Merenje i skeniranje");
                SecondaryButton.Content = Loc.T("Otkaži");
                SecondaryButton.Visibility = Visibility.Visible;
                PrimaryButton.Visibility = Visibility.Collapsed;
                break;
            case Stage.Review:
                StepText.Text = Loc.T("2 / 4  Izaberi šta zatvaraš");
                SecondaryButton.Content = Loc.T("Otkaži");
                PrimaryButton.Visibility = Visibility.Visible;
                TertiaryButton.Content = Loc.T("Sačuvaj izbor kao moju listu pre igranja");
                TertiaryButton.Visibility = Visibility.Visible;
                // Sets the primary button's text and enabled state from the current selection,
                // since no checkbox event has fired yet at this point.
                UpdatePrimary();
                break;
            case Stage.Closing:
                StepText.Text = Loc.T("3 / 4  Zatvaranje");
                SecondaryButton.Content = Loc.T("OTKAŽI");
                PrimaryButton.Visibility = Visibility.Collapsed;
                break;
            case Stage.Force:
                StepText.Text = Loc.T("3 / 4  Aplikacije koje nisu zatvorene");
                SecondaryButton.Content = Loc.T("Preskoči — ostavi ih otvorene");
                PrimaryButton.Visibility = Visibility.Visible;
                PrimaryButton.Style = (Style)FindResource("BtnDanger");
                PrimaryButton.Content = Loc.T("FORSIRAJ IZABRANE");
                PrimaryButton.IsEnabled = true;
                break;
            case Stage.Results:
                StepText.Text = Loc.T("4 / 4  Rezultati");
                SecondaryButton.Visibility = Visibility.Collapsed;
                PrimaryButton.Visibility = Visibility.Visible;
                PrimaryButton.Style = (Style)FindResource("BtnPrimary");
                PrimaryButton.Content = Loc.T("GOTOVO");
                PrimaryButton.IsEnabled = true;
                break;
        }
    }

    /// <summary>1. merenje → 2. skeniranje → 3. pregled.</summary>
    private async Task RunScanAsync()
    {
        try
        {
            ShowStage(Stage.Busy);
            // The token covers both the measurement and the scan, so Cancel in the Busy stage
            // stops whichever one is running.
            _cts = new CancellationTokenSource();

            BusyTitle.Text = Loc.T("Merim CPU i RAM…");
            BusySub.Text = Loc.T("Prosečno opterećenje tokom 2 sekunde — ništa se ne menja.");
            // The 2000 matches the two-second average promised in the busy text; this reading
            // becomes `Before` for the whole run.
            var before = await SystemMonitor.MeasureAsync(2000, _cts.Token);
            _result = new BoostResult { Before = before, Mode = _mode.ToString() };
            AppServices.Log.Info(Loc.T("Smart Boost"), Loc.T("Merenje PRE: CPU {0:0.0}%, RAM {1:0.00}/{2:0.0} GB ({3:0}%), procesa {4}.", before.Cpu, before.RamUsedGb, before.RamTotalGb, before.RamPercent, before.ProcessCount));

            BusyTitle.Text = Loc.T("Skeniram aktivne procese…");
            BusySub.Text = Loc.T("Proveravam vlasnika, putanju, izdavača, servise i prozore svakog procesa.");
            var scan = await AppServices.Scanner.ScanAsync(true, _cts.Token);
            // Protected groups are dropped when none of their processes has a positive working
            // set. The rest are sorted by category order and then by RAM, largest first.
            _groups = scan.Groups
                .Where(g => g.Category != AppCategory.Protected || g.Processes.Any(p => p.WorkingSet > 0))
                .OrderBy(g => g.CategoryOrder).ThenByDescending(g => g.RamBytes)
                .ToList();

            foreach (var g in _groups)
            {
                // Unapred izbor: eksplicitna lista za konkretan mod, inače korisnička Moja lista.
                g.IsSelected = g.Selectable && (_preselect != null ? _preselect.Contains(g.Key) : (g.Suggested || g.InSavedList));
                // Every selection change recomputes the primary button's count, for example
                // "ZATVORI IZABRANE (3)".
                g.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(AppGroup.IsSelected)) UpdatePrimary(); };
            }

            _view = new ListCollectionView(_groups);
            _view.GroupDescriptions.Add(new PropertyGroupDescription(nameof(AppGroup.CategoryName)));
            // Protected and System groups stay hidden unless "show protected" is checked;
            // `ShowProtected_Changed` refreshes the view when that box changes.
            _view.Filter = o =>
                ShowProtected.IsChecked == true
                || ((AppGroup)o).Category is not (AppCategory.Protected or AppCategory.System);
            AppsList.ItemsSource = _view;

            // Selectable, protected (Protected or System) and unknown (not selectable with a
            // Warning) are counted separately, so the summary numbers need not add up to the group
            // count.
            int selectable = _groups.Count(g => g.Selectable);
            int prot = _groups.Count(g => g.Protection is Protection.Protected or Protection.System);
            int unknown = _groups.Count(g => !g.Selectable && g.Protection == Protection.Warning);
            ReviewSummary.Text = Loc.T("Pronađeno {0} aplikacija koje možeš da zatvoriš. {1} zaštićenih procesa ostaje netaknuto", selectable, prot)
                               + (unknown > 0 ? Loc.T(", {0} nepoznatih/nesigurnih je samo prikazano.", unknown) : ".");
            EmptyText.Visibility = selectable == 0 ? Visibility.Visible : Visibility.Collapsed;

            BeforeCpu.Text = $"{before.Cpu:0}%";
            BeforeRam.Text = $"{before.RamUsedGb:0.0} / {before.RamTotalGb:0} GB";
            BeforeProcs.Text = before.ProcessCount.ToString();

            SetupSystemOptions();
            AppServices.Log.Info(Loc.T("Smart Boost"), Loc.T("Skeniranje: {0} procesa, {1} aplikacija, {2} se može zatvoriti, {3} zaštićeno.", scan.TotalProcesses, _groups.Count, selectable, prot));
            ShowStage(Stage.Review);
        }
        catch (OperationCanceledException)
        {
            // A cancel during measuring or scanning ends here and closes the window, because no
            // review has been reached yet.
            if (!_closing) Close();
        }
        catch (Exception ex)
        {
            AppServices.Log.Error(Loc.T("Smart Boost"), ex.Message);
            MessageDialog.Show(this, Loc.T("Nije uspelo"), ex.Message, Loc.T("U redu"), null, false, null, false);
            // Any other failure is shown to the user and logged, then the window closes because
            // there is nothing to review.
            if (!_closing) Close();
        }
    }

    /// <summary>
    /// Sistemske opcije. „High performance" se nudi samo ako postoji u Power
    /// Options listi i nije već aktivan; Windows Game Mode se nudi samo ako je
    /// trenutno isključen. Oba se primenjuju tek posle odobrenja u Potvrdi dialogu.
    /// </summary>
    private void SetupSystemOptions()
    {
        _offerPower = false;
        _offerGameMode = false;

        // Power plan and Windows Game Mode options are offered only in Clean mode; for every other
        // mode both flags stay false and the section is hidden.
        if (_mode == BoostMode.Clean)
        {
            try
            {
                var active = AppServices.Power.GetActive();
                bool hasHigh = AppServices.Power.GetPlans().Any(p => p.Id == PowerPlanService.HighPerformance);
                if (hasHigh && active != PowerPlanService.HighPerformance)
                {
                    _offerPower = true;
                    ChkPowerText.Text = Loc.T("Privremeno prebaci power plan na „High performance” (trenutno: „{0}”). ", AppServices.Power.NameOf(active))
                                      + Loc.T("Veća potrošnja struje; vraća se dugmetom STOP / UNDO.");
                }
            }
            catch (Exception ex) { AppServices.Log.Warn(Loc.T("Power plan"), Loc.T("Čitanje power planova nije uspelo: ") + ex.Message); }

            var (gmEnabled, _) = AppServices.WinGameMode.GetStatus();
            // Game Mode is offered only when it is currently off, so there is nothing to turn on
            // when it is already enabled.
            _offerGameMode = !gmEnabled;
        }

        ChkPower.Visibility = _offerPower ? Visibility.Visible : Visibility.Collapsed;
        ChkWinGameMode.Visibility = _offerGameMode ? Visibility.Visible : Visibility.Collapsed;
        SystemOptionsNone.Visibility = !_offerPower && !_offerGameMode ? Visibility.Visible : Visibility.Collapsed;
        SystemOptions.Visibility = _mode == BoostMode.Clean ? Visibility.Visible : Visibility.Collapsed;
        // These handlers are attached after the scan so that ticking a system option alone can
        // enable the primary button.
        ChkPower.Checked += (_, _) => UpdatePrimary();
        ChkPower.Unchecked += (_, _) => UpdatePrimary();
        ChkWinGameMode.Checked += (_, _) => UpdatePrimary();
        ChkWinGameMode.Unchecked += (_, _) => UpdatePrimary();
    }

    private void UpdatePrimary()
    {
        // Selection and checkbox events can fire outside Review, for example during preselection,
        // and must not change the button in other stages.
        if (_stage != Stage.Review) return;
        int n = _groups.Count(g => g.IsSelected);
        bool systemSelected = (_offerPower && ChkPower.IsChecked == true) || (_offerGameMode && ChkWinGameMode.IsChecked == true);
        PrimaryButton.Style = (Style)FindResource("BtnPrimary");
        PrimaryButton.Content = n > 0 ? Loc.T("ZATVORI IZABRANE ({0})", n)
                              : systemSelected ? Loc.T("PRIMENI IZABRANO")
                              : Loc.T("ZATVORI IZABRANE");
        // For example, with zero apps selected but the power option ticked, the button reads
        // "PRIMENI IZABRANO" and is enabled.
        PrimaryButton.IsEnabled = n > 0 || systemSelected;
    }

    // ---------------------------------------------------------- zatvaranje

    private async Task StartClosingAsync()
    {
        // `Selectable` is checked again so that only groups that may be closed are passed on,
        // whatever their `IsSelected` value says.
        var selected = _groups.Where(g => g.IsSelected && g.Selectable).ToList();
        bool doPower = _offerPower && ChkPower.IsChecked == true;
        bool doGameMode = _offerGameMode && ChkWinGameMode.IsChecked == true;
        if (selected.Count == 0 && !doPower && !doGameMode) return;

        // The confirmation list shows each app's warning next to its name, followed by one line
        // for each chosen system action.
        var lines = selected.Select(g => g.Warning.Length > 0 ? g.DisplayName + "  —  ⚠ " + g.Warning : g.DisplayName).ToList();
        if (doPower) lines.Add(Loc.T("Power plan → High performance (privremeno)"));
        if (doGameMode) lines.Add(Loc.T("Windows Game Mode → uključen"));
        bool go = MessageDialog.Show(this, Loc.T("Potvrdi optimizaciju"),
            selected.Count > 0
                ? Loc.T("Ovim aplikacijama biće poslat normalan zahtev za zatvaranje. Nesačuvan rad neće biti izgubljen — aplikacija će te pitati da ga sačuvaš. Sistemski i zaštićeni procesi se ne diraju.")
                : Loc.T("Biće primenjene samo izabrane Windows radnje."),
            Loc.T("Potvrdi i zatvori"), null, false, lines, true) == DialogChoice.Primary;
        if (!go) return;

        // From here on, closing the window only cancels; `_working` is cleared once the close
        // requests are done or the countdown has been cancelled.
        _working = true;
        ShowStage(Stage.Closing);
        // A new token for this phase, because the scan's token may already be cancelled and it
        // covers a finished phase.
        _cts = new CancellationTokenSource();
        var log = new ObservableCollection<string>();
        ClosingLog.ItemsSource = log;
        AppServices.Log.Info(Loc.T("Smart Boost"), Loc.T("Korisnik je potvrdio: {0} aplikacija, power plan: {1}, Windows Game Mode: {2}.", selected.Count, doPower, doGameMode));

        try
        {
            // A three-second countdown that can be cancelled, with progress 0, 10 and 20 for i =
            // 3, 2 and 1, before anything is changed.
            for (int i = 3; i > 0; i--)
            {
                ClosingTitle.Text = Loc.T("Zatvaranje počinje za {0}…", i);
                ClosingProgress.Value = (3 - i) * 10;
                await Task.Delay(1000, _cts.Token);
            }
        }
        catch (OperationCanceledException)
        {
            // `_result` is not null here because Review is reached only after the first
            // measurement created it; every selected app is recorded as Cancelled.
            _result.CancelledAll = true;
            AppServices.Log.Info(Loc.T("Smart Boost"), Loc.T("Otkazano pre početka — ništa nije promenjeno."));
            foreach (var g in selected)
                _result.Outcomes.Add(new CloseOutcome { App = g, Status = CloseStatus.Cancelled, Detail = Loc.T("Otkazano pre slanja zahteva.") });
            _working = false;
            // No after measurement is taken, so the results show "—" and a note that nothing was
            // measured.
            await FinishAsync(measure: false);
            return;
        }

        ClosingTitle.Text = Loc.T("Zatvaram izabrane aplikacije…");
        ClosingProgress.Value = 35;
        // System actions run before the apps are closed, and each success or failure is stored in
        // the result and shown in the live log.
        if (doPower)
        {
            var (okP, detailP, _) = AppServices.Power.SwitchWithUndo(PowerPlanService.HighPerformance);
            _result.SystemActions.Add(okP ? "✓ " + detailP : Loc.T("✗ Power plan nije promenjen: ") + detailP);
            log.Add(okP ? detailP : Loc.T("Power plan: ") + detailP);
        }
        if (doGameMode)
        {
            var (okG, detailG, _) = AppServices.WinGameMode.SetEnabled(true);
            _result.SystemActions.Add(okG ? "✓ " + detailG : Loc.T("✗ Windows Game Mode: ") + detailG);
            log.Add(okG ? detailG : Loc.T("Windows Game Mode: ") + detailG);
        }

        // The closer's progress messages go into the on-screen log as they are reported.
        var progress = new Progress<string>(s => log.Add(s));
        var outcomes = selected.Count > 0
            ? await AppServices.Closer.CloseGracefullyAsync(selected, progress, _cts.Token)
            : new List<CloseOutcome>();
        _result.Outcomes.AddRange(outcomes);
        ClosingProgress.Value = 80;
        _working = false;

        // Apps that resisted the polite close (NotClosed, Partial or NoWindow) reach the force list
        // only when they can be forced.
        var resisting = outcomes.Where(o => o.Status is CloseStatus.NotClosed or CloseStatus.Partial or CloseStatus.NoWindow && o.App.CanForce).ToList();
        // After a cancel the force step is skipped, even when some apps resisted, and the flow
        // goes straight to the after measurement.
        if (resisting.Count > 0 && !_cts.IsCancellationRequested)
        {
            // Each resisting outcome is wrapped in a `ForceItem` whose checkbox starts cleared, so
            // nothing is forced unless the user ticks it.
            _forceItems = resisting.Select(o => new ForceItem { Outcome = o }).ToList();
            ForceList.ItemsSource = _forceItems;
            ShowStage(Stage.Force);
        }
        else
        {
            await FinishAsync(measure: true);
        }
    }

    private async Task ForceSelectedAsync()
    {
        var targets = _forceItems.Where(f => f.Selected).Select(f => f.Outcome).ToList();
        // With nothing ticked, the primary button acts like Skip and goes straight to the after
        // measurement.
        if (targets.Count == 0) { await FinishAsync(measure: true); return; }

        bool go = MessageDialog.Show(this, Loc.T("Forsirano zatvaranje"),
            Loc.T("Izabrane aplikacije biće odmah ugašene. Sav nesačuvan rad u njima biće izgubljen. Da li si siguran?"),
            Loc.T("Da, forsiraj"), null, true, targets.Select(c => c.App.DisplayName), true) == DialogChoice.Primary;
        if (!go) return;

        _working = true;
        ShowStage(Stage.Busy);
        // Force-closing is given no token and cannot be cancelled, so the Busy stage's Cancel
        // button is hidden.
        SecondaryButton.Visibility = Visibility.Collapsed;
        BusyTitle.Text = Loc.T("Forsirano zatvaranje…");
        BusySub.Text = string.Join(", ", targets.Select(c => c.App.DisplayName));
        AppServices.Log.Warn("Forsirano", Loc.T("Korisnik je potvrdio forsirano zatvaranje: ") + BusySub.Text);
        await AppServices.Closer.ForceCloseAsync(targets);
        _working = false;
        await FinishAsync(measure: true);
    }

    private async Task FinishAsync(bool measure)
    {
        // Keeps a local reference so the awaits below all read and fill the same result object.
        var result = _result;
        if (measure)
        {
            ShowStage(Stage.Busy);
            SecondaryButton.Visibility = Visibility.Collapsed;
            // The after measurement is treated as work, so closing the window meanwhile is refused
            // rather than cutting the result short.
            _working = true;
            BusyTitle.Text = Loc.T("Merim stanje nakon optimizacije…");
            BusySub.Text = Loc.T("Kratka pauza da se sistem smiri, pa prosek CPU-a tokom 2 sekunde.");
            // A 1.5 s settle pause that cannot be cancelled comes before the two-second average,
            // so the delta is not taken while closing is still in progress.
            await Task.Delay(1500);
            result.After = await SystemMonitor.MeasureAsync(2000);
            _working = false;
            AppServices.Log.Info(Loc.T("Smart Boost"), Loc.T("Merenje POSLE: CPU {0:0.0}%, RAM {1:0.00} GB, procesa {2}. Zatvoreno: {3}, problema: {4}.", result.After.Cpu, result.After.RamUsedGb, result.After.ProcessCount, result.Closed, result.Problems));
        }
        ShowResults(result);
        // The finished result is passed to `AppServices` even when it was cancelled or not
        // measured.
        AppServices.SetLastBoost(result);
    }

    private void ShowResults(BoostResult r)
    {
        ShowStage(Stage.Results);
        // `After` is null when `FinishAsync` ran with measure false, which leads to the
        // placeholder branch below.
        var a = r.After;
        ResultsTitle.Text = r.CancelledAll ? Loc.T("Otkazano — ništa nije promenjeno") : Loc.T("Rezultati optimizacije");
        ResultsSub.Text = r.CancelledAll
            ? Loc.T("Nijedna aplikacija nije zatvorena i nijedno podešavanje nije menjano.")
            : Loc.T("{0:HH:mm:ss}  •  zatvoreno aplikacija: {1}  •  problema: {2}", r.Time, r.Closed, r.Problems);

        ResCpuBefore.Text = $"{r.Before.Cpu:0}%";
        ResRamBefore.Text = $"{r.Before.RamUsedGb:0.0} GB";
        if (a != null)
        {
            ResCpuAfter.Text = $"{a.Cpu:0}%";
            ResRamAfter.Text = $"{a.RamUsedGb:0.0} GB";
            double dCpu = a.Cpu - r.Before.Cpu;
            // RAM values are divided by 1024 twice to get MB, for example a drop from 6 442 450
            // 944 to 6 075 449 344 gives about −350 MB.
            double dRam = ((double)a.RamUsed - (double)r.Before.RamUsed) / 1024d / 1024d; // MB
            // Changes under half a percentage point count as noise. For example 40.0 → 37.2 gives
            // −2.8 and "▼ 2.8", while 40.0 → 40.3 shows "≈".
            ResCpuDelta.Text = dCpu <= -0.5 ? Loc.T("▼ {0:0.0} procentnih poena manje", Math.Abs(dCpu))
                              : dCpu >= 0.5 ? Loc.T("▲ {0:0.0} p.p. više (CPU varira — nije pogoršanje izazvano optimizacijom)", dCpu)
                              : Loc.T("≈ bez merljive razlike");
            ResCpuDelta.Foreground = dCpu <= -0.5 ? UiBrushes.Success : UiBrushes.Dim;
            // RAM uses a ±10 MB dead band, and only decreases are shown in the success colour.
            ResRamDelta.Text = dRam <= -10 ? Loc.T("▼ oslobođeno {0:0} MB", Math.Abs(dRam))
                             : dRam >= 10 ? Loc.T("▲ {0:0} MB više (druge aplikacije su u međuvremenu zauzele memoriju)", dRam)
                             : Loc.T("≈ bez merljive razlike");
            ResRamDelta.Foreground = dRam <= -10 ? UiBrushes.Success : UiBrushes.Dim;
            ResProcs.Text = $"{r.Before.ProcessCount} → {a.ProcessCount}";
        }
        else
        {
            ResCpuAfter.Text = "—"; ResRamAfter.Text = "—";
            ResCpuDelta.Text = Loc.T("Nije mereno (ništa nije promenjeno)"); ResRamDelta.Text = "";
            ResProcs.Text = r.Before.ProcessCount.ToString();
            ResCpuDelta.Foreground = UiBrushes.Dim;
        }
        ResClosed.Text = r.Closed.ToString();
        // Partial and NoWindow are counted as partial, NotClosed and Failed as failed; Closed
        // comes from the result's own count.
        ResPartial.Text = r.Outcomes.Count(o => o.Status is CloseStatus.Partial or CloseStatus.NoWindow).ToString();
        ResFailed.Text = r.Outcomes.Count(o => o.Status is CloseStatus.NotClosed or CloseStatus.Failed).ToString();
        ResultList.ItemsSource = r.Outcomes;
        SystemActionList.ItemsSource = r.SystemActions;

        // Closed and force-closed apps with a known path can be reopened; the reopen loop below
        // uses the same test.
        var reopenable = r.Outcomes.Where(o => o.Status is CloseStatus.Closed or CloseStatus.ForceClosed && o.App.Path != null).ToList();
        if (reopenable.Count > 0)
        {
            TertiaryButton.Content = Loc.T("Ponovo otvori zatvorene ({0}) — bez prethodnih tabova/parametara", reopenable.Count);
            TertiaryButton.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Runs only from the Results stage through the tertiary button, and only after the user
    /// confirms the dialog.
    /// </summary>
    private void ReopenClosed()
    {
        if (_result == null) return;
        if (MessageDialog.Show(this, Loc.T("Ponovo otvori aplikacije"),
                Loc.T("Lorvavo pokreće samo .exe fajl aplikacije. Ne čuva otvorene tabove, dokumente ni parametre sa kojima je aplikacija bila pokrenuta — neke aplikacije same vraćaju prethodnu sesiju, neke ne."),
                Loc.T("Otvori"), null, false, _result.Outcomes.Where(o => o.IsSuccess && o.App.Path != null).Select(o => o.App.DisplayName), true) != DialogChoice.Primary) return;
        // Each app is started on its own, so one failed start is logged and the rest still open.
        foreach (var o in _result.Outcomes.Where(o => o.Status is CloseStatus.Closed or CloseStatus.ForceClosed && o.App.Path != null))
        {
            try
            {
                // Shell execute with the exe's folder as the working directory starts the app
                // without arguments or its earlier session.
                Process.Start(new System.Diagnostics.ProcessStartInfo(o.App.Path) { UseShellExecute = true, WorkingDirectory = Path.GetDirectoryName(o.App.Path) });
                AppServices.Log.Info(Loc.T("Ponovno otvaranje"), Loc.T("{0} pokrenut ({1}).", o.App.DisplayName, o.App.Path));
            }
            catch (Exception ex) { AppServices.Log.Error(Loc.T("Ponovno otvaranje"), o.App.DisplayName + ": " + ex.Message); }
        }
        // The button is hidden afterwards, so one results screen can reopen the apps only once.
        TertiaryButton.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Čuva trenutni izbor kao korisničku „Moja lista", koja se unapred bira u
    /// Game Mode-u i Background Cleaner-u.
    /// </summary>
    private void SaveSelectionAsList()
    {
        // `Distinct` removes keys shared by more than one group; an empty selection is rejected
        // and leaves the saved list unchanged.
        var keys = _groups.Where(g => g.IsSelected).Select(g => g.Key).Distinct().ToList();
        if (keys.Count == 0)
        {
            MessageDialog.Show(this, Loc.T("Ništa nije izabrano"), Loc.T("Izaberi aplikacije koje želiš da sačuvaš kao listu za zatvaranje pre igranja."), Loc.T("U redu"), null, false, null, false);
            return;
        }
        var list = AppServices.Settings.Data.PreGameList;
        // The saved list is replaced completely, not merged, and is then saved to disk.
        list.Clear();
        list.AddRange(keys);
        AppServices.Settings.Save();
        // Every group's saved-list flag is updated so the list shown reflects the new membership
        // right away.
        foreach (var g in _groups) g.InSavedList = keys.Contains(g.Key);
        AppServices.Log.Info(Loc.T("Moja lista"), Loc.T("Sačuvana lista pre igranja: ") + string.Join(", ", keys));
        MessageDialog.Show(this, Loc.T("Lista sačuvana"), Loc.T("Ove aplikacije će biti unapred izabrane u Game Mode-u i Background Cleaner-u:"), Loc.T("U redu"), null, false, keys, false);
    }

    // ------------------------------------------------------------- eventi

    private async void Primary_Click(object sender, RoutedEventArgs e)
    {
        switch (_stage)
        {
            case Stage.Review: await StartClosingAsync(); break;
            case Stage.Force: await ForceSelectedAsync(); break;
            // Setting `DialogResult` closes the modal window and reports success to whoever opened
            // it.
            case Stage.Results: DialogResult = true; break;
        }
    }

    private async void Secondary_Click(object sender, RoutedEventArgs e)
    {
        switch (_stage)
        {
            case Stage.Busy:
            case Stage.Review:
                _cts?.Cancel();
                // In Busy only the token is cancelled; the scan's catch block then closes the
                // window. Review has no running work, so it closes directly.
                if (_stage == Stage.Review) Close();
                break;
            case Stage.Closing:
                _cts?.Cancel();
                // Cancelling here only stops the countdown or the closer; the flow still runs to
                // the results.
                ClosingTitle.Text = Loc.T("Otkazujem… (zahtevi koji su već poslati ne mogu se povući)");
                AppServices.Log.Warn(Loc.T("Smart Boost"), Loc.T("Korisnik je otkazao zatvaranje."));
                break;
            case Stage.Force:
                AppServices.Log.Info("Forsirano", Loc.T("Korisnik je preskočio forsirano zatvaranje."));
                // Skipping still measures, because some apps may already have closed politely.
                await FinishAsync(measure: true);
                break;
        }
    }

    private void Tertiary_Click(object sender, RoutedEventArgs e)
    {
        // The same button saves the list in Review and reopens apps in Results; in any other stage
        // it does nothing.
        if (_stage == Stage.Review) SaveSelectionAsList();
        else if (_stage == Stage.Results) ReopenClosed();
    }

    private void ShowProtected_Changed(object sender, RoutedEventArgs e) => _view?.Refresh();

    private void CloseX_Click(object sender, RoutedEventArgs e)
    {
        // The X in the Closing stage cancels instead of closing, matching the Cancel button, so
        // the flow can finish and report.
        if (_stage == Stage.Closing) _cts?.Cancel();
        else Close();
    }

    private void OnClosing(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        // Radnja u toku se jedino otkazuje; prozor se zatvara tek kad tok sam završi,
        // da ne ostane „pola-urađeno" stanje.
        if (_working)
        {
            _cts?.Cancel();
            // `e.Cancel` keeps the window open; the user can close it once the running step is
            // done and `_working` is false.
            e.Cancel = true;
            return;
        }
        _closing = true;
        _cts?.Cancel();
        // A run that has no after measurement, no outcomes and is not already cancelled is marked
        // as fully cancelled, so the published result does not look like a finished boost.
        if (_result != null && _result.After == null && !_result.CancelledAll && _result.Outcomes.Count == 0)
            _result.CancelledAll = true;
    }

    /// <summary>Stavka za forsiranje (aplikacija koja nije odreagovala na tihi zahtev).</summary>
    public sealed class ForceItem : ObservableObject
    {
        private bool _selected;
        /// <summary>
        /// The resisting outcome from the polite close; forcing passes this same object to the
        /// closer.
        /// </summary>
        public required CloseOutcome Outcome { get; init; }
        public string Name => Outcome.App.DisplayName;
        public string Detail => Outcome.Detail;
        /// <summary>
        /// `Set` raises the change notification so the force list's checkbox stays bound to this
        /// value.
        /// </summary>
        public bool Selected { get => _selected; set => Set(ref _selected, value); }
    }
}
