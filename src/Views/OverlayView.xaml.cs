/*
 * Settings page for the in-game overlay: it builds metric checkboxes, color swatches and per-game
 * cards in code, fills them from the overlay settings, and turns each user edit back into a
 * settings change. Most edits end in LayoutEdited, which may switch the preset to Custom, saves
 * the settings, tells the overlay controller and rebuilds the preview. The _loading flag is shared
 * by every handler so that programmatic control updates during LoadFromSettings or preset syncing
 * are not written back. OnShown and OnHidden attach and detach the controller events, and the page
 * also lets the user request the measuring permission through an elevated PowerShell call.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Lorvavo.Controls;
using Lorvavo.Models;
using Lorvavo.Services;
using Lorvavo.Windows;
using Microsoft.Win32;

namespace Lorvavo.Views;

public partial class OverlayView : UserControl, IPageView
{
    /// <summary>
    /// Shortcut to the persisted overlay settings; each getter call goes through AppServices again,
    /// so it picks up a replaced settings object such as the one LoadLayout_Click assigns.
    /// </summary>
    private static OverlaySettings S => AppServices.Settings.Data.Overlay;
    /// <summary>
    /// The overlay controller may be absent, so every use below is null-checked or
    /// null-conditional.
    /// </summary>
    private static OverlayController? C => AppServices.Overlay;

    /// <summary>
    /// One checkbox per metric, filled by BuildMetricChecks; Metric_Click rebuilds the metric list
    /// from these boxes.
    /// </summary>
    private readonly Dictionary<MetricId, CheckBox> _checks = [];
    /// <summary>
    /// Whether the hardware can supply a metric, kept apart from the Pro lock so ApplyProLock can
    /// combine the two each time it runs.
    /// </summary>
    private readonly Dictionary<MetricId, bool> _supported = [];
    /// <summary>
    /// Set while controls are changed from code; handlers that check it return early so those
    /// changes are not saved as user edits.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// Set between OnShown and OnHidden so live updates are ignored while the page is not visible.
    /// </summary>
    private bool _shown;

    /// <summary>
    /// Each group shows the metrics whose MetricId lies between From and To inclusive, so the
    /// groups rely on the MetricId declaration order keeping each group's members contiguous.
    /// </summary>
    private static readonly (string Title, MetricId From, MetricId To)[] Groups =
    [
        ("FPS I FRAME TIME", MetricId.CurrentFps, MetricId.Stutter),
        ("GRAFIČKA", MetricId.GpuUsage, MetricId.GpuVram),
        ("PROCESOR I MEMORIJA", MetricId.CpuUsage, MetricId.RamUsage),
        ("SISTEM", MetricId.Api, MetricId.CpuModel),
        ("MREŽA", MetricId.Ping, MetricId.Ping),
    ];

    /// <summary>
    /// Label and optional note per metric; both go through Loc.T when the checkboxes are built, and
    /// a note can be replaced there for the GPU sensor metrics.
    /// </summary>
    private static readonly (MetricId Id, string Label, string? Note)[] MetricInfo =
    [
        (MetricId.CurrentFps, "Trenutni FPS", null),
        (MetricId.AvgFps, "Prosečan FPS (sesija)", null),
        (MetricId.Low1, "1% Low FPS", "Prikazuje se posle prvih 100 frejmova."),
        (MetricId.Low01, "0.1% Low FPS", "Prikazuje se posle prvih 1000 frejmova."),
        (MetricId.P99Fps, "99. percentil FPS (P99)", null),
        (MetricId.FrameTime, "Frame time (ms)", null),
        (MetricId.AvgFrameTime, "Prosečan frame time (ms)", null),
        (MetricId.FrameGraph, "Frame time grafikon (uživo)", null),
        (MetricId.Stutter, "Detekcija mikroštucanja", null),
        (MetricId.GpuUsage, "Opterećenje grafičke", null),
        (MetricId.GpuTemp, "Temperatura grafičke", null),
        (MetricId.GpuClock, "Takt grafičke", null),
        (MetricId.GpuVram, "Zauzeće VRAM-a", null),
        (MetricId.CpuUsage, "Opterećenje procesora", null),
        (MetricId.CpuTemp, "Temperatura procesora", "Nije podržano: nema pouzdanog izvora bez kernel drajvera (vidi ograničenja dole)."),
        (MetricId.RamUsage, "Zauzeće RAM-a", null),
        (MetricId.Api, "Grafički API", "DXGI = DirectX 10/11/12, tačna verzija se ne vidi."),
        (MetricId.PresentMode, "Režim prikaza (fullscreen / borderless)", null),
        (MetricId.Resolution, "Rezolucija igre", null),
        (MetricId.GpuModel, "Model grafičke", null),
        (MetricId.CpuModel, "Model procesora", null),
        (MetricId.Ping, "Ping (internet)", "Ping ka internetu (1.1.1.1), ne ka serveru igre — tačan ping servera prikazuje sama igra. Narandžast = izgubljen paket ili ping preko 100 ms."),
    ];

    /// <summary>
    /// Swatch colors as hex strings; the same string becomes the radio button's Tag, is stored in
    /// the layout, and is matched back by Select when settings load.
    /// </summary>
    private static readonly string[] TextColors = ["#FFFFFF", "#E5E7EB", "#FDE047", "#86EFAC", "#A5F3FC", "#FDBA74"];
    private static readonly string[] AccentColors = ["#22D3EE", "#F0FDFF", "#A78BFA", "#4ADE80", "#FACC15", "#F87171", "#FB923C"];

    public OverlayView()
    {
        // Metric checkboxes and swatches are built in code after the XAML exists, because they are
        // added into panels declared there.
        InitializeComponent();
        BuildMetricChecks();
        BuildSwatches(TextColorPanel, TextColors, "text");
        BuildSwatches(AccentColorPanel, AccentColors, "accent");
        Loc.Apply(this);

        // Responsive layout: below 980 px the right column gets zero width and the right panel
        // moves to column 0, row 1, under the left panel; for example at 900 px the two panels
        // stack, and at 1200 px they sit side by side with 8 px gaps.
        SizeChanged += (_, _) =>
        {
            var narrow = ActualWidth < 980;
            RightCol.Width = narrow ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
            Grid.SetColumn(RightPanel, narrow ? 0 : 1);
            Grid.SetRow(RightPanel, narrow ? 1 : 0);
            LeftPanel.Margin = narrow ? new Thickness(0) : new Thickness(0, 0, 8, 0);
            RightPanel.Margin = narrow ? new Thickness(0) : new Thickness(8, 0, 0, 0);
        };
    }

    // --- lifecycle ---

    public void OnShown()
    {
        // Settings are reread on each show so changes made elsewhere since the last visit appear
        // here.
        _shown = true;
        LoadFromSettings();
        if (C != null)
        {
            // Handlers are removed before being added so repeated OnShown calls without OnHidden
            // never leave duplicate subscriptions.
            C.Updated -= OnLiveUpdate;
            C.StateChanged -= OnState;
            C.GamesChanged -= BuildGames;
            C.Updated += OnLiveUpdate;
            C.StateChanged += OnState;
            C.GamesChanged += BuildGames;
        }
        UpdateStatus();
        BuildGames();
    }

    public void OnHidden()
    {
        // Detaching here stops the controller from updating this page while another page is shown.
        _shown = false;
        if (C != null)
        {
            C.Updated -= OnLiveUpdate;
            C.StateChanged -= OnState;
            C.GamesChanged -= BuildGames;
        }
    }

    private void OnState()
    {
        UpdateStatus();
    }

    private void OnLiveUpdate()
    {
        // Guards against an update that arrives after OnHidden.
        if (!_shown)
            return;
        UpdatePreviewData();
        UpdateStatus();
    }

    // --- load / build ---

    private void LoadFromSettings()
    {
        // Suppresses change handlers until every control holds its stored value; cleared before
        // the preview is rebuilt at the end.
        _loading = true;
        var layout = S.Layout;
        // Must run before the checkboxes are filled, because the loop below reads the IsEnabled it sets.
        ApplyProLock();
        EnableSwitch.IsChecked = S.Enabled;
        HideFgCheck.IsChecked = S.HideWhenNotForeground;
        AutoDetectCheck.IsChecked = S.AutoDetectGames;
        HotkeyCheck.IsChecked = S.Hotkey;
        // The graph is always marked shown; whether it actually appears follows from FrameGraph
        // being in the metric list, which the graph checkbox mirrors.
        S.ShowGraph = true;
        GraphCheck.IsChecked = layout.Metrics.Contains(MetricId.FrameGraph);

        // Only enabled boxes can appear checked, so a metric kept in the layout but locked or
        // unsupported shows unchecked.
        foreach (var (id, cb) in _checks)
            cb.IsChecked = cb.IsEnabled && layout.Metrics.Contains(id);

        FontSizeSlider.Value = layout.FontSize;
        ScaleSlider.Value = layout.Scale * 100;
        OpacitySlider.Value = layout.BackgroundOpacity * 100;
        SpacingSlider.Value = layout.Spacing;

        // Each radio panel is selected by Tag; the mode panel uses the strings Compact and
        // Detailed derived from the Compact flag.
        Select(PresetPanel, S.Preset);
        Select(PositionPanel, layout.Position.ToString());
        Select(ModePanel, layout.Compact ? "Compact" : "Detailed");
        Select(TextColorPanel, layout.TextColor);
        Select(AccentColorPanel, layout.AccentColor);
        LayoutCombo.ItemsSource = S.SavedLayouts.Select(l => l.Name).ToList();
        // The first saved layout is preselected, or none when the list is empty.
        LayoutCombo.SelectedIndex = S.SavedLayouts.Count > 0 ? 0 : -1;

        UpdatePresetHint();
        UpdateValueLabels();
        _loading = false;
        // Rebuilt after _loading is cleared so the preview reflects the fully loaded layout.
        RebuildPreview();
    }

    private void ApplyProLock()
    {
        // The Pro state is read on each call, so reloading settings also refreshes the lock after
        // a purchase.
        var pro = AppServices.IsPro;
        ProBanner.Visibility = pro ? Visibility.Collapsed : Visibility.Visible;
        // A metric box is usable only when the hardware supports it and either the user is Pro or
        // the controller lists it among FreeMetrics; for example CpuTemp stays disabled even for
        // Pro users because its _supported entry is false.
        foreach (var (id, cb) in _checks)
            cb.IsEnabled = _supported.GetValueOrDefault(id) &&
                           (pro || OverlayController.FreeMetrics.Contains(id));
        foreach (var c in new UIElement[]
                 {
                     ProfileCard, FontSizeSlider, ScaleSlider, OpacitySlider, SpacingSlider,
                     TextColorPanel, AccentColorPanel, ModePanel, GraphCheck
                 })
        {
            // Locked appearance controls are disabled and dimmed to 0.45 opacity rather than
            // hidden.
            c.IsEnabled = pro;
            c.Opacity = pro ? 1 : 0.45;
        }
    }

    private void GoPro_Click(object sender, RoutedEventArgs e)
    {
        (Window.GetWindow(this) as MainWindow)?.NavigateTo("pro");
    }

    /// <summary>
    /// Checks the radio button whose Tag equals the given string ignoring case and unchecks the
    /// rest; if no Tag matches, the panel ends with nothing checked.
    /// </summary>
    private static void Select(Panel panel, string tag)
    {
        foreach (var rb in panel.Children.OfType<RadioButton>())
            rb.IsChecked = string.Equals(rb.Tag as string, tag, StringComparison.OrdinalIgnoreCase);
    }

    // --- metric list ---

    private void BuildMetricChecks()
    {
        // Sensor availability and vendor name are read once here and used for the GPU temperature
        // and clock rows.
        var (gpu, vendor) = OverlayController.GpuSensorInfo;

        foreach (var (title, first, last) in Groups)
        {
            // The network group is skipped entirely when the NetBoost feature is off, so no Ping
            // checkbox or _supported entry exists then.
            if (first == MetricId.Ping && !Features.NetBoost)
                continue;
            MetricsPanel.Children.Add(new TextBlock
            {
                Text = title,
                Style = (Style)FindResource("Overline"),
                Margin = new Thickness(0, 14, 0, 8),
            });

            var panel = new StackPanel();
            foreach (var (id, label, baseNote) in MetricInfo.Where(m => m.Id >= first && m.Id <= last))
            {
                var note = baseNote;
                // CpuTemp is the only metric marked unavailable regardless of hardware.
                var available = id is not MetricId.CpuTemp;   // no trustworthy source in user mode
                // GPU temperature and clock replace their note with the sensor source or an
                // unavailability message, and their availability follows the sensor probe.
                if (id is MetricId.GpuTemp or MetricId.GpuClock)
                {
                    note = gpu
                        ? Loc.T("Izvor: {0} (drajver grafičke).", vendor)
                        : Loc.T("Nije dostupno za ovu grafičku — drajver ne daje vrednost (podržano: AMD i NVIDIA).");
                    // With no GPU sensor both boxes start disabled; ApplyProLock later keeps them
                    // disabled through _supported.
                    available = gpu;
                }
                var content = new StackPanel();
                content.Children.Add(new TextBlock { Text = Loc.T(label) });
                if (note != null)
                    content.Children.Add(new TextBlock
                    {
                        Text = Loc.T(note),
                        Style = (Style)FindResource("Note"),
                        Margin = new Thickness(0, 1, 0, 0),
                    });

                // Recorded before the checkbox exists so ApplyProLock and LoadFromSettings can
                // read it for every metric.
                _supported[id] = available;
                var cb = new CheckBox
                {
                    Content = content,
                    Margin = new Thickness(0, 0, 0, 9),
                    IsEnabled = available,
                    Tag = id,
                };
                // Only user clicks reach Metric_Click; setting IsChecked from code does not raise
                // Click.
                cb.Click += Metric_Click;
                _checks[id] = cb;
                panel.Children.Add(cb);
            }
            MetricsPanel.Children.Add(panel);
        }
    }

    private void BuildSwatches(Panel panel, string[] colors, string kind)
    {
        foreach (var hex in colors)
        {
            // Each swatch carries its hex in Tag for Select and paints its background from the
            // same string, so a malformed entry would throw during construction.
            var rb = new RadioButton
            {
                Style = (Style)FindResource("SwatchRadio"),
                GroupName = "sw-" + kind,
                Tag = hex,
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex)),
                ToolTip = hex,
            };
            rb.Click += (_, _) =>
            {
                if (kind == "text")
                    S.Layout.TextColor = hex;
                else
                    S.Layout.AccentColor = hex;
                // A color change leaves the metric list untouched, so it is passed as false and
                // never switches the preset to Custom.
                LayoutEdited(false);
            };
            panel.Children.Add(rb);
        }
    }

    // --- status ---

    private void UpdateStatus()
    {
        var c = C;
        var session = c?.Session;
        // Decides both the pre-session capture message and whether the permission box is shown.
        var canCapture = LiveFrameCapture.CanCaptureWithoutPrompt();

        // Three title states: overlay disabled, enabled with no game session, or a session
        // present, where the title also reflects the hotkey hide and the detail reflects a
        // per-game rule that turns the overlay off.
        if (!S.Enabled)
        {
            StateTitle.Text = Loc.T("Overlay je isključen");
            StateDetail.Text = Loc.T("Uključi ga, pa pokreni igru. Lorvavo mora ostati otvoren (može biti minimizovan).");
        }
        else if (session == null)
        {
            StateTitle.Text = Loc.T("Overlay je uključen — čekam igru");
            StateDetail.Text = Loc.T("Kad igra dođe u prvi plan, overlay se pojavi sam. Lorvavo mora ostati otvoren (može biti minimizovan).");
        }
        else
        {
            StateTitle.Text = c!.UserHidden ? Loc.T("Overlay je sakriven prečicom (Ctrl+Alt+O)") : Loc.T("Overlay je aktivan");
            StateDetail.Text = session.Rule?.OverlayEnabled == false
                ? Loc.T("Za ovu igru je overlay isključen (lista igara ispod).")
                : Loc.T("Prikazuje se preko igre dok je ona u prvom planu.");
        }

        GameText.Text = session != null
            ? $"{session.Name}  ({session.ExeName}, PID {session.Pid})"
            : Loc.T("Nijedna igra trenutno nije aktivna");

        var cap = c?.Capture;
        // Without a capture object or a session the text only reports readiness; otherwise it
        // follows the capture state, using the frame count from the latest snapshot while running
        // and the capture's own message for other states.
        CaptureText.Text = cap == null || session == null
            ? canCapture
                ? Loc.T("Spremno — PresentMon će meriti FPS kad igra radi (bez admin upita).")
                : Loc.T("Potrebna je dozvola za merenje (vidi dole).")
            : cap.State switch
            {
                CaptureState.Off => S.Enabled
                    ? Loc.T("Ne meri se (nijedna FPS metrika nije izabrana ili je overlay isključen za ovu igru).")
                    : "—",
                CaptureState.Running => Loc.T("Radi — {0} frejmova izmereno.", c!.Latest.Frames?.Frames ?? 0),
                _ => cap.Message,
            };

        // Colour follows the capture state alone: running is green, permission, failure and
        // no-frames are warning, and anything else including no capture is dim.
        CaptureText.Foreground = cap?.State switch
        {
            CaptureState.Running => UiBrushes.Success,
            CaptureState.NeedsPermission or CaptureState.Failed or CaptureState.NoFrames => UiBrushes.Warning,
            _ => UiBrushes.Dim,
        };

        var (gpu, vendor) = OverlayController.GpuSensorInfo;
        // The GPU sensor sentence is followed by a fixed sentence that CPU temperature is
        // unsupported, matching the CpuTemp rule in BuildMetricChecks.
        SensorText.Text = (gpu
            ? Loc.T("Temperatura i takt grafičke: {0}.", vendor)
            : Loc.T("Temperatura i takt grafičke: nisu dostupni za ovu grafičku.")) +
            " " + Loc.T("Temperatura procesora: nije podržana.");

        PermissionBox.Visibility = canCapture ? Visibility.Collapsed : Visibility.Visible;
        // Prompted capture is offered only while a game session exists and capture is not already
        // running.
        UacButton.IsEnabled = session != null && cap?.State != CaptureState.Running;
    }

    // --- preview ---

    private void RebuildPreview()
    {
        // Uses the controller's Layout() result when a game session exists or the user is not Pro;
        // otherwise the preview shows the stored layout directly, so a Pro user edits against
        // their own settings when no game is running.
        var layout = C != null && (C.Session != null || !AppServices.IsPro) ? C.Layout() : S.Layout;
        // Build recreates the preview's structure, and the data update that follows fills in
        // values.
        Preview.Build(layout, S.ShowGraph);
        UpdatePreviewData();
    }

    private void UpdatePreviewData()
    {
        // With a session the preview shows the controller's latest snapshot under a green live
        // badge; without one it shows sample values under a warning-colored badge.
        var live = C?.Session != null;
        PreviewBadge.Text = live ? Loc.T("UŽIVO") : Loc.T("PRIMER VREDNOSTI");
        PreviewBadge.Foreground = live ? UiBrushes.Success : UiBrushes.Warning;
        Preview.Update(live ? C!.Latest : OverlaySnapshot.Sample());
    }

    // --- change handlers ---

    private void LayoutEdited(bool metricsChanged)
    {
        // Edits caused by loading or syncing controls are not saved or propagated.
        if (_loading)
            return;

        // A metric edit under a named preset compares sorted lists; if they differ the preset
        // becomes Custom, for example unchecking Stutter while a preset that includes it is
        // active.
        if (metricsChanged && S.Preset != "Custom")
        {
            var current = S.Layout.Metrics.OrderBy(x => x);
            var preset = PresetMetrics(S.Preset).OrderBy(x => x);
            if (!current.SequenceEqual(preset))
            {
                S.Preset = "Custom";
                // _loading is held around the programmatic radio selection so handlers that check
                // it return early.
                _loading = true;
                Select(PresetPanel, "Custom");
                _loading = false;
                UpdatePresetHint();
            }
        }

        // Every accepted edit is saved immediately, then the controller is told, then the preview
        // is rebuilt.
        AppServices.Settings.Save();
        C?.LayoutChanged();
        RebuildPreview();
    }

    private static IEnumerable<MetricId> PresetMetrics(string preset)
    {
        // Custom and unknown names return the current metrics, so comparing against them never
        // reports a difference.
        return preset switch
        {
            "Minimal" => OverlayPresets.Minimal,
            "Enthusiast" => OverlayPresets.Enthusiast.Where(Supported),
            "Performance" => OverlayPresets.Performance,
            _ => S.Layout.Metrics,
        };
    }

    private static bool Supported(MetricId m)
    {
        // Mirrors the availability rules in BuildMetricChecks: CpuTemp is never supported, and GPU
        // temperature and clock depend on the sensor probe.
        return m switch
        {
            MetricId.CpuTemp => false,
            MetricId.GpuTemp or MetricId.GpuClock => OverlayController.GpuSensorInfo.Available,
            _ => true,
        };
    }

    private void UpdatePresetHint()
    {
        PresetHint.Text = S.Preset switch
        {
            "Minimal" => Loc.T("Minimal: samo FPS i frame time."),
            "Performance" => Loc.T("Performance: FPS, 1% low, frame time i opterećenje grafičke i procesora."),
            "Enthusiast" => Loc.T("Enthusiast: sve metrike koje su podržane na ovom računaru."),
            _ => Loc.T("Custom: sam biraš metrike ispod."),
        };
    }

    private void Preset_Click(object sender, RoutedEventArgs e)
    {
        // The preset name comes from the radio button's Tag; clicks during loading or from other
        // senders are ignored.
        if (_loading || sender is not RadioButton { Tag: string preset })
            return;
        S.Preset = preset;
        // Choosing Custom keeps the current metric list; any other preset replaces it with that
        // preset's metrics.
        if (preset != "Custom")
            S.Layout.Metrics = PresetMetrics(preset).ToList();

        // Checkboxes are resynced under _loading so only enabled boxes show checked, as in
        // LoadFromSettings.
        _loading = true;
        foreach (var (id, cb) in _checks)
            cb.IsChecked = cb.IsEnabled && S.Layout.Metrics.Contains(id);
        _loading = false;
        UpdatePresetHint();
        // Passed as false because the metrics now match the chosen preset by construction, so the
        // preset must not flip to Custom.
        LayoutEdited(false);
    }

    private void Metric_Click(object sender, RoutedEventArgs e)
    {
        if (_loading)
            return;
        // Enabled boxes contribute their checked state, while disabled boxes keep whatever the
        // layout already had; for example a free user's stored GpuTemp survives a click on another
        // box even though its box is locked and unchecked. The result is sorted by MetricId.
        S.Layout.Metrics = _checks
            .Where(kv => kv.Value.IsEnabled ? kv.Value.IsChecked == true : S.Layout.Metrics.Contains(kv.Key))
            .Select(kv => kv.Key)
            .OrderBy(x => x)
            .ToList();
        // Keeps the separate graph checkbox in step when FrameGraph is toggled from the metric
        // list.
        GraphCheck.IsChecked = S.Layout.Metrics.Contains(MetricId.FrameGraph);
        LayoutEdited(true);
    }

    private void Appearance_Changed(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        // ValueChanged can fire while the XAML is still being initialized, before the view is
        // loaded; without this check default slider values would overwrite the stored layout.
        if (_loading || !IsLoaded)
            return;
        // All four values are written on any slider change, so one handler serves every slider.
        S.Layout.FontSize = FontSizeSlider.Value;
        // Scale and opacity are stored as fractions and shown as percentages: a slider at 125
        // stores 1.25, and a slider at 80 stores 0.8.
        S.Layout.Scale = ScaleSlider.Value / 100.0;
        S.Layout.BackgroundOpacity = OpacitySlider.Value / 100.0;
        S.Layout.Spacing = SpacingSlider.Value;
        UpdateValueLabels();
        LayoutEdited(false);
    }

    private void UpdateValueLabels()
    {
        // Values are rounded to whole numbers for display only; the stored values keep the
        // slider's exact value.
        FontSizeValue.Text = $"{FontSizeSlider.Value:0} px";
        ScaleValue.Text = $"{ScaleSlider.Value:0}%";
        OpacityValue.Text = $"{OpacitySlider.Value:0}%";
        SpacingValue.Text = $"{SpacingSlider.Value:0} px";
    }

    private void Position_Click(object sender, RoutedEventArgs e)
    {
        // The Tag must parse as an OverlayPosition name; anything else leaves the layout
        // unchanged.
        if (sender is RadioButton { Tag: string tag } && Enum.TryParse(tag, out OverlayPosition pos))
        {
            S.Layout.Position = pos;
            LayoutEdited(false);
        }
    }

    private void Mode_Click(object sender, RoutedEventArgs e)
    {
        if (sender is RadioButton { Tag: string tag })
        {
            // Any tag other than Compact selects the detailed mode.
            S.Layout.Compact = tag == "Compact";
            LayoutEdited(false);
        }
    }

    private void Graph_Click(object sender, RoutedEventArgs e)
    {
        var on = GraphCheck.IsChecked == true;
        // ShowGraph is forced on; the graph's visibility is carried by the FrameGraph entry alone.
        S.ShowGraph = true;
        // Removing first and adding back only when checked keeps FrameGraph in the list at most
        // once.
        S.Layout.Metrics.Remove(MetricId.FrameGraph);
        if (on)
            S.Layout.Metrics.Add(MetricId.FrameGraph);
        // Syncs the matching metric checkbox; setting IsChecked from code does not raise its
        // Click.
        _checks[MetricId.FrameGraph].IsChecked = on;
        // Passed as true so a graph toggle under a named preset can switch the preset to Custom.
        LayoutEdited(true);
    }

    // --- global options ---

    private void Enable_Click(object sender, RoutedEventArgs e)
    {
        S.Enabled = EnableSwitch.IsChecked == true;
        AppServices.Settings.Save();
        AppServices.Log.Info("Overlay", S.Enabled ? Loc.T("FPS overlay uključen.") : Loc.T("FPS overlay isključen."));
        // The controller re-evaluates its state with the new flag, and the status text updates
        // without waiting for an event.
        C?.Refresh();
        UpdateStatus();
    }

    private void Option_Click(object sender, RoutedEventArgs e)
    {
        // All three options are read together, so one handler serves every option checkbox.
        S.HideWhenNotForeground = HideFgCheck.IsChecked == true;
        S.AutoDetectGames = AutoDetectCheck.IsChecked == true;
        S.Hotkey = HotkeyCheck.IsChecked == true;
        AppServices.Settings.Save();
        (Window.GetWindow(this) as MainWindow)?.UpdateHotkey();
        C?.Refresh();
    }

    private void SaveLayout_Click(object sender, RoutedEventArgs e)
    {
        // Names are trimmed, and an empty name stops with a prompt before anything is changed.
        var name = LayoutName.Text.Trim();
        if (name.Length == 0)
        {
            LayoutStatus.Text = Loc.T("Upiši ime rasporeda.");
            return;
        }
        var layout = S.Layout.Clone();
        layout.Name = name;
        // Names are unique ignoring case: saving "Raid" when "raid" exists replaces the older
        // entry rather than adding a second one.
        S.SavedLayouts.RemoveAll(l => l.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        S.SavedLayouts.Add(layout);
        AppServices.Settings.Save();
        LayoutCombo.ItemsSource = S.SavedLayouts.Select(l => l.Name).ToList();
        LayoutCombo.SelectedItem = name;
        LayoutName.Text = "";
        LayoutStatus.Text = Loc.T("Raspored „{0}” je sačuvan.", name);
        // Game cards are rebuilt so their layout combos list the new name.
        BuildGames();
    }

    private void LoadLayout_Click(object sender, RoutedEventArgs e)
    {
        if (LayoutCombo.SelectedItem is not string name)
            return;
        // Lookup uses an exact, case-sensitive match on the selected name.
        var layout = S.SavedLayouts.FirstOrDefault(l => l.Name == name);
        if (layout == null)
            return;
        S.Layout = layout.Clone();
        // The loaded layout becomes the working layout under the Custom preset, named Custom so it
        // is not mistaken for the saved entry.
        S.Layout.Name = "Custom";
        S.Preset = "Custom";
        AppServices.Settings.Save();
        // Reloading refreshes every control and the preview from the new layout before the
        // controller is notified.
        LoadFromSettings();
        C?.LayoutChanged();
        LayoutStatus.Text = Loc.T("Učitan raspored „{0}”.", name);
    }

    private void DeleteLayout_Click(object sender, RoutedEventArgs e)
    {
        if (LayoutCombo.SelectedItem is not string name)
            return;
        S.SavedLayouts.RemoveAll(l => l.Name == name);
        // Games pointing at the deleted layout are reset to null, which their combos show as the
        // global layout.
        foreach (var g in S.Games.Where(g => g.LayoutName == name))
            g.LayoutName = null;
        AppServices.Settings.Save();
        LayoutCombo.ItemsSource = S.SavedLayouts.Select(l => l.Name).ToList();
        LayoutCombo.SelectedIndex = S.SavedLayouts.Count > 0 ? 0 : -1;
        LayoutStatus.Text = Loc.T("Raspored „{0}” je obrisan.", name);
        BuildGames();
        // The controller is notified because a running game may have been using the deleted
        // layout.
        C?.LayoutChanged();
    }

    // --- recent games ---

    private void BuildGames()
    {
        GamesPanel.Children.Clear();
        // Most recently seen games come first.
        var games = S.Games.OrderByDescending(g => g.LastSeen).ToList();
        GamesEmpty.Visibility = games.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        // Index 0 stands for the global layout and is stored as null; saved layout names follow.
        List<string> layoutNames = [Loc.T("Globalni raspored")];
        layoutNames.AddRange(S.SavedLayouts.Select(l => l.Name));
        List<string> colorNames = [Loc.T("Bez promene boja")];
        // Color choices: index 0 means no change and is stored as null, then the built-in presets,
        // the literal Custom entry and the saved color profiles.
        colorNames.AddRange(ColorPresets.BuiltIn);
        colorNames.Add("Custom");
        colorNames.AddRange(AppServices.Settings.Data.Color.SavedProfiles.Select(p => p.Name));

        foreach (var game in games)
        {
            var card = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(14, 10, 14, 10),
                Margin = new Thickness(0, 0, 0, 8),
            }.Dyn(Border.BackgroundProperty, "Surface2").Dyn(Border.BorderBrushProperty, "Border");

            var row = new DockPanel();
            var remove = new Button { Style = (Style)FindResource("BtnGhost"), ToolTip = Loc.T("Ukloni iz liste"), VerticalAlignment = VerticalAlignment.Top };
            remove.Content = new TextBlock { Text = "\uE74D", Style = (Style)FindResource("Icon") };
            // Each card's closure captures its own game rule, so the remove button and the
            // controls edit that rule directly.
            remove.Click += (_, _) => RemoveGame(game);
            DockPanel.SetDock(remove, Dock.Right);
            row.Children.Add(remove);

            var body = new StackPanel();
            var titleRow = new StackPanel { Orientation = Orientation.Horizontal };
            titleRow.Children.Add(new TextBlock { Text = game.Name, FontWeight = FontWeights.SemiBold, FontSize = 14.5 });
            var chip = new Border { Style = (Style)FindResource("Chip") };
            chip.Child = new TextBlock
            {
                Text = game.Source == "Auto" ? Loc.T("AUTOMATSKI") : Loc.T("RUČNO"),
                Style = (Style)FindResource("ChipText"),
            };
            titleRow.Children.Add(chip);
            body.Children.Add(titleRow);
            body.Children.Add(new TextBlock
            {
                Text = game.ExePath,
                Style = (Style)FindResource("Note"),
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextWrapping = TextWrapping.NoWrap,
                Margin = new Thickness(0, 2, 0, 8),
            });

            var panel = new WrapPanel();
            var onBox = new CheckBox { Content = Loc.T("Overlay"), IsChecked = game.OverlayEnabled, Margin = new Thickness(0, 0, 18, 6), VerticalAlignment = VerticalAlignment.Center };
            onBox.Click += (_, _) =>
            {
                game.OverlayEnabled = onBox.IsChecked == true;
                Changed();
            };
            panel.Children.Add(onBox);

            // Per-game layout and color choices are Pro-only and shown disabled otherwise.
            var combo = new ComboBox { Width = 190, Height = 34, Margin = new Thickness(0, 0, 10, 6), ItemsSource = layoutNames, ToolTip = Loc.T("Raspored overlaya za ovu igru"), IsEnabled = AppServices.IsPro };
            // A name that is no longer in the list gives IndexOf -1, which Math.Max turns into 0,
            // so such a game shows the global layout until changed.
            combo.SelectedIndex = game.LayoutName == null ? 0 : Math.Max(0, layoutNames.IndexOf(game.LayoutName));
            // Handlers are attached after the initial selection so setting SelectedIndex here does
            // not trigger a save.
            combo.SelectionChanged += (_, _) =>
            {
                game.LayoutName = combo.SelectedIndex > 0 ? (string)combo.SelectedItem : null;
                Changed();
            };
            panel.Children.Add(combo);

            var colorCombo = new ComboBox { Width = 200, Height = 34, Margin = new Thickness(0, 0, 10, 6), ItemsSource = colorNames, ToolTip = Loc.T("Profil boja koji se primenjuje kad se igra pokrene (uključi u Color Settings)"), IsEnabled = AppServices.IsPro };
            // Same fallback as the layout combo: an unknown profile name shows as no change.
            colorCombo.SelectedIndex = game.ColorProfile == null ? 0 : Math.Max(0, colorNames.IndexOf(game.ColorProfile));
            colorCombo.SelectionChanged += (_, _) =>
            {
                game.ColorProfile = colorCombo.SelectedIndex > 0 ? (string)colorCombo.SelectedItem : null;
                Changed();
            };
            panel.Children.Add(colorCombo);

            body.Children.Add(panel);
            row.Children.Add(body);
            card.Child = row;
            GamesPanel.Children.Add(card);
        }
    }

    private void Changed()
    {
        // Per-game edits save, let the controller re-evaluate the game rules, and reapply the
        // layout.
        AppServices.Settings.Save();
        C?.Refresh();
        C?.LayoutChanged();
    }

    private void RemoveGame(OverlayGameRule game)
    {
        S.Games.Remove(game);
        // Removing an auto-detected game records its path in IgnoredExes, once and ignoring case;
        // manually added games are only removed.
        if (game.Source == "Auto" && !S.IgnoredExes.Contains(game.ExePath, StringComparer.OrdinalIgnoreCase))
            S.IgnoredExes.Add(game.ExePath);
        AppServices.Settings.Save();
        AppServices.Log.Info("Overlay", Loc.T("Igra uklonjena iz liste: {0}", game.Name));
        BuildGames();
    }

    private void AddGame_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog { Filter = Loc.T("Igra (*.exe)|*.exe"), Title = Loc.T("Izaberi .exe fajl igre") };
        if (dialog.ShowDialog(Window.GetWindow(this)) != true)
            return;
        var path = dialog.FileName;
        // Paths are compared ignoring case, so the same executable cannot be listed twice.
        if (S.Games.Any(g => g.ExePath.Equals(path, StringComparison.OrdinalIgnoreCase)))
        {
            MessageDialog.Show(Window.GetWindow(this), Loc.T("Igra je već na listi"), path, Loc.T("U redu"));
            return;
        }
        // Adding a game by hand clears any earlier ignore entry for the same path.
        S.IgnoredExes.RemoveAll(x => x.Equals(path, StringComparison.OrdinalIgnoreCase));
        S.Games.Add(new OverlayGameRule
        {
            Name = GameDetector.FriendlyName(path),
            ExePath = path,
            Source = "Ručno",
        });
        AppServices.Settings.Save();
        AppServices.Log.Info("Overlay", Loc.T("Igra ručno dodata: {0}", path));
        BuildGames();
    }

    // --- permission ---

    private void Grant_Click(object sender, RoutedEventArgs e)
    {
        GrantPerfLogPermission(Window.GetWindow(this));
    }

    /// Adds the current user to the built-in "Performance Log Users" group via a UAC prompt. Takes
    /// effect after the next logon.
    public static void GrantPerfLogPermission(Window? owner)
    {
        // Any result other than Primary (the confirm button) cancels before anything runs.
        if (MessageDialog.Show(
                owner,
                Loc.T("Dozvola za merenje FPS-a"),
                Loc.T("Lorvavo će tvoj Windows nalog dodati u ugrađenu grupu „Performance Log Users”. Ta grupa sme da prati događaje performansi (ETW) — to je sve što treba za merenje FPS-a i praćenje mreže po programima. Windows će tražiti admin potvrdu (UAC). Promena važi posle odjave i ponovne prijave na Windows."),
                Loc.T("Dodaj nalog u grupu"),
                null,
                false,
                new[]
                {
                    Loc.T("Ne daje administratorska prava i ne menja ništa drugo."),
                    Loc.T("Poništavanje: Computer Management → Local Users and Groups → Groups → Performance Log Users → ukloni svoj nalog."),
                },
                true) != DialogChoice.Primary)
            return;

        // Reads the current user's SID; it is spliced into the PowerShell command inside single
        // quotes, so only values made of S-1- followed by digits and hyphens are allowed through,
        // and anything else returns without running.
        var sid = System.Security.Principal.WindowsIdentity.GetCurrent().User?.Value;
        if (sid == null || !System.Text.RegularExpressions.Regex.IsMatch(sid, @"^S-1-[0-9-]+$"))
            return;

        try
        {
            // The command exits 0 when the member is added or already present and 1 on any other
            // error; runas with shell execute requests elevation.
            using var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                "powershell.exe",
                "-NoProfile -ExecutionPolicy Bypass -WindowStyle Hidden -Command \"" +
                "try { Add-LocalGroupMember -SID 'S-1-5-32-559' -Member '" + sid + "' -ErrorAction Stop; exit 0 } " +
                "catch { if ($_.FullyQualifiedErrorId -like '*MemberExists*') { exit 0 } else { exit 1 } }\"")
            {
                UseShellExecute = true,
                Verb = "runas",
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
            });
            // Waits up to 30 seconds; a timeout or a null process counts as failure and is logged
            // with code -1.
            var ok = p?.WaitForExit(30000) == true;
            if (ok && p!.ExitCode == 0)
            {
                AppServices.Log.Success("Overlay", Loc.T("Nalog je dodat u grupu Performance Log Users (važi posle odjave/prijave)."));
                MessageDialog.Show(owner, Loc.T("Gotovo"), Loc.T("Nalog je dodat u grupu. Odjavi se i ponovo prijavi na Windows (ili restartuj računar) — posle toga overlay meri FPS, a Net Boost prati mrežu bez upita."), Loc.T("U redu"));
            }
            else
            {
                AppServices.Log.Error("Overlay", Loc.T("Dodavanje u grupu Performance Log Users nije uspelo (kod {0}).", ok ? p!.ExitCode : -1));
                MessageDialog.Show(owner, Loc.T("Nije uspelo"), Loc.T("Windows nije dodao nalog u grupu. Možeš i dalje da meriš uz UAC upit za svaku igru."), Loc.T("U redu"));
            }
        }
        catch (System.ComponentModel.Win32Exception)
        {
            // UAC declined or PowerShell missing.
        }
    }

    private void Uac_Click(object sender, RoutedEventArgs e)
    {
        // Starts capture through the controller's prompted path, then refreshes the status text at
        // once.
        C?.StartCaptureWithPrompt();
        UpdateStatus();
    }
}
