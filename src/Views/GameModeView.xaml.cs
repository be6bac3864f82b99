/*
 * Drives a WPF page that keeps a library of games, each with its own Game Mode options, and starts
 * or stops Game Mode through the shared controller. OnShown fills the game list and then loads the
 * selected game's profile into the checkboxes. Checkbox edits are written by SaveProfile into that
 * profile and also into the global Gm* settings. Activate_Click builds GameModeOptions from the
 * checkboxes and the current close list and hands them to the controller, which calls back into
 * CloseAppsAsync to show the closing window. The _loading flag marks changes made by code so that
 * the change handlers ignore them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Lorvavo.Models;
using Lorvavo.Services;
using Lorvavo.Windows;

namespace Lorvavo.Views;

/// <summary>
/// Game Mode stranica: zatvaranje aplikacija, Windows Game Mode,
/// visoke performanse plana napajanja, visok prioritet, auto-restore — uz prethodnu
/// listu i potvrdu. Nadzor pokrenutog procesa.
/// </summary>
public partial class GameModeView : UserControl, IPageView
{
    /// <summary>
    /// Set while code, not the user, changes list selection or checkboxes; AutoBoost_Changed,
    /// ListMode_Changed, GamesList_SelectionChanged and SaveProfile return at once while it is
    /// true, so a refill does not get saved back over itself.
    /// </summary>
    private bool _loading;

    public GameModeController Controller => AppServices.GameMode;

    public GameModeView()
    {
        InitializeComponent();
        StatusList.ItemsSource = Controller.Status;
        // The empty placeholder is recomputed only when the collection changes, not when the view
        // is built.
        Controller.Status.CollectionChanged += (_, _) =>
            StatusEmpty.Visibility = Controller.Status.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        // Only changes to IsActive refresh the buttons; other controller properties are ignored
        // here.
        Controller.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(GameModeController.IsActive)) UpdateButtons(); };
        // The controller is shared through AppServices, so each new view replaces the handler, and
        // the closing window is owned by the most recently built view.
        Controller.CloseAppsHandler = CloseAppsAsync;
        SizeChanged += (_, _) => ApplyLayout();
        Loc.Apply(this);
        UpdateButtons();
    }

    public void OnShown()
    {
        // RefreshList must run first: it restores the selection under _loading, and LoadProfile
        // then reads that selection to fill the checkboxes.
        RefreshList();
        LoadProfile();
        // The checkbox is set under _loading so that restoring the saved value does not open the
        // confirmation dialog in AutoBoost_Changed.
        _loading = true;
        AutoBoostCard.Visibility = Features.AutoBoost ? Visibility.Visible : Visibility.Collapsed;
        OptAutoBoost.IsChecked = AppServices.Settings.Data.AutoBoost;
        _loading = false;
        UpdateButtons();
    }

    // ---------- Auto Boost kao default ----------

    private void AutoBoost_Changed(object sender, RoutedEventArgs e)
    {
        if (_loading) return;
        bool on = OptAutoBoost.IsChecked == true;
        if (on)
        {
            // Uključenje: korisnik još jednom vidi šta se dešava pre nego što tako postane default.
            SaveProfile();
            var pre = AppServices.Settings.Data.PreGameList;
            var lines = new List<string>
            {
                pre.Count > 0 && AppServices.Settings.Data.GmCloseList
                    ? Loc.T("Zatvara se (opšta lista): {0}", string.Join(", ", pre))
                    : Loc.T("Aplikacije se ne zatvaraju (lista je prazna ili opcija nije izabrana)."),
                Loc.T("Igre sa posebnim podešavanjima koriste svoja podešavanja."),
            };
            // Any result other than Primary counts as a refusal; the box is unchecked under _loading and
            // the setting stays off.
            if (MessageDialog.Show(Window.GetWindow(this), Loc.T("Uključi Auto Boost"),
                    Loc.T("Svaki put kad Lorvavo prepozna igru, Game Mode će se sam pokrenuti sa podešavanjima ispod. Aplikacije dobijaju normalan zahtev za zatvaranje, kao klik na X — nesačuvan rad se ne gubi i ništa se ne gasi na silu. Kad zatvoriš igru, privremene promene se vraćaju."),
                    Loc.T("Uključi Auto Boost"), lines: lines, dontRemember: true) != DialogChoice.Primary)
            {
                _loading = true;
                OptAutoBoost.IsChecked = false;
                _loading = false;
                return;
            }
        }
        // Turning it off needs no confirmation and goes straight to saving.
        AppServices.Settings.Data.AutoBoost = on;
        AppServices.Settings.Save();
        AppServices.Log.Info("Auto Boost", on ? Loc.T("Auto Boost je uključen.") : Loc.T("Auto Boost je isključen."));
        // Overlay may be null, in which case no refresh happens.
        AppServices.Overlay?.Refresh();
    }

    public void OnHidden() => SaveProfile();

    private void ApplyLayout()
    {
        // Below 980 px the right column collapses to zero width and the control column moves to
        // column 0, row 2, under the library card. For example, at 900 px wide the margins also
        // drop the 8 px gap between the two cards.
        bool narrow = ActualWidth < 980;
        RightCol.Width = narrow ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
        Grid.SetColumn(ControlColumn, narrow ? 0 : 1);
        Grid.SetRow(ControlColumn, narrow ? 2 : 1);
        LibraryCard.Margin = narrow ? new Thickness(0, 0, 0, 16) : new Thickness(0, 0, 8, 16);
        ControlColumn.Margin = narrow ? new Thickness(0) : new Thickness(8, 0, 0, 0);
    }

    private GameEntry SelectedGame => GamesList.SelectedItem as GameEntry;

    // ---------- Biblioteka ----------

    private void RefreshList()
    {
        _loading = true;
        // A new list sorted by name is built on each call, so ItemsSource is replaced rather than
        // updated.
        var list = AppServices.Settings.Data.Games.OrderBy(g => g.Name).ToList();
        GamesList.ItemsSource = list;
        // The selection is restored by SelectedGameId; if no game has that id, for example after
        // removal, nothing is selected.
        GamesList.SelectedItem = list.FirstOrDefault(g => g.Id == AppServices.Settings.Data.SelectedGameId);
        NoGamesText.Visibility = list.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        GamesList.Visibility = list.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        // With no games the count text is empty rather than "0".
        GameCountText.Text = list.Count > 0 ? Loc.T("{0} igara", list.Count) : "";
        _loading = false;
        UpdateSelectedText();
    }

    /// <summary>Profil za prikazanu igru; bez izabrane igre koriste se podrazumevane (uključene) opcije.</summary>
    private GameProfile CurrentProfile()
    {
        var game = SelectedGame;
        // The ??= attaches a profile built from the global defaults to the game the first time, so
        // later calls return that same object. Without a selected game, a fresh profile is
        // returned on each call and edits to it are not kept.
        return game != null ? (game.Profile ??= DefaultProfile()) : DefaultProfile();
    }

    private static GameProfile DefaultProfile()
    {
        var s = AppServices.Settings.Data;
        return new GameProfile
        {
            CloseApps = s.GmCloseList, WindowsGameMode = s.GmWindowsGameMode, HighPerformance = s.GmHighPerformance,
            HighPriority = s.GmHighPriority, Launch = s.GmLaunch, AutoRestore = s.GmAutoRestore,
            ReopenApps = true,
        };
    }

    private void LoadProfile()
    {
        _loading = true;
        var p = CurrentProfile();
        OptClose.IsChecked = p.CloseApps;
        OptWinGm.IsChecked = p.WindowsGameMode;
        OptPower.IsChecked = p.HighPerformance;
        OptPriority.IsChecked = p.HighPriority;
        OptLaunch.IsChecked = p.Launch;
        OptRestore.IsChecked = p.AutoRestore;
        OptReopen.IsChecked = p.ReopenApps;
        ListOwn.IsChecked = p.UseOwnList;
        ListGlobal.IsChecked = !p.UseOwnList;
        bool hasGame = SelectedGame != null;
        // Without a game only the global list can be chosen, matching CloseKeysForCurrent, which
        // ignores UseOwnList when nothing is selected.
        ListOwn.IsEnabled = hasGame;
        ProfileNote.Text = hasGame
            ? Loc.T("Podešavanja ispod se pamte posebno za igru „{0}”.", SelectedGame.Name)
            : Loc.T("Izaberi igru — podešavanja se pamte posebno za svaku igru.");
        _loading = false;
        RefreshOptionHints();
    }

    private void SaveProfile()
    {
        if (_loading) return;
        var s = AppServices.Settings.Data;
        // When no game is selected p stays null and only the global values below are written;
        // ReopenApps and UseOwnList then have nowhere to go.
        var p = SelectedGame != null ? CurrentProfile() : null;
        bool close = OptClose.IsChecked == true, winGm = OptWinGm.IsChecked == true,
             perf = OptPower.IsChecked == true, prio = OptPriority.IsChecked == true,
             launch = OptLaunch.IsChecked == true, restore = OptRestore.IsChecked == true;
        if (p != null)
        {
            p.CloseApps = close; p.WindowsGameMode = winGm; p.HighPerformance = perf;
            p.HighPriority = prio; p.Launch = launch; p.AutoRestore = restore;
            p.ReopenApps = OptReopen.IsChecked == true;
            p.UseOwnList = ListOwn.IsChecked == true;
        }
        // Globalne vrednosti čuvaju se uvek (fallback za igru bez posebnog profila, tj. Quick Boost/tray).
        s.GmCloseList = close; s.GmWindowsGameMode = winGm; s.GmHighPerformance = perf;
        s.GmHighPriority = prio; s.GmLaunch = launch; s.GmAutoRestore = restore;
        AppServices.Settings.Save();
    }

    /// <summary>Lista zatvaranja koja će se prikazati: posebna za igru ili opšta „pre igranja".</summary>
    private List<string> CloseKeysForCurrent()
    {
        var p = CurrentProfile();
        // Returns a new list each time. The game's own list is used only when a game is selected
        // and its profile has UseOwnList set; otherwise the global PreGameList is used.
        return SelectedGame == null || !p.UseOwnList
            ? AppServices.Settings.Data.PreGameList.ToList()
            : p.CloseList.ToList();
    }

    private void RefreshOptionHints()
    {
        var keys = CloseKeysForCurrent();
        bool own = SelectedGame != null && CurrentProfile().UseOwnList;
        OptCloseSub.Text = keys.Count == 0
            ? (own ? Loc.T("Posebna lista za ovu igru je prazna — klikni „Uredi listu…”.")
                : Loc.T("Lista je prazna — dodaj aplikacije u Background Cleaner-u ili klikni „Uredi listu…”."))
            : Loc.T("{0}: {1}. Pre zatvaranja ćeš videti listu i potvrditi.", own ? Loc.T("Posebna lista") : Loc.T("Opšta lista"), string.Join(", ", keys));
        // Windows Game Mode status is read again on every refresh, so the hint follows changes
        // made outside the app.
        bool wm = AppServices.WinGameMode.GetStatus().Enabled;
        OptWinGmSub.Text = wm ? Loc.T("Trenutno: uključen — ništa neće biti menjano.") : Loc.T("Trenutno: isključen.");
        // Any failure reading power plans falls back to a fixed message instead of breaking the
        // page.
        try
        {
            var active = AppServices.Power.GetActive();
            var plans = AppServices.Power.GetPlans();
            // The hint only checks whether the High Performance plan exists among the listed
            // plans, not whether it is active.
            bool havePerf = plans.Any(p => p.Id == PowerPlanService.HighPerformance);
            OptPowerSub.Text = havePerf
                ? Loc.T("Trenutno: „{0}”. Veća potrošnja; vraća se posle igre. Balanced je za većinu modernih procesora sasvim dovoljan.", AppServices.Power.NameOf(active))
                : Loc.T("Trenutno: „{0}”. High performance plan ne postoji na ovom sistemu — opcija neće ništa menjati.", AppServices.Power.NameOf(active));
        }
        catch { OptPowerSub.Text = Loc.T("Power plan nije moguće pročitati."); }
    }

    private void ListMode_Changed(object sender, RoutedEventArgs e)
    {
        if (_loading) return;
        // Saving first stores UseOwnList in the profile, which RefreshOptionHints then reads to
        // pick the list and its wording.
        SaveProfile();
        RefreshOptionHints();
    }

    private async void EditList_Click(object sender, RoutedEventArgs e)
    {
        // The radio button decides which list is edited, and own implies a selected game, which
        // the ! below relies on.
        bool own = SelectedGame != null && ListOwn.IsChecked == true;
        var current = CloseKeysForCurrent();
        var scan = await AppServices.Scanner.ScanAsync();
        // Keys compare case-insensitively, and TryAdd keeps the first label. Running, selectable
        // apps from the scan therefore get "Name  (exe)" labels, while keys found only in the
        // lists fall back to showing the raw key.
        var known = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var g in scan.Groups.Where(g => g.Selectable).OrderBy(g => g.DisplayName))
            known.TryAdd(g.Key, $"{g.DisplayName}  ({g.ExeName})");
        // Keys from the global list are offered even when a game's own list is edited, so they can
        // be picked for it.
        foreach (var k in current.Concat(AppServices.Settings.Data.PreGameList))
            known.TryAdd(k, k);
        string title = own ? Loc.T("Aplikacije za zatvaranje — {0}", SelectedGame!.Name) : Loc.T("Moja opšta lista pre igranja");
        var pick = ListPickDialog.Show(Window.GetWindow(this), title,
            Loc.T("Štikliraj aplikacije koje želiš da se zatvore pre igre. Prikazane su pokrenute aplikacije koje mogu bezbedno da se zatvore i one koje su već na listi."),
            known.Select(kv => (kv.Key, kv.Value, current.Contains(kv.Key, StringComparer.OrdinalIgnoreCase))).ToList());
        // A null result means the dialog was cancelled, and nothing is changed.
        if (pick == null) return;
        if (own) CurrentProfile().CloseList = pick;
        else
        {
            // PreGameList is cleared and refilled in place rather than replaced, so any code
            // holding a reference to the list sees the new keys.
            AppServices.Settings.Data.PreGameList.Clear();
            AppServices.Settings.Data.PreGameList.AddRange(pick);
        }
        AppServices.Settings.Save();
        AppServices.Log.Info(Loc.T("Moja lista"), title + ": " + string.Join(", ", pick));
        RefreshOptionHints();
    }

    private void UpdateButtons()
    {
        ActivateButton.IsEnabled = !Controller.IsActive;
        StopButton.IsEnabled = Controller.IsActive;
        ActiveBadge.Visibility = Controller.IsActive ? Visibility.Visible : Visibility.Collapsed;
    }

    private void UpdateSelectedText()
    {
        SelectedGameText.Text = this.SelectedGame?.Name ?? Loc.T("Nije izabrana igra (izaberi levo)");
    }

    private void GamesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Skipped during RefreshList, which sets the selection itself.
        if (_loading) return;
        // Sačuvaj profil igre koja se naprasno napušta, pa učitaj profil one izabrane.
        if (e.RemovedItems.Count > 0 && e.RemovedItems[0] is GameEntry old && old.Profile != null)
        {
            old.Profile.CloseApps = OptClose.IsChecked == true;
            old.Profile.WindowsGameMode = OptWinGm.IsChecked == true;
            old.Profile.HighPerformance = OptPower.IsChecked == true;
            old.Profile.HighPriority = OptPriority.IsChecked == true;
            old.Profile.Launch = OptLaunch.IsChecked == true;
            old.Profile.AutoRestore = OptRestore.IsChecked == true;
            old.Profile.ReopenApps = OptReopen.IsChecked == true;
            old.Profile.UseOwnList = ListOwn.IsChecked == true;
        }
        // If the selection is cleared, SelectedGameId keeps its previous value.
        if (SelectedGame is { } g) AppServices.Settings.Data.SelectedGameId = g.Id;
        AppServices.Settings.Save();
        UpdateSelectedText();
        LoadProfile();
    }

    private void SaveGames()
    {
        AppServices.Settings.Save();
        // Game matchers are rebuilt from the saved library, so adding, detecting or removing games
        // takes effect right away.
        AppServices.Games.UpdateMatchers(AppServices.Settings.Data.Games);
    }

    private async void Detect_Click(object sender, RoutedEventArgs e)
    {
        DetectStatus.Visibility = Visibility.Visible;
        DetectStatus.Text = Loc.T("Tražim instalirane igre…");
        var notes = new List<string>();
        // Detection runs on a worker thread; the detector writes its messages into notes, which
        // are read only after the await.
        var found = await Task.Run(() => AppServices.Games.DetectInstalled(notes));
        var games = AppServices.Settings.Data.Games;
        int added = 0;
        foreach (var g in found)
        {
            // Games already in the library, matched by Id, are skipped, so running detection again
            // adds only new ones.
            if (!games.Any(x => x.Id == g.Id)) { games.Add(g); added++; }
        }
        SaveGames();
        DetectStatus.Text = Loc.T("Dodato novih: {0}.", added) + "  " + string.Join("  ", notes);
        AppServices.Log.Info(Loc.T("Biblioteka"), DetectStatus.Text);
        // SaveProfile keeps the shown game's edits, because RefreshList restores the same
        // selection under _loading and raises no SelectionChanged that would save them.
        SaveProfile();
        RefreshList();
        LoadProfile();
    }

    private void AddExe_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new Microsoft.Win32.OpenFileDialog
        {
            Title = Loc.T("Izaberi .exe fajl igre"),
            Filter = Loc.T("Igra (*.exe)|*.exe"),
            CheckFileExists = true,
        };
        if (dlg.ShowDialog(Window.GetWindow(this)) != true) return;
        string name = GameDetector.FriendlyName(dlg.FileName);
        var games = AppServices.Settings.Data.Games;
        // Duplicates are matched by full exe path, ignoring case.
        if (games.Any(g => string.Equals(g.ExePath, dlg.FileName, StringComparison.OrdinalIgnoreCase)))
        {
            MessageDialog.Show(Window.GetWindow(this), Loc.T("Već postoji"), Loc.T("Ova igra je već u biblioteci."), Loc.T("U redu"));
            return;
        }
        var g = new GameEntry
        {
            Name = name,
            Source = "Ručno",
            ExePath = dlg.FileName,
            InstallDir = System.IO.Path.GetDirectoryName(dlg.FileName),
        };
        games.Add(g);
        // The shown game's edits are saved before the selection moves; RefreshList skips
        // SelectionChanged, so nothing else would save them.
        SaveProfile();
        // Pointing SelectedGameId at the new game makes RefreshList select it, and LoadProfile
        // then gives it a default profile.
        AppServices.Settings.Data.SelectedGameId = g.Id;
        SaveGames();
        AppServices.Log.Info(Loc.T("Biblioteka"), Loc.T("Ručno dodata igra: {0} ({1})", name, dlg.FileName));
        RefreshList();
        LoadProfile();
    }

    private void Remove_Click(object sender, RoutedEventArgs e)
    {
        if (SelectedGame is not { } g) return;
        // SelectedGameId still names the removed game, so RefreshList selects nothing and
        // LoadProfile shows the default options.
        AppServices.Settings.Data.Games.RemoveAll(x => x.Id == g.Id);
        SaveGames();
        AppServices.Log.Info(Loc.T("Biblioteka"), Loc.T("Uklonjena iz biblioteke: {0} (fajlovi igre nisu dirani)", g.Name));
        RefreshList();
        LoadProfile();
    }

    private async void FindRunning_Click(object sender, RoutedEventArgs e)
    {
        RunningText.Text = Loc.T("Tražim…");
        // One process snapshot is checked against every game in library order, not name order, and
        // the first match wins.
        var snap = await AppServices.Scanner.ScanAsync();
        foreach (var g in AppServices.Settings.Data.Games)
        {
            var p = GameLibrary.FindRunning(g, snap.Processes);
            if (p != null)
            {
                RunningText.Text = Loc.T("Pokrenuta igra: {0}  ({1}, PID {2})", g.Name, System.IO.Path.GetFileName(p.Path), p.Pid);
                RunningText.Foreground = UiBrushes.Success;
                // This assignment is not under _loading, so GamesList_SelectionChanged saves the
                // previous game's edits and loads the found game's profile.
                GamesList.SelectedItem = (GamesList.ItemsSource as IEnumerable<GameEntry>)?.FirstOrDefault(x => x.Id == g.Id);
                return;
            }
        }
        // When no game is running, the dimmed text says whether the library is empty or simply has
        // nothing running.
        RunningText.Foreground = UiBrushes.Dim;
        RunningText.Text = AppServices.Settings.Data.Games.Count == 0
            ? Loc.T("Biblioteka je prazna — dodaj igru da bi mogla da se prepozna.")
            : Loc.T("Nijedna igra iz biblioteke trenutno ne radi.");
    }

    // ---------- Aktivacija ----------

    private async void Activate_Click(object sender, RoutedEventArgs e)
    {
        // The options are taken straight from the checkboxes; saving first only persists them.
        SaveProfile();
        var opts = new GameModeOptions
        {
            CloseList = OptClose.IsChecked == true,
            EnsureWindowsGameMode = OptWinGm.IsChecked == true,
            HighPerformance = OptPower.IsChecked == true,
            HighPriority = OptPriority.IsChecked == true,
            Launch = OptLaunch.IsChecked == true,
            AutoRestore = OptRestore.IsChecked == true,
            ReopenApps = OptReopen.IsChecked == true,
            CloseKeys = CloseKeysForCurrent(),
        };
        // The button stays disabled during the await to block a second start. The finally block
        // resets both buttons from IsActive even if ActivateAsync throws.
        ActivateButton.IsEnabled = false;
        try { await Controller.ActivateAsync(SelectedGame, opts); }
        finally
        {
            UpdateButtons();
            RefreshOptionHints();
        }
    }

    private void Stop_Click(object sender, RoutedEventArgs e)
    {
        // Stopping is synchronous, so the buttons can be refreshed right after it.
        Controller.StopAndUndo();
        UpdateButtons();
        RefreshOptionHints();
    }

    private Task<BoostResult> CloseAppsAsync(IReadOnlyCollection<string> keys)
    {
        // ShowDialog blocks until the window closes, and Result is read only then. The value is
        // wrapped in a completed Task to match the handler's signature.
        var win = new BoostWindow(BoostMode.GameMode, keys) { Owner = Window.GetWindow(this) };
        win.ShowDialog();
        return Task.FromResult(win.Result);
    }
}
