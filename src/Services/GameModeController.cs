using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using Lorvavo.Models;

namespace Lorvavo.Services;

/// <summary>Game Mode: privremene promene (Windows Game Mode, power plan, prioritet igre, zatvaranje aplikacija) koje se vraćaju na kraju sesije.</summary>
public sealed class GameModeController : ObservableObject
{
    private bool _isActive;
    public bool IsActive { get => _isActive; private set => Set(ref _isActive, value); }

    public ObservableCollection<StatusItem> Status { get; } = [];

    private readonly List<ChangeRecord> _sessionChanges = new();

    /// <summary>Zatvaranje aplikacija kod ručno pokrenute sesije (postavlja ga UI).</summary>
    public Func<IReadOnlyCollection<string>, Task<BoostResult>>? CloseAppsHandler { get; set; }

    /// <summary>Zaustavlja sesiju i vraća privremene promene.</summary>
    public void StopAndUndo()
    {
        // Cancelling first stops WatchAsync, so it cannot run its own undo and reopen after this
        // manual stop.
        _watch?.Cancel();
        _watch = null;
        // Only undoes when something was active or recorded; a stop on an idle controller writes
        // no "nothing to undo" status.
        if (IsActive || _sessionChanges.Count > 0) UndoSession(Loc.T("STOP / UNDO"));
        IsActive = false;
        AutoSession = false;
    }

    private CancellationTokenSource? _watch;

    private void Add(StatusItem s)
    {
        Status.Add(s);
        // The log level is derived from the status colour, so a new colour not listed here is
        // logged as Info.
        LogLevel level = s.Color == UiBrushes.Danger ? LogLevel.Error
                       : s.Color == UiBrushes.Warning ? LogLevel.Warning
                       : s.Color == UiBrushes.Success ? LogLevel.Success
                       : LogLevel.Info;
        AppServices.Log.Write(level, Loc.T("Game Mode"), string.IsNullOrEmpty(s.Detail) ? s.Title : s.Title + " — " + s.Detail);
    }

    /// <summary>Aplikacije koje je Game Mode zatvorio ove sesije (putanja za ponovno otvaranje na kraju).</summary>
    private List<(string Name, string Path)> _closedApps = [];

    // ====================================================================
    //  AUTO BOOST — pokretanje/zavrsetak igre bez klika u Lorvavo-u
    // ====================================================================

    /// <summary>PID igre kada je sesiju pokrenuo Auto Boost (da se ne zatvori sam sebi).</summary>
    private int _autoPid;

    /// <summary>Da li je Auto Boost aktivan ovih sesija (Game Mode pokrenut automatski).</summary>
    public bool AutoSession { get; private set; }

    /// <summary>Da se "ponovo otvaranje" zatvorenih apps radi i pri auto kraju.</summary>
    private bool _autoReopen;

    /// <summary>Da li je auto sesija već u procesu pokretanja (da brz EXIT ne ode u prazno).</summary>
    private bool _autoStarting;
    /// <summary>
    /// Set by AutoEnd while _autoStarting is true; AutoStartAsync consumes it once activation
    /// finishes.
    /// </summary>
    private bool _autoEndPending;

    /// <summary>Pokreće Game Mode sesiju. <paramref name="auto"/> != null → Auto Boost (pokrenut automatski iz
    /// <see cref="AutoStartAsync"/>; sam prati do kraja igre).</summary>
    public async Task ActivateAsync(GameEntry? game, GameModeOptions o, GameSession? auto = null)
    {
        // A second activation while a session runs is ignored, so the first session's change list
        // is never overwritten.
        if (IsActive) return;
        try
        {
            await ActivateCoreAsync(game, o, auto);
        }
        catch (Exception ex)
        {
            // Nikad ne sme da zastane napola aktivan.
            Add(StatusItem.Fail(Loc.T("Greška u Game Mode-u"), ex.Message));
            // If any change was already recorded the session stays active, so STOP / UNDO can
            // still roll it back after a partial failure.
            if (_sessionChanges.Count == 0) IsActive = false;
        }
    }

