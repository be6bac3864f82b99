/*
 * Builds a page of color sliders from a static table, loads the values of a chosen profile into
 * them, and hands the working set to the shared color service only when the user clicks apply. The
 * view keeps one mutable ColorValues and a selected profile name, and it rebuilds the profile
 * chips, slider positions and status text from those two fields and from the persisted settings
 * under S. Moving a slider switches the selection to "Custom" and persists a copy at once, while
 * saving a named profile copies the current values into the settings list. OnShown picks the
 * starting profile and sets the PRO gating, and the service's Changed event refreshes only the
 * status lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lorvavo.Models;
using Lorvavo.Services;

namespace Lorvavo.Views
{
    // Color settings: brightness, contrast, gamma, color temperature, blue light
    // and saturation applied to the whole screen (PRO).
    public partial class ColorView : UserControl, IPageView
    {
        /// <summary>
        /// Describes one slider row: the range and step configure the Slider, Get and Set map the
        /// row to one property of ColorValues, Format renders the value label, and Note becomes the
        /// localized hint under the slider.
        /// </summary>
        private sealed record SliderDef(string Label, double Min, double Max, double Step,
            Func<ColorValues, double> Get, Action<ColorValues, double> Set, Func<double, string> Format, string Note);

        /// <summary>
        /// The array order is the on-screen row order. Each step also serves as the tick frequency
        /// with snapping enabled, so Gamma moves in 0.02 increments, for example 1.00 to 1.02, and
        /// LargeChange is five steps, for example 500 K for temperature.
        /// </summary>
        private static readonly SliderDef[] Defs =
        [
            new("Brightness (osvetljenost)", -30, 30, 1, v => v.Brightness, (v, x) => v.Brightness = x,
                x => $"{x:+0;-0;0}%", "Podiže ili spušta celu sliku."),
            new("Contrast (kontrast)", -40, 40, 1, v => v.Contrast, (v, x) => v.Contrast = x,
                x => $"{x:+0;-0;0}%", "Razlika između tamnih i svetlih delova."),
            new("Gamma", 0.6, 1.6, 0.02, v => v.Gamma, (v, x) => v.Gamma = x,
                x => $"{x:0.00}", "Iznad 1.00 posvetljuje senke (lakše vidiš protivnike u mraku)."),
            new("Color Temperature (temperatura boja)", 3500, 9000, 100, v => v.Temperature,
                (v, x) => v.Temperature = x, x => $"{x:0} K", "6500 K je neutralno. Manje = toplije (žuće), više = hladnije (plavlje)."),
            new("Blue Light Filter (plava svetlost)", 0, 80, 1, v => v.BlueLight, (v, x) => v.BlueLight = x,
                x => $"{x:0}%", "Smanjuje plavu komponentu — prijatnije za oči noću."),
            new("Saturation (zasićenost)", 0, 200, 1, v => v.Saturation, (v, x) => v.Saturation = x,
                x => $"{x:0}%", "100% je bez promene. Koristi Windows filter boja (vidi „Kako radi”)."),
        ];

        /// <summary>
        /// Read on every access, so it always reaches whatever color section Settings.Data
        /// currently holds.
        /// </summary>
        private static ColorSettings S => AppServices.Settings.Data.Color;
        /// <summary>
        /// Keeps each definition together with its slider and value label, so ShowValues and
        /// Slider_Changed can update a row as one unit.
        /// </summary>
        private readonly List<(SliderDef d, Slider s, TextBlock v)> _sliders = [];
        /// <summary>
        /// Holds the working values shown in the sliders. It is replaced as a whole on profile
        /// switches, and clones are made before storing or applying, so stored copies don't follow
        /// later slider moves.
        /// </summary>
        private ColorValues _values = new();
        private string _selected = "Natural Colors";
        /// <summary>
        /// Set while ShowValues positions the sliders, so the ValueChanged events this raises only
        /// refresh labels and don't turn the set into Custom or save it.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// Lets the first visit load the remembered profile even when nothing is applied. Later
        /// visits with nothing applied keep the user's unapplied slider state.
        /// </summary>
        private bool _shownOnce;

        public ColorView()
        {
            InitializeComponent();
            // The rows are created once here, and later visits only change their values.
            BuildSliders();
            Loc.Apply(this);

            SizeChanged += (_, _) =>
            {
                // Below a width of 960 the side panel moves under the main card in column 0 and
                // the right column collapses to zero width. Wider layouts put the panel in column
                // 1 with an 8-unit gap on each card.
                bool stacked = ActualWidth < 960;
                RightCol.Width = stacked ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
                Grid.SetColumn(SidePanel, stacked ? 0 : 1);
                Grid.SetRow(SidePanel, stacked ? 1 : 0);
                MainCard.Margin = stacked ? new Thickness(0, 0, 0, 16) : new Thickness(0, 0, 8, 16);
                SidePanel.Margin = stacked ? new Thickness(0) : new Thickness(8, 0, 0, 0);
            };

            // The update is queued through the dispatcher, so UpdateStatus touches controls on the
            // UI thread whichever thread raises Changed.
            AppServices.Color.Changed += () => Dispatcher.BeginInvoke(new Action(UpdateStatus));
        }

        public void OnShown()
        {
            // Once the user has applied colors, keep reflecting THEIR values (every
            // visit). Before that (first visit), load the last remembered profile.
            var applied = AppServices.Color.Applied;
            if (applied != null || !_shownOnce)
            {
                // The name falls back in order: the applied name, then the last remembered
                // profile, then the built-in "Natural Colors".
                _selected = AppServices.Color.AppliedName ?? S.ActiveProfile ?? "Natural Colors";
                // A clone of the applied set keeps slider edits from altering the service's
                // applied object. Without one, the resolved profile is used, and failing that the
                // defaults.
                _values = applied?.Clone()
                    ?? OverlayController.ResolveColorProfile(_selected)
                    ?? new ColorValues();
            }
            _shownOnce = true;
            BuildProfiles();
            ShowValues();
            AutoApplySwitch.IsChecked = S.AutoApplyPerGame;
            UpdateAutoInfo();
            UpdateStatus();

            // Without PRO, the card stays visible at 55% opacity but disabled, the banner is shown
            // and the auto-apply switch is disabled.
            bool pro = AppServices.IsPro;
            ProBanner.Visibility = pro ? Visibility.Collapsed : Visibility.Visible;
            MainCard.IsEnabled = pro;
            MainCard.Opacity = pro ? 1 : 0.55;
            AutoApplySwitch.IsEnabled = pro;
        }

        private void GoPro_Click(object sender, RoutedEventArgs e)
        {
            (Window.GetWindow(this) as MainWindow)?.NavigateTo("pro");
        }

        public void OnHidden() { }

        private void BuildSliders()
        {
            foreach (var d in Defs)
            {
                var head = new DockPanel { Margin = new Thickness(0, 14, 0, 0) };
                var value = new TextBlock
                {
                    FontWeight = FontWeights.SemiBold,
                    TextAlignment = TextAlignment.Right,
                    MinWidth = 60,
                };
                DockPanel.SetDock(value, Dock.Right);
                head.Children.Add(value);
                head.Children.Add(new TextBlock
                {
                    Text = Loc.T(d.Label),
                    FontWeight = FontWeights.SemiBold,
                });

                var slider = new Slider
                {
                    Minimum = d.Min, Maximum = d.Max, SmallChange = d.Step,
                    LargeChange = d.Step * 5, TickFrequency = d.Step,
                    IsSnapToTickEnabled = true,
                    Margin = new Thickness(0, 4, 0, 0),
                };
                // The lambda captures this row's definition, slider and label, so one handler
                // serves each row.
                slider.ValueChanged += (_, _) => Slider_Changed(d, slider, value);

                SliderPanel.Children.Add(head);
                SliderPanel.Children.Add(slider);
                SliderPanel.Children.Add(new TextBlock
                {
                    Text = Loc.T(d.Note),
                    Style = (Style)FindResource("Note"),
                });
                _sliders.Add((d, slider, value));
            }
        }

        private void BuildProfiles()
        {
            ProfilePanel.Children.Clear();
            // Chips are ordered as the built-in presets, then "Custom", then the saved profiles in
            // list order.
            var names = ColorPresets.BuiltIn.Concat(["Custom"])
                .Concat(S.SavedProfiles.Select(p => p.Name)).ToList();
            foreach (string name in names)
            {
                var chip = new RadioButton
                {
                    Style = (Style)FindResource("FilterChip"),
                    GroupName = "colorprofile",
                    Tag = name,
                    Content = name,
                    IsChecked = name == _selected,
                };
                chip.Click += (_, _) => SelectProfile(name);
                // Only saved profiles get the delete menu. Built-ins and Custom get none unless a
                // saved entry carries the same name, which SaveProfile_Click refuses to create.
                if (S.SavedProfiles.Any(p => p.Name == name))
                {
                    var menu = new ContextMenu();
                    var del = new MenuItem { Header = Loc.T("Obriši profil") };
                    del.Click += (_, _) => DeleteProfile(name);
                    menu.Items.Add(del);
                    chip.ContextMenu = menu;
                    chip.ToolTip = Loc.T("Desni klik za brisanje");
                }
                ProfilePanel.Children.Add(chip);
            }
            UpdateHint();
        }

        private void UpdateHint()
        {
            // Any name other than the four presets and "Custom" gets the saved-profile hint.
            ProfileHint.Text = _selected switch
            {
                "Competitive Gaming" => Loc.T("Svetlije senke, malo više kontrasta i zasićenosti — lakše uočavanje u tamnim delovima."),
                "Natural Colors" => Loc.T("Original — bez ikakve promene slike."),
                "Vibrant Colors" => Loc.T("Življe boje (veća zasićenost) i malo više kontrasta."),
                "Night Gaming" => Loc.T("Toplije boje, manje plave svetlosti i malo tamnija slika — za igranje noću."),
                "Custom" => Loc.T("Tvoja podešavanja — pomeri klizače i klikni PRIMENI."),
                _ => Loc.T("Sačuvan profil. Desni klik na njega za brisanje."),
            };
        }

        private void SelectProfile(string name)
        {
            _selected = name;
            // An unresolvable name falls back to default values. Selecting only loads the sliders,
            // and the screen changes only through Apply_Click.
            _values = OverlayController.ResolveColorProfile(name) ?? new ColorValues();
            ShowValues();
            UpdateHint();
            ResultText.Text = Loc.T("Profil „{0}” je učitan u klizače. Klikni PRIMENI da se primeni na ekran.", name);
        }

        private void ShowValues()
        {
            _loading = true;
            foreach (var (d, s, v) in _sliders)
            {
                // Setting Value is coerced into Min..Max, so a stored Brightness of 45 shows as 30
                // while _values still holds 45. The label formats s.Value so that it matches the
                // slider.
                s.Value = d.Get(_values);
                v.Text = d.Format(s.Value);
            }
            _loading = false;
        }

        private void Slider_Changed(SliderDef d, Slider s, TextBlock value)
        {
            // The label refreshes even during loading. Only the model update below is skipped.
            value.Text = d.Format(s.Value);
            if (_loading) return;
            // Rounding to two decimals matches the finest step, the 0.02 for gamma, so a raw
            // 1.0400000001 is stored as 1.04.
            d.Set(_values, Math.Round(s.Value, 2));
            // Editing a slider makes it a custom set.
            if (_selected != "Custom")
            {
                _selected = "Custom";
                foreach (var rb in ProfilePanel.Children.OfType<RadioButton>())
                    rb.IsChecked = (string)rb.Tag == "Custom";
                UpdateHint();
            }
            // Every user move persists a clone as the Custom set and saves the settings, so a drag
            // across ten ticks writes the settings ten times.
            S.Custom = _values.Clone();
            AppServices.Settings.Save();
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // This check blocks applying without PRO, in addition to the disabled card.
            if (!AppServices.IsPro) return;
            var (ok, msg) = AppServices.Color.Apply(_values.Clone(), _selected);
            // The profile is remembered only when the values differ from the defaults. A default
            // set clears the name, so OnShown falls back to "Natural Colors".
            S.ActiveProfile = _values.IsDefault ? null : _selected;
            AppServices.Settings.Save();
            ResultText.Text = msg;
            // A failed apply is shown in the warning brush, while Reset_Click uses the danger
            // brush for a failure.
            ResultText.Foreground = ok ? UiBrushes.Success : UiBrushes.Warning;
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            // Reset runs without a PRO check. It clears the remembered profile, then rebuilds the
            // chips and sliders on the Natural Colors defaults.
            var (ok, msg) = AppServices.Color.Reset(null);
            S.ActiveProfile = null;
            AppServices.Settings.Save();
            _selected = "Natural Colors";
            _values = new ColorValues();
            BuildProfiles();
            ShowValues();
            ResultText.Text = msg;
            ResultText.Foreground = ok ? UiBrushes.Success : UiBrushes.Danger;
        }

        private void Defaults_Click(object sender, RoutedEventArgs e)
        {
            // Only the sliders go back to the defaults. The screen keeps whatever is applied, and
            // no settings are saved here.
            _values = new ColorValues();
            _selected = "Natural Colors";
            BuildProfiles();
            ShowValues();
            ResultText.Text = Loc.T("Klizači su vraćeni na podrazumevano. Klikni PRIMENI (ili Reset to Default) da se i ekran vrati.");
            ResultText.Foreground = UiBrushes.Dim;
        }

        private void SaveProfile_Click(object sender, RoutedEventArgs e)
        {
            string name = ProfileName.Text.Trim();
            // Names are compared case-insensitively with the built-ins and "Custom", so "custom"
            // is rejected, as is an entry that is blank after Trim.
            if (name.Length == 0 || ColorPresets.BuiltIn.Contains(name, StringComparer.OrdinalIgnoreCase)
                || name.Equals("Custom", StringComparison.OrdinalIgnoreCase))
            {
                ResultText.Text = Loc.T("Upiši novo ime profila (ugrađena imena su zauzeta).");
                ResultText.Foreground = UiBrushes.Warning;
                return;
            }
            // Saving under an existing name in any letter case replaces that entry, which keeps
            // saved names unique regardless of case.
            S.SavedProfiles.RemoveAll(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            S.SavedProfiles.Add(new ColorProfileEntry { Name = name, Values = _values.Clone() });
            AppServices.Settings.Save();
            _selected = name;
            ProfileName.Text = "";
            BuildProfiles();
            ResultText.Text = Loc.T("Profil „{0}” je sačuvan. Možeš da ga dodeliš igri u FPS Overlay → Prepoznate igre.", name);
            ResultText.Foreground = UiBrushes.Success;
        }

        private void DeleteProfile(string name)
        {
            // Deletion matches names with exact, case-sensitive equality, unlike the
            // case-insensitive replacement in SaveProfile_Click.
            S.SavedProfiles.RemoveAll(p => p.Name == name);
            // Games assigned to the deleted profile lose that assignment before the settings are
            // saved.
            foreach (var g in AppServices.Settings.Data.Overlay.Games.Where(g => g.ColorProfile == name))
                g.ColorProfile = null;
            AppServices.Settings.Save();
            // If the deleted profile was selected, the sliders keep its values and the selection
            // becomes Custom, but S.Custom is not updated here.
            if (_selected == name) _selected = "Custom";
            BuildProfiles();
            ResultText.Text = Loc.T("Profil „{0}” je obrisan.", name);
            ResultText.Foreground = UiBrushes.Dim;
        }

        private void AutoApply_Click(object sender, RoutedEventArgs e)
        {
            S.AutoApplyPerGame = AutoApplySwitch.IsChecked == true;
            AppServices.Settings.Save();
            AppServices.Log.Info(Loc.T("Color Settings"),
                S.AutoApplyPerGame ? Loc.T("Automatski profili boja po igri: uključeno.")
                                   : Loc.T("Automatski profili boja po igri: isključeno."));
            // The overlay is asked to refresh after the setting changes, and this is skipped when
            // no overlay exists.
            AppServices.Overlay?.Refresh();
            UpdateAutoInfo();
        }

        private void UpdateAutoInfo()
        {
            // Counts every game with any profile name assigned, whether or not that name still
            // resolves.
            int n = AppServices.Settings.Data.Overlay.Games.Count(g => g.ColorProfile != null);
            AutoApplyInfo.Text = n == 0
                ? Loc.T("Nijedna igra još nema dodeljen profil boja.")
                : Loc.T("Igara sa dodeljenim profilom: {0}.", n);
        }

        private void UpdateStatus()
        {
            string? applied = AppServices.Color.AppliedName;
            // The status depends on whether Applied is null, not on the name. With nothing
            // applied, it mentions the remembered profile, which OnShown loads into the sliders on
            // the first visit.
            if (AppServices.Color.Applied == null)
            {
                StatusTitle.Text = Loc.T("Slika je podrazumevana");
                StatusDetail.Text = S.ActiveProfile != null
                    ? Loc.T("Poslednji korišćen profil: {0} — nije primenjen dok ne klikneš PRIMENI.", S.ActiveProfile)
                    : Loc.T("Nijedan profil nije primenjen.");
            }
            else
            {
                StatusTitle.Text = Loc.T("Primenjen profil: {0}", applied ?? "");
                StatusDetail.Text = Loc.T("Važi za ceo ekran dok je Lorvavo otvoren. „Reset to Default” odmah vraća original.");
            }
        }
    }
}
