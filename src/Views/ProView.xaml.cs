using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Lorvavo.Models;
using Lorvavo.Services;
using Lorvavo.Windows;

namespace Lorvavo.Views;

/// <summary>
/// Lorvavo Pro: stanje licence, aktivacija ključem, provera i deaktivacija, planovi i donacija.
/// Pro uključuje samo odgovor servera za licence (LicenseService); ova stranica ga samo prikazuje.
/// </summary>
public partial class ProView : UserControl, IPageView
{
    private const string SupportMail = "support@mail.example";

    /// <summary>Rows of the free/Pro table: the feature, whether the free version has it, and
    /// whether this build has the feature (its Features flag).</summary>
    private static readonly (string Text, bool Free, bool Shown)[] Rows =
    {
        ("Boost, Background Cleaner, Game Mode", true, true),
        ("Auto Boost — Game Mode se sam uključi kad igra krene", true, Features.AutoBoost),
        ("FPS test (merenje pre i posle)", true, true),
        ("Održavanje i Windows podešavanja", true, true),
        ("Provera sistema — pronalazi šta ti košta FPS", true, true),
        ("Net Boost — test veze i ko troši internet", true, Features.NetBoost),
        ("Izveštaj posle igre — FPS, 1% low i broj štucanja", true, Features.GameReports),
        ("Kartice za deljenje (FPS test i Net Boost)", true, Features.ShareCards),
        ("FPS overlay — trenutni FPS", true, true),
        ("Provera sistema — kako se rešava i popravka jednim klikom", false, true),
        ("Izveštaj posle igre — šta je izazvalo štucanje, šta ograničava FPS, grafikon i saveti", false, Features.GameReports),
        ("Overlay: 1% / 0.1% low, P99, frame time, grafikon, štucanje", false, true),
        ("Overlay: GPU/CPU opterećenje, temperatura, takt, VRAM, RAM", false, true),
        ("Overlay: ping", false, Features.NetBoost),
        ("Overlay: API, režim prikaza, rezolucija, modeli hardvera", false, true),
        ("Overlay: veličina, boje, providnost, kompaktni prikaz", false, true),
        ("Sačuvani rasporedi i raspored po igri", false, true),
        ("Color Settings: osvetljenost, kontrast, gama, temperatura, plava svetlost, zasićenost", false, true),
        ("Profili boja i automatski profil po igri", false, true),
    };

    public ProView()
    {
        InitializeComponent();
        Loc.Apply(this);

        PriceMonthly.Text = LicenseConfig.PriceMonthly + Loc.T(" / mesec");
        PriceYearly.Text = LicenseConfig.PriceYearly + Loc.T(" / godina");
        PriceLifetime.Text = LicenseConfig.PriceLifetime + Loc.T(" jednom");
        BuyMonthly.Tag = LicenseConfig.CheckoutMonthly;
        BuyYearly.Tag = LicenseConfig.CheckoutYearly;
        BuyLifetime.Tag = LicenseConfig.CheckoutLifetime;
        // Until sales start the buy buttons stay off and the note says why.
        BuyMonthly.IsEnabled = BuyYearly.IsEnabled = BuyLifetime.IsEnabled = LicenseConfig.SalesConfigured;
        SalesNote.Visibility = LicenseConfig.SalesConfigured ? Visibility.Collapsed : Visibility.Visible;
        BuildCompare();
    }

    public void OnShown() => Refresh();
    public void OnHidden() { }

