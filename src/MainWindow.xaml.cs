using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Lorvavo.Services;
using Lorvavo.Views;
using Lorvavo.Windows;

namespace Lorvavo;

/// <summary>
/// Glavni prozor: levi meni sa stranicama, STOP / UNDO, obaveštenja (preostale promene, izveštaj,
/// nova verzija), globalna prečica za overlay i overlay koji radi dok je Lorvavo otvoren.
/// </summary>
public partial class MainWindow : Window
{
    private const int WM_HOTKEY = 0x0312;
    private const int HotkeyId = 0x4C4F;
    private const uint MOD_ALT = 0x0001, MOD_CONTROL = 0x0002, MOD_NOREPEAT = 0x4000;
    private const uint VK_O = 0x4F;

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool RegisterHotKey(nint hWnd, int id, uint modifiers, uint vk);
    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool UnregisterHotKey(nint hWnd, int id);

    /// <summary>
    /// Pages are created on first visit and kept, so each keeps its state between visits.
    /// </summary>
    private readonly Dictionary<string, UserControl> _pages = new();
    private string? _currentKey;
    private HwndSource? _hwndSource;
    private bool _hotkeyOn;
    /// <summary>
    /// Set once the exit question was answered, so the Closing that follows a restart does not ask
    /// again.
    /// </summary>
    private bool _exitAnswered;
    private SessionReport? _report;
    private UpdateManifest? _update;

    public MainWindow()
    {
        InitializeComponent();
        Loc.Apply(this);
        WindowLook.Apply(this);

        AdminText.Text = Loc.T(AppServices.IsElevated ? "Pokrenuto kao administrator" : "Pokrenuto bez admin prava");
        VersionText.Text = Loc.T("Verzija {0}", AppVersion.Text);
        UpdateThemeButton();

        // The overlay runs for the whole life of the window; it is created before any page so the
        // pages find it.
        var overlay = new OverlayController(Dispatcher);
        AppServices.Overlay = overlay;
        overlay.ReportReady += ShowReportBanner;
        overlay.GameStarted += s => _ = AppServices.GameMode.AutoStartAsync(s);
        overlay.GameEnded += _ => AppServices.GameMode.AutoEnd();
        if (AppServices.License is { } lic)
            lic.Changed += () => Dispatcher.BeginInvoke(new Action(OnLicenseChanged));
        overlay.Refresh();

        if (AppServices.Changes.LoadedFromPreviousSession && AppServices.Changes.HasPending)
        {
            LeftoverText.Text = Loc.T("Pronađene su privremene promene iz prethodnog pokretanja koje nisu vraćene: {0}.",
                string.Join(", ", AppServices.Changes.Records.Select(r => r.Description)));
            LeftoverBanner.Visibility = Visibility.Visible;
        }

        Loaded += OnLoaded;
        Closed += OnClosed;
        NavigateTo("dashboard");
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // The licence is re-checked with the server at start (at most once a day while valid).
        if (AppServices.License is { } lic) await lic.RefreshAsync();

        var settings = AppServices.Settings.Data;
        if (settings.AutoCheckUpdates && AppServices.Updates.IsConfigured
            && !(DateTime.UtcNow - settings.LastUpdateCheck < TimeSpan.FromHours(24)))
        {
            settings.LastUpdateCheck = DateTime.UtcNow;
            AppServices.Settings.Save();
            var result = await AppServices.Updates.CheckAsync();
            AppServices.Log.Info(Loc.T("Ažuriranje"), result.Message);
            if (result.State == UpdateCheckState.Available && result.Manifest is { } m)
                ShowUpdateAvailable(m);
        }
    }

    // ───────── stranice ─────────

    private UserControl? CreatePage(string key) => key switch
    {
        "dashboard" => new DashboardView(this),
        "cleaner" => new CleanerView(),
        "game" => new GameModeView(),
        "fps" => new FpsView(),
        "overlay" => new OverlayView(),
        "reports" => new ReportsView(),
        "check" => new CheckView(),
        "net" => new NetView(),
        "color" => new ColorView(),
        "maintenance" => new MaintenanceView(),
        "system" => new SystemView(),
        "log" => new LogView(),
        "pro" => new ProView(),
        _ => null,
    };