    private async Task ActivateCoreAsync(GameEntry? game, GameModeOptions o, GameSession? auto)
    {
        // Clearing the change list here relies on IsActive having been false, i.e. a previous
        // session was already undone or had nothing to undo.
        Status.Clear();
        _sessionChanges.Clear();
        _closedApps = [];
        // Set before any change is made, so a concurrent activation returns early and StopAndUndo
        // sees the session.
        IsActive = true;
        AutoSession = auto != null;
        _autoPid = auto?.Pid ?? 0;
        if (auto != null) Add(StatusItem.Info(Loc.T("Auto Boost: prepoznata igra {0}", auto.Name), Loc.T("Game Mode je pokrenut automatski.")));
        else Add(StatusItem.Info(Loc.T("Game Mode pokrenut"), game != null ? Loc.T("Igra: {0}", game.Name) : Loc.T("Bez izabrane igre")));

        // 1) Windows Game Mode — uključuje se samo ako je bio isključen.
        var (enabled, onByDefault) = AppServices.WinGameMode.GetStatus();
        // When Game Mode is already on nothing is recorded, so undo never turns off a setting the
        // user had chosen.
        if (enabled)
        {
            Add(StatusItem.Ok(Loc.T("Windows Game Mode je uključen"), onByDefault ? Loc.T("Već je bio uključen — nije menjano.") : Loc.T("Podrazumevano Windows podešavanje — nije menjano.")));
        }
        else if (o.EnsureWindowsGameMode)
        {
            var (ok, why, change) = AppServices.WinGameMode.SetEnabled(true);
            if (ok && change != null) { _sessionChanges.Add(change); Add(StatusItem.Ok(Loc.T("Windows Game Mode uključen"), Loc.T("Biće vraćen na isključen pri STOP / UNDO."))); }
            else Add(StatusItem.Fail(Loc.T("Windows Game Mode nije uključen"), why));
        }
        else Add(StatusItem.Info(Loc.T("Windows Game Mode je isključen"), Loc.T("Nije menjano (opcija nije izabrana).")));

        // 2) User-approved close list prvo, da se RAM meri nakon zatvaranja.
        if (o.CloseList)
        {
            var keys = o.CloseKeys.ToList();
            if (keys.Count == 0) Add(StatusItem.Warn(Loc.T("Lista aplikacija za zatvaranje je prazna"), Loc.T("Dodaj aplikacije u sekciji Background Cleaner.")));
            else
            {
                // Auto sessions close without asking the user; manual ones go through the UI
                // handler, and if that handler is unset nothing is closed and no status is added.
                var closer = auto != null ? CloseQuietlyAsync : CloseAppsHandler;
                if (closer != null)
                {
                    var r = await closer(keys);
                    // A null result is treated the same as a full cancel.
                    if (r == null || r.CancelledAll) Add(StatusItem.Warn(Loc.T("Zatvaranje aplikacija je otkazano"), Loc.T("Nijedna aplikacija nije zatvorena.")));
                    else
                    {
                        var detail = r.After is null ? "" : $"RAM: {r.Before.RamUsedGb:0.0} → {r.After.RamUsedGb:0.0} GB, CPU: {r.Before.Cpu:0}% → {r.After.Cpu:0}%";
                        if (r.Problems > 0) detail += " • " + Loc.T("Nije zatvoreno / problem: {0}", r.Problems);
                        // Pamti (putanja .exe) zatvorene aplikacije = korisničko odobrenje za ponovno otvaranje.
                        _closedApps = r.Outcomes.Where(x => x.Status is CloseStatus.Closed or CloseStatus.AlreadyClosed && x.App.Path != null)
                                                .Select(x => (x.App.DisplayName, x.App.Path!)).ToList();
                        Add(r.Problems > 0 ? StatusItem.Warn(Loc.T("Zatvoreno aplikacija: {0}", r.Closed), detail)
                                           : StatusItem.Ok(Loc.T("Zatvoreno aplikacija: {0}", r.Closed), detail));
                    }
                }
            }
        }

        // 3) Power plan — switch s undo-om.
        if (o.HighPerformance)
        {
            var plans = AppServices.Power.GetPlans();
            // Switching is attempted only if the High performance plan already exists; no new plan
            // is created.
            if (plans.All(p => p.Id != PowerPlanService.HighPerformance)) Add(StatusItem.Warn(Loc.T("High performance plan ne postoji na ovom sistemu"), Loc.T("Lorvavo ne pravi nove power planove. Plan nije menjan.")));
            else
            {
                var (ok, why, change) = AppServices.Power.SwitchWithUndo(PowerPlanService.HighPerformance);
                // A change is recorded whenever one is returned, even when the switch reports
                // failure, so undo can still restore the previous plan.
                if (change != null) _sessionChanges.Add(change);
                Add(ok ? StatusItem.Ok(Loc.T("Power plan"), why) : StatusItem.Fail(Loc.T("Power plan nije promenjen"), why));
            }
        }

        // 4) Auto Boost: igra već radi — prioritet odmah; inače pokretanje izabrane igre.
        if (auto != null)
        {
            // Auto: proces već radi — odmah traži prioritet (bez čekanja scan ciklusa).
            if (o.HighPriority)
            {
                DateTime? start = null;
                // Start time is best-effort; if the process has already exited or access is denied
                // it stays null.
                try { using var p = Process.GetProcessById(auto.Pid); start = p.StartTime; } catch { }
                SetHighPriority(new ProcInfo { Pid = auto.Pid, Name = auto.ExeName, Path = auto.ExePath, StartTime = start });
            }
            // Read later by AutoEnd, which has no options of its own.
            _autoReopen = o.ReopenApps;
            Add(StatusItem.Info(Loc.T("Auto Boost čeka da zatvoriš igru"), Loc.T("Tada se privremene promene same vraćaju.")));
            // Auto sessions skip launching and the watcher; AutoEnd, called from outside, ends
            // them.
            return;        // auto sesiju završava AutoEnd.
        }
        if (game != null && o.Launch)
        {
            var (okLaunch, whyLaunch) = GameLibrary.Launch(game);
            Add(okLaunch ? StatusItem.Ok(Loc.T("Igra pokrenuta: {0}", game.Name), whyLaunch) : StatusItem.Fail(Loc.T("Pokretanje igre nije uspelo"), whyLaunch));
        }
        else if (game == null) Add(StatusItem.Info(Loc.T("Nije izabrana igra"), Loc.T("Prioritet igre i automatsko vraćanje rade samo uz izabranu igru.")));

        // 5) Realan FPS pre/posle nije dostupan u aplikaciji — bez lažnog broja.
        Add(StatusItem.Info(Loc.T("FPS nije meren"), Loc.T("Game Mode ne meri FPS — za stvarno merenje pre/posle koristi stranicu FPS test.")));

        // 6) Prioritet igre + auto-restore pri zavrsetku procesa.
        if (game != null && (o.HighPriority || o.AutoRestore)) { _watch = new CancellationTokenSource(); _ = WatchAsync(game, o, _watch.Token); }
        else if (_sessionChanges.Count == 0) IsActive = false;
    }

