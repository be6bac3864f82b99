/*
 * A settings page that rebuilds its controls from AppServices each time it is shown. It covers
 * Game Mode, power plans as radio buttons, GPU and HAGS text, elevation, update checking and
 * language. Handlers apply a change through the matching service and then call Refresh, so the
 * page reflects the new system state. _loadingSettings suppresses the change handlers while
 * Refresh sets checkbox and radio values itself. _selectedPlan tracks the plan picked in the list
 * and is reset to the active plan on each successful refresh.
 */
using System.Windows;
using System.Windows.Controls;
using Lorvavo.Models;
using Lorvavo.Services;
using Lorvavo.Windows;

namespace Lorvavo.Views;

/// <summary>GPU + Windows settings: HW acceleration, Game Mode, power plan, admin mode.</summary>
public partial class SystemView : UserControl, IPageView
{
    /// <summary>
    /// Null until a plan read succeeds; if a later read fails it keeps the old value, but the Apply
    /// button is disabled.
    /// </summary>
    private Guid? _selectedPlan;

    public SystemView()
    {
        InitializeComponent();
        Loc.Apply(this);
        // Below 900 px of width the cards stack in one column.
        SizeChanged += (_, _) => Cards.Columns = ActualWidth < 900 ? 1 : 2;
    }

    public void OnShown() => Refresh();
    public void OnHidden() { }

    private void Refresh()
    {
        // --- Game Mode status ---
        var (enabled, isExplicit) = AppServices.WinGameMode.GetStatus();
        // Three states: on because explicitly set, on by default, or off.
        GmStatus.Text = enabled ? (isExplicit ? Loc.T("Uključen") : Loc.T("Uključen (podrazumevano)")) : Loc.T("Isključen");
        GmDot.Fill = enabled ? UiBrushes.Success : UiBrushes.Warning;
        GmToggle.Content = enabled ? Loc.T("Isključi") : Loc.T("Uključi");
        GmToggle.Style = (Style)FindResource(enabled ? "BtnSecondary" : "BtnPrimary");

        // --- Power plans ---
        PlanList.Children.Clear();
        // Any failure reading plans shows the error message as the hint and disables Apply; the
        // list stays empty after the Clear above.
        try
        {
            var active = AppServices.Power.GetActive();
            var plans = AppServices.Power.GetPlans();
            PowerActive.Text = Loc.T("Aktivan: {0}", AppServices.Power.NameOf(active));
            // Pressing Apply without touching the list re-selects the already active plan.
            _selectedPlan = active;
            // Enabled again after a read that failed on an earlier refresh.
            ApplyPlan.IsEnabled = true;

            foreach (var plan in plans)
            {
                // The shared GroupName makes the radios mutually exclusive. Checked is attached
                // after IsChecked is set, so the initial check doesn't fire it.
                var rb = new RadioButton
                {
                    GroupName = "plans",
                    IsChecked = plan.Id == active,
                    Margin = new Thickness(0, 0, 0, 8),
                    Cursor = System.Windows.Input.Cursors.Hand,
                };
                var stack = new StackPanel { Margin = new Thickness(6, 0, 0, 0) };
                stack.Children.Add(new TextBlock { Text = plan.Name + (plan.Id == active ? Loc.T("   (aktivan)") : ""), FontWeight = FontWeights.SemiBold });
                stack.Children.Add(ThemeManager.Dyn(new TextBlock { Text = plan.KindText, FontSize = 11.5 }, TextBlock.ForegroundProperty, "TextMute"));
                rb.Content = stack;
                var id = plan.Id;
                rb.Checked += (_, _) => _selectedPlan = id;
                PlanList.Children.Add(rb);
            }

            var hasHigh = plans.Any(p => p.Id == PowerPlanService.HighPerformance);
            // The Balanced sentence appears only when Balanced is active, followed by one of two
            // sentences depending on whether High performance exists. For example, active Balanced
            // with no High performance plan shows both the recommendation and the missing-plan
            // note.
            PowerHint.Text = (active == PowerPlanService.Balanced ? Loc.T("Balanced je dobar izbor za većinu modernih procesora (Windows i proizvođači CPU-a ga preporučuju). ") : "")
                + (hasHigh ? Loc.T("High performance može malo da smanji kašnjenje uz veću potrošnju struje i toplotu. Lorvavo ne forsira promenu.")
                            : Loc.T("High performance plan ne postoji na ovom sistemu. Lorvavo ne pravi nove planove."));
        }
        catch (Exception ex)
        {
            PowerActive.Text = Loc.T("Power plan nije moguće pročitati");
            PowerHint.Text = ex.Message;
            ApplyPlan.IsEnabled = false;
        }

        // --- Graphics / HAGS ---
        GpuName.Text = WindowsGameModeService.GpuNames();
        HagsText.Text = Loc.T("Hardware-accelerated GPU scheduling: {0}", WindowsGameModeService.HagsStatus());

        // --- Admin mode ---
        AdminStatus.Text = AppServices.IsElevated ? Loc.T("Aplikacija radi kao administrator") : Loc.T("Aplikacija radi bez admin prava");
        AdminButton.Visibility = AppServices.IsElevated ? Visibility.Collapsed : Visibility.Visible;

        // --- Updates ---
        _loadingSettings = true;
        VersionText.Text = "LORVAVO  v" + AppVersion.Text;
        AutoCheck.IsChecked = AppServices.Settings.Data.AutoCheckUpdates;
        LangSr.IsChecked = !Loc.English;
        LangEn.IsChecked = Loc.English;
        _loadingSettings = false;

        // When unconfigured, the text is always replaced; otherwise an earlier result such as a
        // last check stays, and the prompt fills only empty text.
        if (!AppServices.Updates.IsConfigured)
        {
            UpdateStatus.Text = Loc.T("Server za ažuriranja još nije podešen — provera trenutno nije moguća.");
        }
        else if (string.IsNullOrEmpty(UpdateStatus.Text))
        {
            UpdateStatus.Text = Loc.T("Klikni „Proveri ažuriranja” da vidiš da li postoji novija verzija.");
        }
    }

