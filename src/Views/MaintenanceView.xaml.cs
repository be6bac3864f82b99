/*
 * Manages two maintenance tasks: toggling startup entries and scanning or cleaning old temporary
 * files. Startup entries are loaded on a background task each time the page is shown, and the
 * summary is recomputed after every load or toggle. The temp locations are a single list created
 * once. Scan fills in its sizes in place, and Clean relies on them. Clean asks for confirmation,
 * deletes, then scans again so the shown totals match what is left.
 */
using Lorvavo.Models;
using Lorvavo.Services;
using Lorvavo.Windows;
using System.Windows;
using System.Windows.Controls;

namespace Lorvavo.Views;

public partial class MaintenanceView : UserControl, IPageView
{
    /// <summary>
    /// Replaced on every load, so the summary always counts the latest loaded set.
    /// </summary>
    private List<StartupEntry> _startup = new();
    /// <summary>
    /// The same list instance is scanned, cleaned and shown. Its counts are updated in place rather
    /// than replaced.
    /// </summary>
    private readonly List<TempLocation> _temp = TempCleaner.DefaultLocations();

    public MaintenanceView()
    {
        InitializeComponent();
        TempList.ItemsSource = _temp;
        Loc.Apply(this);
    }

    public void OnShown() => LoadStartup();
    public void OnHidden() { }

    // ----- pokretanje -----

    private async void LoadStartup()
    {
        // The entries are read on a worker thread, and the UI assignments below run after the
        // await.
        _startup = await Task.Run(StartupManager.GetEntries);
        StartupList.ItemsSource = _startup;
        UpdateStartupSummary();
    }

    private void UpdateStartupSummary()
    {
        int on = _startup.Count(e => e.Enabled);
        StartupSummary.Text = Loc.T("{0} uključeno  •  {1} isključeno", on, _startup.Count - on);
    }

    private void RefreshStartup_Click(object sender, RoutedEventArgs e) => LoadStartup();

    private void StartupToggle_Click(object sender, RoutedEventArgs e)
    {
        // Only clicks from a checkbox bound to a StartupEntry are handled.
        if (sender is not CheckBox cb || cb.DataContext is not StartupEntry entry) return;
        bool wanted = cb.IsChecked == true;
        // The checkbox has already changed, so IsChecked holds the state the user asked for.
        var (ok, error) = StartupManager.SetEnabled(entry, wanted);
        // stanje se vraća stvarnim (ako nije uspelo, nema lažnog "isključeno")
        cb.IsChecked = entry.Enabled;
        if (!ok)
            MessageDialog.Show(Window.GetWindow(this), Loc.T("Promena nije uspela"),
                error!, Loc.T("U redu"));
        UpdateStartupSummary();
    }

    // ----- privremeni fajlovi -----

    private async void ScanTemp_Click(object sender, RoutedEventArgs e)
    {
        // Both buttons are off while scanning, so a scan and a clean cannot overlap on the shared
        // list.
        ScanTempButton.IsEnabled = false;
        CleanTempButton.IsEnabled = false;
        TempSummary.Text = Loc.T("Skeniram…");
        await Task.Run(() => TempCleaner.Scan(_temp));
        // The list is mutated in place, so the source is detached and reattached to make the list
        // show the new numbers.
        TempList.ItemsSource = null;
        TempList.ItemsSource = _temp;
        long bytes = _temp.Sum(t => t.Bytes);
        int files = _temp.Sum(t => t.Files);
        TempSummary.Text = files == 0 ? Loc.T("Nema starih privremenih fajlova za brisanje.")
            : Loc.T("Može da se oslobodi do {0} ({1} fajlova)", AppGroup.FormatBytes(bytes), files);
        ScanTempButton.IsEnabled = true;
        // Cleaning is offered only when the scan found at least one file.
        CleanTempButton.IsEnabled = files > 0;
        AppServices.Log.Info(Loc.T("Održavanje"), Loc.T("Skeniranje privremenih fajlova: {0} fajlova, {1}.", files, AppGroup.FormatBytes(bytes)));
    }

    private async void CleanTemp_Click(object sender, RoutedEventArgs e)
    {
        // The size shown in the confirmation comes from the last scan, not a fresh one.
        long bytes = _temp.Sum(t => t.Bytes);
        var confirm = MessageDialog.Show(Window.GetWindow(this),
            Loc.T("Obriši privremene fajlove"),
            Loc.T("Biće obrisani privremeni fajlovi stariji od 7 dana (do {0}). Ovi fajlovi ne idu u korpu i ne mogu da se vrate, ali ih aplikacije više ne koriste. Fajlovi u upotrebi se preskaču.", AppGroup.FormatBytes(bytes)),
            Loc.T("Obriši"), danger: true, showCancel: true);
        // Only Primary, the delete button, proceeds. Cancel or closing the dialog aborts.
        if (confirm != DialogChoice.Primary) return;

        ScanTempButton.IsEnabled = false;
        CleanTempButton.IsEnabled = false;
        TempSummary.Text = Loc.T("Brišem…");
        var res = await Task.Run(() => TempCleaner.Clean(_temp));
        TempResult.Visibility = Visibility.Visible;
        TempResult.Text = Loc.T("Obrisano {0} fajlova, oslobođeno {1}. Preskočeno (u upotrebi ili bez prava): {2}.",
            res.Deleted, AppGroup.FormatBytes(res.FreedBytes), res.Skipped);
        // The logged text is the same result sentence shown on the page.
        AppServices.Log.Success(Loc.T("Održavanje"), TempResult.Text);
        // osveži brojke
        await Task.Run(() => TempCleaner.Scan(_temp));
        TempList.ItemsSource = null;
        TempList.ItemsSource = _temp;
        TempSummary.Text = Loc.T("Gotovo.");
        ScanTempButton.IsEnabled = true;
    }
}