    private async Task WatchAsync(GameEntry game, GameModeOptions o, CancellationToken ct)
    {
        try
        {
            Add(StatusItem.Info(Loc.T("Čekam da se igra pokrene…"), Loc.T("Tražim proces igre do 3 minuta.")));
            ProcInfo? gp = null;
            // Local time is used for the three-minute deadline; a clock change shortens or
            // lengthens the wait.
            var deadline = DateTime.Now.AddMinutes(3);
            while (!ct.IsCancellationRequested && DateTime.Now < deadline)
            {
                var scan = await AppServices.Scanner.ScanAsync(measure: false, ct);
                gp = GameLibrary.FindRunning(game, scan.Processes);
                if (gp != null) break;
                // Scans every 2.5 s, so at most about 72 scans before the 3-minute deadline.
                await Task.Delay(2500, ct);
            }
            // Without a found process there is nothing to wait for; the session stays active only
            // if changes need a manual undo.
            if (gp == null) { Add(StatusItem.Warn(Loc.T("Proces igre nije pronađen"), Loc.T("Prioritet nije menjan. Ako igra radi, proveri putanju igre u biblioteci."))); if (_sessionChanges.Count == 0) IsActive = false; return; }
            Add(StatusItem.Ok(Loc.T("Igra detektovana: {0}", Path.GetFileName(gp.Path)), $"PID {gp.Pid}"));

            if (o.HighPriority) SetHighPriority(gp);

            await WaitForExitAsync(gp, ct);
            Add(StatusItem.Info(Loc.T("Igra je zatvorena"), ""));
            // Najpre ponovo otvori apps (računa se kao zatvaranje ove sesije), pa tek onda undo.
            bool reopenedNow = o.ReopenApps && _closedApps.Count > 0;
            if (reopenedNow) ReopenClosedApps();
            // Without AutoRestore the changes stay recorded and the session stays active until
            // STOP / UNDO, so a new activation cannot clear them unrestored.
            if (o.AutoRestore) UndoSession(Loc.T("automatski, nakon zatvaranja igre"), reopenedNow);
            if (_sessionChanges.Count == 0) IsActive = false;
        }
        catch (OperationCanceledException) { /* STOP */ }
        catch (Exception ex) { Add(StatusItem.Fail(Loc.T("Greška u praćenju igre"), ex.Message)); }
    }