    private bool _loadingSettings;

    private void AutoCheck_Changed(object sender, RoutedEventArgs e)
    {
        if (_loadingSettings) return;
        AppServices.Settings.Data.AutoCheckUpdates = AutoCheck.IsChecked == true;
        AppServices.Settings.Save();
    }

    private async void CheckUpdate_Click(object sender, RoutedEventArgs e)
    {
        // Disabling the button prevents overlapping checks while CheckAsync runs.
        CheckUpdateButton.IsEnabled = false;
        UpdateStatus.Text = Loc.T("Proveravam…");
        var result = await AppServices.Updates.CheckAsync();
        AppServices.Log.Info(Loc.T("Ažuriranje"), result.Message);
        UpdateStatus.Text = result.Message;
        CheckUpdateButton.IsEnabled = true;

        // The banner and the modal update dialog appear only for an available update when the page
        // is hosted in MainWindow.
        if (result.State == UpdateCheckState.Available
            && Window.GetWindow(this) is MainWindow win)
        {
            win.ShowUpdateAvailable(result.Manifest);
            new UpdateDialog(result.Manifest) { Owner = win }.ShowDialog();
        }
    }

    private void Language_Changed(object sender, RoutedEventArgs e)
    {
        if (_loadingSettings) return;
        var lang = LangEn.IsChecked == true ? "en" : "sr";
        // Leaves without saving or prompting when the selection already matches the saved
        // language.
        if (lang == AppServices.Settings.Data.Language) return;

        AppServices.Settings.Data.Language = lang;
        AppServices.Settings.Save();
        AppServices.Log.Info("App", "Language / Jezik: " + lang);

        // The texts are picked by the new language code directly, so the prompt appears in the
        // language just chosen.
        var choice = MessageDialog.Show(Window.GetWindow(this),
            lang == "en" ? "Language changed" : "Jezik je promenjen",
            lang == "en" ? "Lorvavo must restart to switch the language." : "Lorvavo mora ponovo da se pokrene da bi promenio jezik.",
            lang == "en" ? "Restart now" : "Pokreni ponovo",
            lang == "en" ? "Later" : "Kasnije");
        // Primary is the first button, "Restart now". The new language takes effect only after
        // the restart.
        if (choice == DialogChoice.Primary) ((App)Application.Current).Restart();
    }

    private void GmToggle_Click(object sender, RoutedEventArgs e)
    {
        // Reads the current state fresh instead of relying on the displayed text, and requests the
        // opposite state.
        var on = AppServices.WinGameMode.GetStatus().Enabled;
        var (ok, msg, _) = AppServices.WinGameMode.SetEnabled(!on);
        if (!ok) MessageDialog.Show(Window.GetWindow(this), Loc.T("Promena nije uspela"), msg, Loc.T("U redu"));
        Refresh();
    }

    private void ApplyPlan_Click(object sender, RoutedEventArgs e)
    {
        // Does nothing when no plan has been read yet.
        if (_selectedPlan is not Guid id) return;
        var (ok, msg, rec) = AppServices.Power.SwitchWithUndo(id);
        // The hint about restoring the previous plan is added only when SwitchWithUndo returned a
        // record.
        MessageDialog.Show(Window.GetWindow(this), ok ? Loc.T("Power plan") : Loc.T("Power plan nije promenjen"),
            msg + (rec != null ? "\n\n" + Loc.T("Prethodni plan se vraća dugmetom STOP / UNDO u gornjem desnom uglu.") : ""),
            Loc.T("U redu"));
        Refresh();
    }

    private static void OpenUri(string uri)
    {
        // UseShellExecute lets the shell resolve ms-settings: URIs; a failure is only logged, not
        // shown.
        try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri) { UseShellExecute = true }); }
        catch (Exception ex) { AppServices.Log.Error("Windows", Loc.T("Nije moguće otvoriti {0}: {1}", uri, ex.Message)); }
    }

    private void OpenGmSettings_Click(object sender, RoutedEventArgs e) => OpenUri("ms-settings:gaming-gamemode");
    private void OpenGraphics_Click(object sender, RoutedEventArgs e) => OpenUri("ms-settings:display-advancedgraphics");

    private void Admin_Click(object sender, RoutedEventArgs e)
    {
        var choice = MessageDialog.Show(Window.GetWindow(this), Loc.T("Pokreni kao administrator"),
            Loc.T("Windows će prikazati UAC upit. Lorvavo će se zatvoriti i ponovo otvoriti sa admin pravima. Zaštita sistemskih procesa ostaje ista."),
            Loc.T("Nastavi"), danger: true);
        // Only the Primary choice continues to the elevated restart.
        if (choice != DialogChoice.Primary) return;
        ((App)Application.Current).RestartAsAdmin();
    }
}