    private void BuildCompare()
    {
        void Cell(int row, int col, string text, Style? style)
        {
            var tb = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 8, 4), Style = style };
            Grid.SetRow(tb, row); Grid.SetColumn(tb, col);
            Compare.Children.Add(tb);
        }

        var note = (Style)FindResource("Overline");
        var body = (Style)FindResource("TBody");
        Compare.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        Cell(0, 1, Loc.T("BESPLATNO"), note);
        Cell(0, 2, "PRO", note);
        // A flagged feature is listed only in the builds that have it.
        var rows = Rows.Where(f => f.Shown).ToList();
        for (int i = 0; i < rows.Count; i++)
        {
            Compare.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Cell(i + 1, 0, Loc.T(rows[i].Text), body);
            Cell(i + 1, 1, rows[i].Free ? "✓" : "—", body);
            Cell(i + 1, 2, "✓", body);
        }
    }

    private void Refresh()
    {
        var lic = AppServices.License;
        var s = lic?.State;
        StatusTitle.Text = StatusNow(lic);

        var parts = new List<string>();
        if (!string.IsNullOrEmpty(s?.Plan)) parts.Add(Loc.T("Plan: {0}", s.Plan));
        if (s?.ExpiresAt is { } exp) parts.Add(Loc.T("važi do {0:dd.MM.yyyy}", exp.ToLocalTime()));
        if (s != null && s.LastValidated != default) parts.Add(Loc.T("poslednja provera {0:dd.MM. HH:mm}", s.LastValidated.ToLocalTime()));
        StatusDetail.Text = string.Join("  •  ", parts);
        StatusDetail.Visibility = parts.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

        FreeNote.Visibility = AppServices.IsPro ? Visibility.Collapsed : Visibility.Visible;
        // Check, manage and deactivate concern a key stored on this PC.
        LicenseButtons.Visibility = s != null ? Visibility.Visible : Visibility.Collapsed;
        var pro = AppServices.IsPro;
        ActivateCard.Visibility = pro ? Visibility.Collapsed : Visibility.Visible;
        Plans.Visibility = pro ? Visibility.Collapsed : Visibility.Visible;
        ResetPanel.Visibility = !pro && lic?.LastErrorWasLimit == true ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>The licence's status, or the free state where Pro is off over a valid licence
    /// (--as-free).</summary>
    private static string StatusNow(LicenseService? lic) =>
        lic is null || lic.IsPro && !AppServices.IsPro ? Loc.T("Besplatna verzija") : lic.StatusText;

    private void ShowResult(string message, bool ok)
    {
        ResultText.Text = message;
        ResultText.Foreground = ok ? UiBrushes.Success : UiBrushes.Danger;
        ResultText.Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;
    }

    private void KeyBox_TextChanged(object sender, TextChangedEventArgs e) =>
        KeyHint.Visibility = KeyBox.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;

    private async void Activate_Click(object sender, RoutedEventArgs e)
    {
        if (AppServices.License is not { } lic) return;
        ActivateButton.IsEnabled = false;
        ResultText.Foreground = UiBrushes.Dim;
        ResultText.Text = Loc.T("Proveravam ključ…");
        ResultText.Visibility = Visibility.Visible;
        var (ok, message) = await lic.ActivateAsync(KeyBox.Text);
        ActivateButton.IsEnabled = true;
        if (ok) KeyBox.Clear();
        ShowResult(message, ok);
        Refresh();
    }

    private async void Check_Click(object sender, RoutedEventArgs e)
    {
        if (AppServices.License is not { } lic) return;
        CheckButton.IsEnabled = false;
        ResultText.Foreground = UiBrushes.Dim;
        ResultText.Text = Loc.T("Proveravam…");
        ResultText.Visibility = Visibility.Visible;
        await lic.RefreshAsync(force: true);
        CheckButton.IsEnabled = true;
        ShowResult(StatusNow(lic), AppServices.IsPro);
        Refresh();
    }

    private async void Deactivate_Click(object sender, RoutedEventArgs e)
    {
        if (AppServices.License is not { } lic) return;
        var choice = MessageDialog.Show(Window.GetWindow(this), Loc.T("Deaktiviraj Pro na ovom računaru"),
            Loc.T("Pro funkcije će se zaključati na ovom računaru, a ključ možeš da aktiviraš na drugom. Pretplata se NE otkazuje — za otkazivanje koristi „Upravljaj pretplatom”."),
            Loc.T("Deaktiviraj"), danger: true);
        if (choice != DialogChoice.Primary) return;
        DeactivateButton.IsEnabled = false;
        var (ok, message) = await lic.DeactivateAsync();
        DeactivateButton.IsEnabled = true;
        ShowResult(message, ok);
        Refresh();
    }

    private void Reset_Click(object sender, RoutedEventArgs e)
    {
        // The mail carries the key, so support can release the old activation.
        var key = KeyBox.Text.Trim();
        if (key.Length == 0) key = AppServices.License?.State?.Key ?? "";
        Open($"mailto:{SupportMail}?subject={Uri.EscapeDataString(Loc.T("Zatraži reset aktivacije"))}&body={Uri.EscapeDataString(key)}");
    }

    private void Buy_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: string url }) Open(url);
    }

    private void Manage_Click(object sender, RoutedEventArgs e) => Open(LicenseConfig.ManageUrl);

    private void Donate_Click(object sender, RoutedEventArgs e) => Open(LicenseConfig.DonateUrl);

    private static void Open(string uri)
    {
        try { Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true }); }
        catch (Exception ex) { AppServices.Log.Error("Pro", Loc.T("Nije moguće otvoriti {0}: {1}", uri, ex.Message)); }
    }
}