    /// <summary>Pokušava High priority nad procesom igre i beleži promenu (sa undo-om).</summary>
    private void SetHighPriority(ProcInfo gp)
    {
        try
        {
            using var p = Process.GetProcessById(gp.Pid);
            var before = p.PriorityClass;
            // High and RealTime are left untouched, and nothing is recorded, so undo never lowers
            // a priority it did not set.
            if (before == ProcessPriorityClass.High) { Add(StatusItem.Info(Loc.T("Prioritet igre je već High"), Loc.T("Nije menjano."))); return; }
            if (before == ProcessPriorityClass.RealTime) { Add(StatusItem.Warn(Loc.T("Igra je na Realtime prioritetu"), Loc.T("Lorvavo ne koristi Realtime i ne dira ovo podešavanje."))); return; }
            p.PriorityClass = ProcessPriorityClass.High;
            // Refresh discards the cached value so the check below reads the real class Windows
            // applied.
            p.Refresh();
            if (p.PriorityClass != ProcessPriorityClass.High) { Add(StatusItem.Fail(Loc.T("Prioritet nije promenjen"), Loc.T("Windows nije prihvatio promenu."))); return; }
            // Beleži tek posle uspešne promene.
            var ch = AppServices.Changes.Add(new ChangeRecord { Kind = ChangeKind.ProcessPriority, Description = Loc.T("Prioritet {0}: {1} → High", Path.GetFileName(gp.Path), before), Pid = gp.Pid, ProcessStart = gp.StartTime, ProcessName = Path.GetFileName(gp.Path), OriginalPriority = before.ToString() });
            _sessionChanges.Add(ch);
            Add(StatusItem.Ok(Loc.T("Prioritet igre postavljen na High"), Loc.T("Prethodno: {0}. Vraća se pri STOP / UNDO.", before)));
        }
        catch (Exception ex)
        {
            Add(StatusItem.Fail(Loc.T("Prioritet igre nije promenjen"),
                Loc.T("Windows ili zaštita igre su odbili promenu ({0}). To je normalno kod nekih anti-cheat sistema — Lorvavo ih ne zaobilazi.", ex.Message)));
        }
    }

    private static async Task WaitForExitAsync(ProcInfo gp, CancellationToken ct)
    {
        // Ako proces nije dostupan za čekanje, periodično proverava da li je još živ.
        try { using var p = Process.GetProcessById(gp.Pid); await p.WaitForExitAsync(ct); return; } catch (OperationCanceledException) { throw; } catch { }
        while (AppCloser.IsAlive(gp)) await Task.Delay(3000, ct);
    }