    private UserControl? Page(string key)
    {
        if (_pages.TryGetValue(key, out var page)) return page;
        page = CreatePage(key);
        if (page != null) _pages[key] = page;
        return page;
    }

    /// <summary>Shows the page by its key; showing the current page again refreshes it.</summary>
    public void NavigateTo(string key)
    {
        var page = Page(key);
        if (page == null) return;

        if (_currentKey != null && _pages[_currentKey] is IPageView old) old.OnHidden();
        _currentKey = key;
        PageHost.Content = page;

        var item = Nav.Items.OfType<ListBoxItem>().FirstOrDefault(i => (string)i.Tag == key);
        if (!ReferenceEquals(Nav.SelectedItem, item)) Nav.SelectedItem = item;
        PageTitle.Text = item?.Content as string ?? "";

        (page as IPageView)?.OnShown();
    }

    private void Nav_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // NavigateTo selects the item itself; only a click on another item navigates here.
        if (Nav.SelectedItem is ListBoxItem { Tag: string key } && key != _currentKey) NavigateTo(key);
    }

    private void OnLicenseChanged()
    {
        AppServices.Overlay?.LicenseChanged();
        // The shown page is shown again so its Pro locks follow the new licence.
        if (_currentKey != null) NavigateTo(_currentKey);
    }

    // ───────── tema ─────────

    private void UpdateThemeButton() =>
        ThemeButton.Content = Loc.T(ThemeManager.IsLight ? "Tamni režim" : "Svetli režim");

    private void Theme_Click(object sender, RoutedEventArgs e)
    {
        var theme = ThemeManager.IsLight ? "dark" : "light";
        ThemeManager.Apply(theme);
        AppServices.Settings.Data.Theme = theme;
        AppServices.Settings.Save();
        UpdateThemeButton();
        // Pages that pick brushes in code redraw on show.
        if (_currentKey != null) NavigateTo(_currentKey);
    }

    // ───────── STOP / UNDO ─────────

    /// <summary>
    /// Stops Game Mode and undoes every recorded change, then shows what happened to each one.
    /// </summary>
    private void UndoEverything()
    {
        var pending = AppServices.Changes.Records;
        AppServices.GameMode.StopAndUndo();
        var results = AppServices.Changes.UndoAll();
        LeftoverBanner.Visibility = Visibility.Collapsed;

        // Changes of the running session are undone by StopAndUndo and so are missing from
        // UndoAll's results; one that is still recorded was not undone and shows in the results.
        var lines = pending.Where(p => !results.Any(r => r.Record.Id == p.Id))
            .Select(p => "✓ " + p.Description)
            .Concat(results.Select(r => (r.Ok ? "✓ " : "✗ ") + r.Record.Description + " — " + r.Message))
            .ToList();
        MessageDialog.Show(this, Loc.T("STOP / UNDO"),
            lines.Count == 0 ? Loc.T("Nema privremenih promena za vraćanje.") : Loc.T("Rezultat vraćanja privremenih promena:"),
            Loc.T("U redu"), lines: lines);
    }

    private void StopUndo_Click(object sender, RoutedEventArgs e) => UndoEverything();

    private void LeftoverUndo_Click(object sender, RoutedEventArgs e) => UndoEverything();

    private void LeftoverDismiss_Click(object sender, RoutedEventArgs e) => LeftoverBanner.Visibility = Visibility.Collapsed;

    // ───────── izlazak ─────────

    /// <summary>
    /// With pending changes or a running Game Mode session asks whether to undo them before the
    /// app goes away; false means the user cancelled.
    /// </summary>
    public bool PrepareForRestart()
    {
        if (_exitAnswered || (!AppServices.Changes.HasPending && !AppServices.GameMode.IsActive)) return true;
        var choice = MessageDialog.Show(this, Loc.T("Privremene promene su još aktivne"),
            Loc.T("Pre izlaska možeš da vratiš sve što je Lorvavo privremeno promenio:"),
            Loc.T("Vrati i izađi"), Loc.T("Izađi bez vraćanja"),
            lines: AppServices.Changes.Records.Select(r => r.Description).ToList(), showCancel: true);
        if (choice == DialogChoice.Primary)
        {
            AppServices.GameMode.StopAndUndo();
            AppServices.Changes.UndoAll();
        }
        else if (choice == DialogChoice.Secondary)
            AppServices.Log.Warn(Loc.T("Vraćanje"), Loc.T("Izlazak bez vraćanja promena — biće ponuđene pri sledećem pokretanju."));
        else return false;
        // The answer holds only for the shutdown that follows at once; a restart that failed
        // leaves the app running, and its later close asks again.
        _exitAnswered = true;
        Dispatcher.BeginInvoke(() => _exitAnswered = false);
        return true;
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        if (!PrepareForRestart()) e.Cancel = true;
        base.OnClosing(e);
    }

    private void OnClosed(object? sender, EventArgs e)
    {
        if (_hwndSource != null && _hotkeyOn) UnregisterHotKey(_hwndSource.Handle, HotkeyId);
        // Dispose saves the report of a game that is still running.
        AppServices.Overlay?.Dispose();
        AppServices.Overlay = null;
        // The screen goes back to its original colours when Lorvavo closes.
        if (AppServices.Color?.Applied is not null) AppServices.Color.Reset(Loc.T("Lorvavo je zatvoren"));
    }

    // ───────── obaveštenja ─────────

    public void ShowReportBanner(SessionReport r)
    {
        _report = r;
        ReportText.Text = Loc.T("Izveštaj za {0} je spreman: {1}", r.Game, r.HeadlineFor(AppServices.IsPro));
        ReportBanner.Visibility = Visibility.Visible;
    }

    private void OpenReport_Click(object sender, RoutedEventArgs e)
    {
        ReportBanner.Visibility = Visibility.Collapsed;
        if (_report == null) return;
        (Page("reports") as ReportsView)?.Select(_report.Id);
        NavigateTo("reports");
    }

    private void ReportDismiss_Click(object sender, RoutedEventArgs e) => ReportBanner.Visibility = Visibility.Collapsed;

    public void ShowUpdateAvailable(UpdateManifest m)
    {
        _update = m;
        UpdateText.Text = Loc.T("Dostupna je nova verzija LORVAVO {0} (trenutna: {1})", m.Version, AppVersion.Text);
        UpdateBanner.Visibility = Visibility.Visible;
    }

    private void Update_Click(object sender, RoutedEventArgs e)
    {
        if (_update != null) new UpdateDialog(_update) { Owner = this }.ShowDialog();
    }

    private void UpdateDismiss_Click(object sender, RoutedEventArgs e) => UpdateBanner.Visibility = Visibility.Collapsed;

    // ───────── prečica Ctrl+Alt+O ─────────

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        _hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
        _hwndSource.AddHook(WndProc);
        UpdateHotkey();
    }

    /// <summary>Registers or drops the global Ctrl+Alt+O hotkey to match the overlay setting.</summary>
    public void UpdateHotkey()
    {
        if (_hwndSource == null) return;
        var want = AppServices.Settings.Data.Overlay.Hotkey;
        if (want == _hotkeyOn) return;
        if (want)
        {
            _hotkeyOn = RegisterHotKey(_hwndSource.Handle, HotkeyId, MOD_CONTROL | MOD_ALT | MOD_NOREPEAT, VK_O);
            if (!_hotkeyOn)
                AppServices.Log.Warn("Overlay", Loc.T("Prečica Ctrl+Alt+O je zauzeta od strane drugog programa — overlay sakrij/prikaži iz aplikacije."));
        }
        else
        {
            UnregisterHotKey(_hwndSource.Handle, HotkeyId);
            _hotkeyOn = false;
        }
    }

    private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
        if (msg == WM_HOTKEY && wParam == HotkeyId)
        {
            AppServices.Overlay?.ToggleHidden();
            handled = true;
        }
        return 0;
    }
}
