/*
 * A page that scans running applications, shows them grouped by category behind a filter, lets the
 * user pick apps to close, and keeps a saved pre-game list in settings. OnShown reloads the saved
 * list and then rescans. Each scan rebuilds the groups, carries over earlier selections by key,
 * and binds a new grouped, filtered view. Every edit to the saved list writes to settings, saves,
 * logs, and calls LoadSaved to refresh the bound collection and each group's InSavedList flag.
 * Cleaning opens a modal BoostWindow, clears the selection and rescans.
 */
using Lorvavo.Models;
using Lorvavo.Services;
using Lorvavo.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Lorvavo.Views;

/// <summary>
/// Čistač + "moja lista za igranje": šta trenutno radi, koliko mu treba
/// RAM-a, plus sačuvana lista aplikacija koje hoćeš da ugasiš pre svake
/// igre.
/// </summary>
public partial class CleanerView : UserControl, IPageView
{
    /// <summary>
    /// Each successful scan replaces this list. Before the first scan it is empty, so the selection
    /// and list buttons have nothing to act on.
    /// </summary>
    private List<AppGroup> _groups = new();
    private ListCollectionView? _view;
    private readonly ObservableCollection<string> _saved = new();
    private string _filter = "all";
    private bool _scanning;

    public CleanerView()
    {
        InitializeComponent();
        Loc.Apply(this);
        SavedList.ItemsSource = _saved;
        // Below 900 px of width the side column shrinks to 250 px. Otherwise it is 320 px.
        SizeChanged += (_, _) => SideCol.Width = new GridLength(ActualWidth < 900 ? 250 : 320);
    }

    public async void OnShown()
    {
        LoadSaved();
        await RescanAsync();
    }

    public void OnHidden() { }

    private void LoadSaved()
    {
        _saved.Clear();
        foreach (var k in AppServices.Settings.Data.PreGameList.OrderBy(k => k))
            _saved.Add(k);
        SavedEmpty.Visibility = _saved.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        // The flag uses the same case-insensitive match as adding and removing, so "Steam" and
        // "steam" count as one entry.
        foreach (var g in _groups) g.InSavedList = _saved.Contains(g.Key, StringComparer.OrdinalIgnoreCase);
    }

    private async Task RescanAsync()
    {
        // Refresh, OnShown and Clean can all start a scan. A call made while one is running
        // returns at once and does not wait for it.
        if (_scanning) return;
        _scanning = true;
        // The scanning text shows only when there are no results yet, so a rescan leaves the
        // current list visible.
        ScanningText.Visibility = _groups.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

        // Sećanje ko je već bio označen pre ponovnog skeniranja
        var keep = _groups.Where(g => g.IsSelected).Select(g => g.Key).ToHashSet(StringComparer.OrdinalIgnoreCase);

        try
        {
            var result = await AppServices.Scanner.ScanAsync(includeSystem: true);
            // Groups are ordered by category, then by RAM from largest to smallest. The grouped
            // view keeps this order.
            _groups = result.Groups.OrderBy(g => g.CategoryOrder).ThenByDescending(g => g.RamBytes).ToList();
            foreach (var g in _groups)
            {
                g.IsSelected = keep.Contains(g.Key);
                // Any selection change, by click or by code, refreshes the button and the summary
                // text.
                g.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(AppGroup.IsSelected)) UpdateSelection(); };
            }