    /// <summary>
    /// Ponovo otvara aplikacije koje je Game Mode zatvorio tokom ove sesije (samo one koje je korisnik
    /// odobrio — to je spisak za zatvaranje). Pokreće samo .exe; prethodni tabovi/parametri se ne vraćaju.
    /// Zove se na kraju sesije, a <see cref="AutoEnd"/> to radi i kad se igra zatvori sama.
    /// </summary>
    private void ReopenClosedApps()
    {
        if (_closedApps.Count == 0) return;
        var reopened = new List<string>();
        foreach (var (name, path) in _closedApps)
        {
            try
            {
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true, WorkingDirectory = Path.GetDirectoryName(path) });
                reopened.Add(name);
            }
            catch (Exception ex) { Add(StatusItem.Fail(Loc.T("Nije ponovo otvoreno: {0}", name), ex.Message)); }
        }
        if (reopened.Count > 0) Add(StatusItem.Ok(Loc.T("Ponovo otvoreno: {0}", string.Join(", ", reopened)), Loc.T("Pokrenut je samo .exe — prethodni tabovi i parametri se možda neće vratiti.")));
        // The list is cleared even when some starts failed, so a later end of session never
        // launches them a second time.
        _closedApps.Clear();
    }

    private void UndoSession(string why, bool appsReopened = false)
    {
        // Posebno vraća podešavanja iz ove sesije; ostale promene ostaju u LIVE dnevniku.
        var toUndo = _sessionChanges.Where(AppServices.Changes.Contains).Reverse().ToList();
        if (toUndo.Count == 0) Add(StatusItem.Info(Loc.T("Nema privremenih promena za vraćanje"), why));
        foreach (var ch in toUndo)
        {
            var (ok, msg) = AppServices.Changes.Undo(ch);
            // Per-change results go to Status directly and are not written to the log.
            Status.Add(ok ? StatusItem.Ok(Loc.T("Vraćeno: ") + ch.Description, msg) : StatusItem.Fail(Loc.T("Nije vraćeno: ") + ch.Description, msg));
        }
        _sessionChanges.Clear();
        Add(StatusItem.Info(Loc.T("Game Mode zaustavljen"), appsReopened ? "" : Loc.T("Zatvorene aplikacije se ne pokreću ponovo automatski.")));
    }

    /// <summary>Auto Boost kraj: igra se zatvorila → privremene promene se same vraćaju.</summary>
    public void AutoEnd()
    {
        // Ako Auto Boost još nije završio pokretanje (vrlo brz ulaz-izlaz iz igre), kraj ide posle.
        if (_autoStarting) { _autoEndPending = true; return; }
        // Ignores an end for a manual session or for one already stopped.
        if (!AutoSession || !IsActive) return;
        Add(StatusItem.Info(Loc.T("Igra je zatvorena"), ""));
        // Najpre ponovo otvori apps (računa se kao zatvaranje ove sesije), pa tek onda undo.
        bool reopened = _autoReopen && _closedApps.Count > 0;
        if (reopened) ReopenClosedApps();
        UndoSession(Loc.T("Auto Boost, nakon zatvaranja igre"), reopened);
        IsActive = false;
        AutoSession = false;
    }

    /// <summary>Neprekidni scan detektuje pokretanje igre iz liste → Game Mode telo.</summary>
    public async Task AutoStartAsync(GameSession s)
    {
        if (!Features.AutoBoost) return;                 // Samo Full verzija
        // A running session, manual or auto, blocks a new auto start.
        if (!AppServices.Settings.Data.AutoBoost || IsActive) return;
        var cfg = AppServices.Settings.Data;
        // Koji unos igre; opcije Game Mode-a iz profila igre (globalna podešavanja kao fallback).
        var ge = cfg.Games.FirstOrDefault(g => g.ExePath != null && g.ExePath.Equals(s.ExePath, StringComparison.OrdinalIgnoreCase))
                 ?? cfg.Games.FirstOrDefault(g => { var d = GameLibrary.NormalizeDir(g.InstallDir); return d != null && s.ExePath.StartsWith(d, StringComparison.OrdinalIgnoreCase); });
        var prof = ge?.Profile;
        var o = new GameModeOptions
        {
            CloseList = prof?.CloseApps ?? cfg.GmCloseList,
            EnsureWindowsGameMode = prof?.WindowsGameMode ?? cfg.GmWindowsGameMode,
            HighPerformance = prof?.HighPerformance ?? cfg.GmHighPerformance,
            HighPriority = prof?.HighPriority ?? cfg.GmHighPriority,
            ReopenApps = prof?.ReopenApps ?? true,
            CloseKeys = prof != null && prof.UseOwnList
                ? prof.CloseList.ToList()                                  // SAMO profilova lista
                : cfg.PreGameList.ToList(),                                // globalni Pre-Game spisak
        };
        // Marks the start window so AutoEnd is deferred instead of finding IsActive set with the
        // setup half done.
        _autoStarting = true;
        try { await ActivateAsync(ge, o, s); }
        finally
        {
            _autoStarting = false;
        }
        // Ako se igra završila dok je Auto Boost još pokretao — završi sada.
        if (_autoEndPending) { _autoEndPending = false; AutoEnd(); }
    }

    /// <summary>
    /// Tiho zatvaranje za Auto Boost: bez potvrde korisnika. Proces igre (PID iz sesije) ne ulazi u plan.
    /// </summary>
    private async Task<BoostResult> CloseQuietlyAsync(IReadOnlyCollection<string> keys)
    {
        // Snimak RAM/CPU pre zatvaranja (merenje 1s).
        var before = await SystemMonitor.MeasureAsync(1000);
        var scan = await AppServices.Scanner.ScanAsync(measure: false);
        var wanted = new HashSet<string>(keys, StringComparer.OrdinalIgnoreCase);
        var groups = scan.Groups
            .Where(g => g.Selectable && wanted.Contains(g.Key) && g.Processes.All(p => p.Pid != _autoPid))
            .ToList();
        var result = new BoostResult { Before = before, Mode = "AutoBoost" };
        // With nothing to close, After stays null and the status shows no RAM/CPU line.
        if (groups.Count == 0) return result;
        result.Outcomes.AddRange(await AppServices.Closer.CloseGracefullyAsync(groups));
        result.After = await SystemMonitor.MeasureAsync(1000);
        return result;
    }
}
