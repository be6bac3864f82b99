/*
 * Converts binding values to WPF Visibility and draws a three-quarter ring gauge.
 * BoolToVisibilityConverter and StringToVisibilityConverter are one-way: ConvertBack throws, so
 * they only suit one-way bindings. RingGauge has no template and paints everything itself in
 * OnRender: a grey track arc, a coloured value arc scaled to 0–100, the percentage in the centre,
 * the title above it and an optional caption below it. Each of its dependency properties is
 * registered with AffectsRender, so setting any of them schedules a fresh OnRender. The static Arc
 * helper builds the arc geometry.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Lorvavo.Services;

namespace Lorvavo.Controls;

public sealed class BoolToVisibilityConverter : IValueConverter
{
    public bool Invert { get; set; }
    /// <summary>
    /// A null or non-bool value counts as false, so it gives Collapsed, or Visible when Invert is
    /// set.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var visible = value is bool b && b;
        if (Invert) visible = !visible;
        return visible ? Visibility.Visible : Visibility.Collapsed;
    }
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

public sealed class StringToVisibilityConverter : IValueConverter
{
    /// <summary>
    /// Any non-string value casts to null and is treated as blank, so it gives Collapsed.
    /// Whitespace-only text also gives Collapsed.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => string.IsNullOrWhiteSpace(value as string) ? Visibility.Collapsed : Visibility.Visible;
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

/// <summary>
/// Prsten (¾ kruga) sa vrednošću u sredini, naslovom iznad i podatkom ispod.
/// </summary>
public sealed class RingGauge : FrameworkElement
{
    public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public string Caption { get => (string)GetValue(CaptionProperty); set => SetValue(CaptionProperty, value); }
    public Brush RingBrush
    {
        get => (Brush)GetValue(RingBrushProperty);
        set => SetValue(RingBrushProperty, value);
    }

    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(double), typeof(RingGauge),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(RingGauge),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty CaptionProperty =
        DependencyProperty.Register(nameof(Caption), typeof(string), typeof(RingGauge),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty RingBrushProperty =
        DependencyProperty.Register(nameof(RingBrush), typeof(Brush), typeof(RingGauge),
            new FrameworkPropertyMetadata(Brushes.Red,
                FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// These theme brushes are fetched from ThemeManager on every access, so each render uses
    /// whatever the lookup returns at that moment.
    /// </summary>
    private static Brush Track => ThemeManager.Get("Surface3");
    static readonly Typeface Head = new(new FontFamily("Bahnschrift"), FontStyles.Normal,
                                        FontWeights.SemiBold, FontStretches.Normal);
    static readonly Typeface Body = new(new FontFamily("Segoe UI"), FontStyles.Normal,
                                        FontWeights.Normal, FontStretches.Normal);
    private static Brush TextBrush => ThemeManager.Get("Text");
    private static Brush DimBrush => ThemeManager.Get("TextMute");

    static Brush Freeze(Brush b) { b.Freeze(); return b; }

    protected override void OnRender(DrawingContext dc)
    {
        // The gauge is laid out in a square whose side is the smaller of the two actual
        // dimensions. Below 40 pixels nothing is drawn at all.
        var size = Math.Min(ActualWidth, ActualHeight);
        if (size < 40) return;

        var c = new Point(ActualWidth / 2, ActualHeight / 2);
        // Worked example for a 200×150 control: size = 150, stroke = max(6, 10.5) = 10.5, radius =
        // 75 − 5.25 − 2 = 67.75. Subtracting half the stroke plus a 2-pixel margin keeps the outer
        // edge of the stroke inside the square.
        var stroke = Math.Max(6, size * 0.07);
        var radius = size / 2 - stroke / 2 - 2;

        // Track: ¾ kruga, ostavlja otvor dole
        var trackPen = new Pen(Track, stroke)
            { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
        // In screen coordinates 135° is lower-left. A clockwise sweep of 270° ends at 405° (= 45°,
        // lower-right), which leaves a 90° opening at the bottom.
        dc.DrawGeometry(null, trackPen, Arc(c, radius, 135, 270));

        // Vrednost
        var v = Math.Clamp(Value, 0, 100);
        // Values at or below 0.3 draw no value arc, so a zero value shows only the track. For
        // Value = 50 the sweep is 135°, ending at 270°, which is straight up.
        if (v > 0.3)
        {
            var pen = new Pen(RingBrush, stroke)
                { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
            // The value arc starts at the same 135° as the track, so it fills the track from its
            // lower-left end.
            dc.DrawGeometry(null, pen, Arc(c, radius, 135, 270 * v / 100.0));
        }

        // FormattedText needs the pixels-per-DIP factor so that text is measured and rendered at
        // the monitor's DPI.
        var dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;

        // Vrednost u sredini
        var headSize = size * 0.21;
        // The clamped value is what gets printed, rounded to a whole number. For example, Value =
        // 120 prints "100%" and 42.6 prints "43%".
        var valueText = new FormattedText($"{v:0}%", System.Globalization.CultureInfo.CurrentUICulture,
            FlowDirection.LeftToRight, Head, headSize, TextBrush, dpi);
        // The text is centred on the ring centre using its measured width and height, then lifted
        // by 4% of size.
        dc.DrawText(valueText, new Point(c.X - valueText.Width / 2,
                                         c.Y - valueText.Height / 2 - size * 0.04));

        // Naslov
        var t = new FormattedText(Title, System.Globalization.CultureInfo.CurrentUICulture,
            FlowDirection.LeftToRight, Head, Math.Max(10, size * 0.075),
            DimBrush, dpi);
        // The title's top edge sits 23% of size above the centre. Its font never drops below 10.
        dc.DrawText(t, new Point(c.X - t.Width / 2, c.Y - size * 0.23));

        // The caption is drawn only when it is non-empty. Its top edge sits 13% of size below the
        // centre, with a minimum font size of 9.5.
        if (!string.IsNullOrEmpty(Caption))
        {
            var s = new FormattedText(Caption, System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight, Body,
                Math.Max(9.5, size * 0.062), DimBrush, dpi);
            dc.DrawText(s, new Point(c.X - s.Width / 2, c.Y + size * 0.13));
        }
    }

    /// <summary>Luk od startDeg u dužini sweepDeg.
    /// U screen koordinatama y ide *nadole*, dakle ugao raste u smeru kazaljke(WPF: SweepDirection.Clockwise).</summary>
    static Geometry Arc(Point c, double r, double startDeg, double sweepDeg)
    {
        // A full 360° sweep would make the start and end points identical, and an arc between
        // coincident points draws nothing. Capping at 359.9 keeps a visible, almost-closed circle.
        sweepDeg = Math.Min(sweepDeg, 359.9);
        double a0 = startDeg * Math.PI / 180;
        double a1 = (startDeg + sweepDeg) * Math.PI / 180;
        // The endpoints lie on the circle at the start and end angles. ArcTo then picks the path
        // between them using the flags below.
        var p0 = new Point(c.X + r * Math.Cos(a0), c.Y + r * Math.Sin(a0));
        var p1 = new Point(c.X + r * Math.Cos(a1), c.Y + r * Math.Sin(a1));

        var geo = new StreamGeometry();
        using (var ctx = geo.Open())
        {
            ctx.BeginFigure(p0, false, false);
            // isLargeArc selects the longer of the two possible arcs between the points. Without
            // it, the 270° track would render as its 90° complement.
            ctx.ArcTo(p1, new Size(r, r), 0,
                isLargeArc: sweepDeg > 180,
                sweepDirection: SweepDirection.Clockwise,
                isStroked: true, isSmoothJoin: false);
        }
        // Freezing makes the geometry immutable, so WPF can skip change tracking for it.
        geo.Freeze();
        return geo;
    }
}