            // A new view is needed because _groups is a new list. The grouping and the filter are
            // attached to it again.
            _view = new ListCollectionView(_groups);
            _view.GroupDescriptions.Add(new PropertyGroupDescription(nameof(AppGroup.CategoryName)));
            _view.Filter = Matches;
            AppsList.ItemsSource = _view;
            UpdateSelection();
            UpdateEmpty();
        }
        catch (Exception ex)
        {
            // If the scan fails, the previous groups and view stay in place.
            AppServices.Log.Error("Cleaner", Loc.T("Skeniranje nije uspelo: ") + ex.Message);
        }
        finally
        {
            ScanningText.Visibility = Visibility.Collapsed;
            _scanning = false;
        }
    }

    private bool Matches(object o)
    {
        var g = (AppGroup)o;
        // Protected and System apps stay hidden under every filter until ShowProtected is checked.
        if (g.Category is AppCategory.Protected or AppCategory.System && ShowProtected.IsChecked != true) return false;
        // Any other tag is compared with the enum name, so the tag "Protected" matches
        // AppCategory.Protected.
        return _filter switch
        {
            "all" => true,
            "autostart" => g.IsAutostart,
            _ => g.Category.ToString() == _filter
        };
    }

    private void UpdateEmpty()
    {
        // When _view is null, the comparison is false and the text stays collapsed.
        EmptyText.Visibility = _view?.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void UpdateSelection()
    {
        // This counts over all groups, not only the filtered view, so apps hidden by the filter
        // are still counted and will be cleaned.
        var chosen = _groups.Where(g => g.IsSelected).ToList();
        CleanButton.IsEnabled = chosen.Count > 0;
        CleanButtonText.Text = chosen.Count > 0 ? Loc.T("CLEAN BACKGROUND APPS ({0})", chosen.Count) : Loc.T("CLEAN BACKGROUND APPS");
        var ram = chosen.Sum(g => g.RamBytes);
        SelectionText.Text = chosen.Count == 0
            ? Loc.T("{0} aplikacija može da se zatvori. Izaberi ih na listi.", _groups.Count(g => g.Selectable))
            : Loc.T("Izabrano: {0}  •  trenutno koriste {1} RAM-a (stvarno oslobođena memorija biće izmerena posle zatvaranja)", chosen.Count, AppGroup.FormatBytes(ram));
    }

    // ---------------- handlers ----------------

    private void Filter_Changed(object sender, RoutedEventArgs e)
    {
        // Filter events can fire before the first scan, when there is no view to refresh yet.
        if (sender is RadioButton r && r.Tag is string tag) _filter = tag;
        if (_view == null) return;
        _view.Refresh();
        UpdateEmpty();
    }

    private async void Refresh_Click(object sender, RoutedEventArgs e) => await RescanAsync();

    private void ClearSelection_Click(object sender, RoutedEventArgs e)
    {
        foreach (var g in _groups) g.IsSelected = false;
    }

    private void AddSelected_Click(object sender, RoutedEventArgs e)
    {
        var list = AppServices.Settings.Data.PreGameList;
        int added = 0;
        foreach (var g in _groups.Where(g => g.IsSelected))
        {
            // Duplicates are skipped without regard to case. Settings are saved only if at least
            // one key was added.
            if (list.Contains(g.Key, StringComparer.OrdinalIgnoreCase)) continue;
            list.Add(g.Key);
            added++;
        }
        if (added == 0)
        {
            MessageDialog.Show(Window.GetWindow(this), Loc.T("Ništa novo"), Loc.T("Izaberi aplikacije na listi (koje već nisu na tvojoj listi) pa klikni ponovo."), Loc.T("U redu"));
            return;
        }
        AppServices.Settings.Save();
        AppServices.Log.Info(Loc.T("Moja lista"), Loc.T("Dodato {0} aplikacija. Lista: {1}", added, string.Join(", ", list)));
        LoadSaved();
    }

    private void SelectSaved_Click(object sender, RoutedEventArgs e)
    {
        // Only selectable groups of saved apps get selected. A saved app that is not running has
        // no group at all.
        foreach (var g in _groups) g.IsSelected = g.Selectable && _saved.Contains(g.Key, StringComparer.OrdinalIgnoreCase);
        if (!_groups.Any(g => g.IsSelected))
            MessageDialog.Show(Window.GetWindow(this), Loc.T("Nijedna aplikacija sa liste ne radi"), Loc.T("Aplikacije sa tvoje liste trenutno nisu pokrenute (ili nemaju prozor koji može normalno da se zatvori)."), Loc.T("U redu"));
    }

    private void RemoveSaved_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button b && b.Tag is string key)
        {
            // Every entry that matches without regard to case is removed.
            AppServices.Settings.Data.PreGameList.RemoveAll(k => k.Equals(key, StringComparison.OrdinalIgnoreCase));
            AppServices.Settings.Save();
            AppServices.Log.Info(Loc.T("Moja lista"), Loc.T("Uklonjeno: {0}", key));
            LoadSaved();
        }
    }

    private void ClearSaved_Click(object sender, RoutedEventArgs e)
    {
        // An empty list needs no confirmation dialog.
        if (_saved.Count == 0) return;
        var r = MessageDialog.Show(Window.GetWindow(this), Loc.T("Očisti listu"), Loc.T("Ukloniti sve aplikacije sa liste pre igranja?"), Loc.T("Očisti"), danger: true);
        if (r != DialogChoice.Primary) return;
        AppServices.Settings.Data.PreGameList.Clear();
        AppServices.Settings.Save();
        AppServices.Log.Info(Loc.T("Moja lista"), Loc.T("Lista je očišćena."));
        LoadSaved();
    }

    private async void Clean_Click(object sender, RoutedEventArgs e)
    {
        var names = _groups.Where(g => g.IsSelected).Select(g => g.Key).ToList();
        if (names.Count == 0) return;
        // ShowDialog blocks until the boost window closes, and only then does the reset and rescan
        // below run.
        new BoostWindow(BoostMode.Clean, names) { Owner = Window.GetWindow(this) }.ShowDialog();
        // Clearing first leaves the rescan's kept set empty, so nothing comes back selected.
        foreach (var g in _groups) g.IsSelected = false;
        LoadSaved();
        await RescanAsync();
    }
}
