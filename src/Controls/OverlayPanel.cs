/*
 * Renders a configurable block of overlay metrics as a WPF border and refreshes it from snapshots.
 * Build turns an OverlayLayout into a visual tree, either compact wrapping cells or a two-column
 * label/value grid, plus an optional frame-time graph and a hidden status line. It records each
 * value TextBlock in a map keyed by metric. Update then walks that map, formats each metric from
 * an OverlaySnapshot, redraws the graph polyline and shows or hides the status line. Build must
 * run before Update does anything, and calling Build again discards the previous tree and map.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Lorvavo.Models;
using Lorvavo.Services;

namespace Lorvavo.Controls;

/// <summary>Prikaz uključenih metrika overlaya.</summary>
public sealed class OverlayPanel : Border
{
    // Fiksne dimenzije grafa frame time-a.
    private const double GraphW = 220, GraphH = 44;

    /// <summary>
    /// Filled only by Value during Build; Update writes text only to the TextBlocks registered
    /// here, so a metric without an entry is never drawn.
    /// </summary>
    private readonly Dictionary<MetricId, TextBlock> _values = new();
    private OverlayLayout _layout = new();
    /// <summary>
    /// Defaults until Build replaces them from the layout colours.
    /// </summary>
    private Brush _text = Brushes.White, _accent = Brushes.Cyan, _dim = Brushes.Gray;
    /// <summary>
    /// These graph and status fields stay null until Build creates them, and Update checks for null
    /// before touching them.
    /// </summary>
    private Polyline? _graphLine;
    private TextBlock? _graphMax;
    private TextBlock? _status;
    private Canvas? _graph;

    /// <summary>
    /// Pixel snapping, layout rounding and Display text mode keep small overlay text sharp instead
    /// of blurred by subpixel positioning.
    /// </summary>
    public OverlayPanel()
    {
        SnapsToDevicePixels = true;
        UseLayoutRounding = true;
        TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
    }

    public void Build(OverlayLayout layout, bool showGraph)
    {
        _layout = layout.Clone();
        _values.Clear();

        _text = BrushFrom(layout.TextColor, Colors.White);
        _accent = BrushFrom(layout.AccentColor, Color.FromRgb(34, 211, 238));
        // The dim brush is the text colour at alpha 176, used for unavailable values and captions.
        // The cast is valid because BrushFrom always returns a SolidColorBrush.
        _dim = new SolidColorBrush(Color.FromArgb(176, ((SolidColorBrush)_text).Color.R, ((SolidColorBrush)_text).Color.G, ((SolidColorBrush)_text).Color.B));

        // Opacity is clamped to 0..1 before scaling to a byte, so 0.5 gives Math.Round(127.5) =
        // 128 and out-of-range settings cannot overflow the byte.
        Background = new SolidColorBrush(Color.FromArgb((byte)System.Math.Round(System.Math.Clamp(layout.BackgroundOpacity, 0, 1) * 255), 8, 10, 14));
        CornerRadius = new CornerRadius(8);
        Padding = new Thickness(10, 7, 10, 8);
        // A LayoutTransform, unlike a RenderTransform, makes the parent measure the scaled size.
        LayoutTransform = new ScaleTransform(layout.Scale, layout.Scale);

        var fs = System.Math.Clamp(layout.FontSize, 8, 40);
        var sp = System.Math.Clamp(layout.Spacing, 0, 30);

        // Metrike koje trenutačno nisu dostupne se preskaču.
        var metrics = layout.Metrics.Distinct().Where(m => m != MetricId.Ping || Features.NetBoost).OrderBy(m => (int)m).ToList();
        // The metric list is deduplicated and sorted by enum value, so display order follows
        // MetricId declaration order, not the order in the layout.
        var root = new StackPanel();

        if (layout.Compact)
        {
            // Compact mode puts each metric in a label+value cell. With spacing 4, each cell gets
            // 14 px right margin and 2 px bottom margin.
            var wrap = new WrapPanel { MaxWidth = 900 };
            foreach (var m in metrics.Where(m => m != MetricId.FrameGraph))
            {
                var cell = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, sp * 2 + 6, sp / 2) };
                cell.Children.Add(Label(m, fs, new Thickness(0, 0, 5, 0)));
                cell.Children.Add(Value(m, fs));
                wrap.Children.Add(cell);
            }
            root.Children.Add(wrap);
        }
        else
        {
            // Column 0 holds labels and column 1 values. Rows after the first get a top margin of
            // the spacing, so the first row sits flush with the padding.
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            int row = 0;
            foreach (var m in metrics.Where(m => m != MetricId.FrameGraph))
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var lab = Label(m, fs, new Thickness(0, row == 0 ? 0 : sp, 12, 0));
                var val = Value(m, fs);
                val.Margin = new Thickness(0, row == 0 ? 0 : sp, 0, 0);
                Grid.SetRow(lab, row); Grid.SetRow(val, row); Grid.SetColumn(val, 1);
                grid.Children.Add(lab); grid.Children.Add(val);
                row++;
            }
            root.Children.Add(grid);
        }

        // The graph appears only when the caller allows it and FrameGraph is selected. It is a
        // fixed 220×44 canvas with a translucent backing rectangle, the polyline and a caption for
        // the scale.
        if (showGraph && metrics.Contains(MetricId.FrameGraph))
        {
            // Prozorčić grafa: poluprozirna pozadina i crta frame time-a.
            _graph = new Canvas { Width = GraphW, Height = GraphH, Margin = new Thickness(0, sp + 6, 0, 0), ClipToBounds = true, HorizontalAlignment = HorizontalAlignment.Left };
            _graph.Children.Add(new Rectangle { Width = GraphW, Height = GraphH, Fill = new SolidColorBrush(Color.FromArgb(48, 255, 255, 255)), RadiusX = 3, RadiusY = 3 });
            _graphLine = new Polyline { Stroke = _accent, StrokeThickness = 1.4, StrokeLineJoin = PenLineJoin.Round };
            _graph.Children.Add(_graphLine);
            _graphMax = new TextBlock { FontSize = System.Math.Max(9, fs * 0.6), Foreground = _dim, Margin = new Thickness(4, 1, 0, 0) };
            _graph.Children.Add(_graphMax);
            root.Children.Add(_graph);
        }
        else
        {
            // Resetting these matters when Build runs again with the graph off; otherwise Update
            // would keep drawing into a detached canvas.
            _graph = null; _graphLine = null; _graphMax = null;
        }

        // Starts collapsed; Update makes it visible only for failed, permission or no-frame
        // capture states.
        _status = new TextBlock { FontSize = System.Math.Max(9, fs * 0.62), Foreground = UiBrushes.Warning, TextWrapping = TextWrapping.Wrap, MaxWidth = 260, Margin = new Thickness(0, 4, 0, 0), Visibility = Visibility.Collapsed };
        root.Children.Add(_status);

        // Shown only when nothing at all survived filtering.
        if (metrics.Count == 0)
        {
            root.Children.Add(new TextBlock { Text = Loc.T("Nijedna metrika nije izabrana"), Foreground = _dim, FontSize = fs * 0.8 });
        }

        // Replacing Child drops the whole previous tree.
        Child = root;
    }

    /// <summary>
    /// Labels use the accent colour at 66% of the font size, never below 8. FindResource needs a
    /// "HeadFont" entry in application resources.
    /// </summary>
    private TextBlock Label(MetricId m, double fs, Thickness margin) => new()
    {
        Text = ShortLabel(m), Foreground = _accent, FontFamily = (FontFamily)Application.Current.FindResource("HeadFont"),
        FontWeight = FontWeights.SemiBold, FontSize = System.Math.Max(8, fs * 0.66), VerticalAlignment = VerticalAlignment.Center, Margin = margin
    };

    private TextBlock Value(MetricId m, double fs)
    {
        // Model and present-mode names are long strings, so they get a lighter, smaller font and
        // are cut with an ellipsis at 260 px.
        bool wide = m is MetricId.PresentMode or MetricId.GpuModel or MetricId.CpuModel;
        var tb = new TextBlock
        {
            Foreground = _text, FontFamily = (FontFamily)Application.Current.FindResource("HeadFont"),
            FontWeight = wide ? FontWeights.Normal : FontWeights.SemiBold, FontSize = wide ? System.Math.Max(8, fs * 0.72) : fs,
            VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis,
            MaxWidth = wide ? 260 : double.PositiveInfinity, Text = "—"
        };
        // Registering the TextBlock here is what lets Update find it. The placeholder dash stays
        // until the first Update.
        _values[m] = tb;
        return tb;
    }

    /// <summary>
    /// Any metric not listed falls back to its enum name.
    /// </summary>
    public static string ShortLabel(MetricId m) => m switch
    {
        MetricId.CurrentFps => "FPS", MetricId.AvgFps => "AVG", MetricId.Low1 => "1% LOW", MetricId.Low01 => "0.1% LOW",
        MetricId.P99Fps => "P99", MetricId.FrameTime => "FRAME", MetricId.AvgFrameTime => "AVG FT", MetricId.FrameGraph => "GRAPH",
        MetricId.Stutter => "STUTTER", MetricId.GpuUsage => "GPU", MetricId.GpuTemp => "GPU °C", MetricId.GpuClock => "GPU CLK",
        MetricId.GpuVram => "VRAM", MetricId.CpuUsage => "CPU", MetricId.CpuTemp => "CPU °C", MetricId.RamUsage => "RAM",
        MetricId.Api => "API", MetricId.PresentMode => "MODE", MetricId.Resolution => "RES", MetricId.GpuModel => "GPU",
        MetricId.CpuModel => "CPU", MetricId.Ping => "PING", _ => m.ToString()
    };

    /// <summary>
    /// For each registered metric, a null result means no data: the TextBlock shows "N/A" in the
    /// dim brush. Stutter is null until frames exist and gets a "!" prefix plus orange while recent
    /// stutters are present. Ping turns orange on any lost ping or at 100 ms and above. CpuTemp
    /// always shows N/A. VRAM shows the total only when it is above zero, for example 3.24 of 8
    /// gives "3.2/8 GB".
    /// </summary>
    public void Update(OverlaySnapshot s)
    {
        var f = s.Frames;
        foreach (var (m, tb) in _values)
        {
            string? text = m switch
            {
                MetricId.CurrentFps => F0(f?.CurrentFps),
                MetricId.AvgFps => F0(f?.AvgFps),
                MetricId.Low1 => F0(f?.Low1),
                MetricId.Low01 => F0(f?.Low01),
                MetricId.P99Fps => F0(f?.P99Fps),
                MetricId.FrameTime => f?.FrameTimeMs is { } ft ? $"{ft:0.0} ms" : null,
                MetricId.AvgFrameTime => f?.AvgFrameTimeMs is { } aft ? $"{aft:0.0} ms" : null,
                MetricId.Stutter => f is null || f.Frames == 0 ? null : f.RecentStutters > 0 ? $"! {f.Stutters}" : $"{f.Stutters}",
                MetricId.GpuUsage => s.GpuUsage is { } gu ? $"{gu:0}%" : null,
                MetricId.GpuTemp => s.GpuTemp is { } gt ? $"{gt:0}°C" : null,
                MetricId.GpuClock => s.GpuClock is { } gc ? $"{gc:0} MHz" : null,
                MetricId.GpuVram => s.VramUsedGb is { } vu ? (s.VramTotalGb is { } vt and > 0 ? $"{vu:0.0}/{vt:0} GB" : $"{vu:0.0} GB") : null,
                MetricId.CpuUsage => s.CpuUsage is { } cu ? $"{cu:0}%" : null,
                MetricId.CpuTemp => null,
                MetricId.RamUsage => s.RamUsedGb is { } ru ? $"{ru:0.0}/{s.RamTotalGb:0} GB" : null,
                MetricId.Api => ApiText(s.Runtime),
                MetricId.PresentMode => ModeText(s.PresentMode),
                MetricId.Resolution => s.Resolution,
                MetricId.GpuModel => s.GpuName,
                MetricId.CpuModel => s.CpuName,
                MetricId.Ping => s.PingMs is { } png ? $"{png:0} ms" : null,
                _ => null
            };
            tb.Text = text ?? "N/A";
            tb.Foreground = text is null ? _dim
                : m == MetricId.Stutter && f?.RecentStutters > 0 ? Brushes.Orange
                : m == MetricId.Ping && (s.PingLost > 0 || s.PingMs is >= 100) ? Brushes.Orange
                : _text;
        }

        // Graf: frame time historija, y-os skalira prema 98. percentilu (rez šiljaka).
        if (_graphLine is not null && _graphMax is not null)
        {
            // The scale is the 98th-percentile sample times 1.35, never below 16.7 ms. With 100
            // samples the sorted index is 98, so a value of 20 ms gives a 27 ms top. Samples above
            // the top are clamped, and y is inverted with a 2 px inset, so 0 ms maps to y=42 and
            // the top maps to y=2. With fewer than two samples the line is empty and the caption
            // reads "frame time".
            var graph = f?.Graph ?? System.Array.Empty<double>();
            var pc = new PointCollection(graph.Length);
            if (graph.Length > 1)
            {
                var sorted = graph.OrderBy(x => x).ToArray();
                double max = System.Math.Max(16.7, sorted[(int)(sorted.Length * 0.98)] * 1.35);
                for (int i = 0; i < graph.Length; i++)
                    pc.Add(new Point(i * GraphW / (graph.Length - 1), GraphH - (System.Math.Min(graph[i], max) / max * (GraphH - 4)) - 2));
                _graphMax.Text = $"{max:0} ms";
            }
            else _graphMax.Text = "frame time";
            // Freezing the collection makes it read-only before it is handed to the polyline.
            pc.Freeze();
            _graphLine.Points = pc;
        }

        if (_status is not null)
        {
            bool warn = s.Capture is CaptureState.Failed or CaptureState.NeedsPermission or CaptureState.NoFrames;
            _status.Text = warn ? s.CaptureMessage : "";
            _status.Visibility = warn ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Rounds to whole numbers, so 59.6 becomes "60"; null passes through as null.
    /// </summary>
    private static string? F0(double? v) => v is null ? null : $"{v:0}";

    /// <summary>
    /// Groups capture runtime names into readable API families. An empty runtime returns null,
    /// which Update shows as N/A, and unknown names pass through unchanged.
    /// </summary>
    public static string ApiText(string runtime) => runtime switch { "" => null!, "DXGI" => "DirectX 10/11/12", "D3D9" => "DirectX 9", "Other" => "Vulkan/OpenGL", _ => runtime };

    /// <summary>
    /// Groups present-mode strings into exclusive fullscreen, independent flip or windowed
    /// composition. "Unknown" or empty gives null, and other strings pass through.
    /// </summary>
    public static string ModeText(string mode) => mode switch
    {
        "Unknown" or "" => null!,
        "Hardware: Legacy Flip" or "Hardware: Legacy Copy to front buffer" => "Exclusive fullscreen",
        "Hardware: Independent Flip" or "Hardware Composed: Independent Flip" => "Independent flip",
        "Composed: Flip" or "Composed: Copy with GPU GDI" or "Composed: Copy with CPU GDI" or "Composed: Composition Atlas" => "Windowed (DWM)",
        _ => mode
    };

    /// <summary>
    /// Blank or unparsable colour strings, including any parse exception, fall back to the given
    /// colour.
    /// </summary>
    private static SolidColorBrush BrushFrom(string hex, Color fallback)
    {
        try { if (!string.IsNullOrWhiteSpace(hex) && ColorConverter.ConvertFromString(hex) is Color c) return new SolidColorBrush(c); } catch { }
        return new SolidColorBrush(fallback);
    }
}
