using System.Windows;
using System.Windows.Media;

namespace Lorvavo.Controls;

/// <summary>
/// Two‑series chart with a glow under the lines.
///
/// Uses a **fixed** 0–100 % range, so the graph always looks identically
/// expressive. Points come in from the outside; the chart only keeps a
/// fixed-capacity window of the most recent samples.
/// </summary>
public sealed class Sparkline : FrameworkElement
{
    private const int Capacity = 60;
    private readonly double[] _a = new double[Capacity];
    private readonly double[] _b = new double[Capacity];
    private int _count;

    private static bool Light => Services.ThemeManager.IsLight;

    private static readonly Pen GridDark = MakePen(Color.FromRgb(0x22, 0x22, 0x2B), 1);
    private static readonly Pen GridLight = MakePen(Color.FromRgb(0xDC, 0xE6, 0xEB), 1);
    private static readonly Pen PenA = MakePen(Color.FromRgb(0x22, 0xD3, 0xEE), 2);
    // Series B: deep azure in the light theme, pale cyan in the dark one.
    private static readonly Pen PenBDark = MakePen(Color.FromRgb(0xE0, 0xF7, 0xFF), 2);
    private static readonly Pen PenBLight = MakePen(Color.FromRgb(0x0E, 0x74, 0x90), 2);
    private static readonly Brush FillA = MakeFill(Color.FromRgb(0x22, 0xD3, 0xEE));
    private static readonly Brush FillBDark = MakeFill(Color.FromRgb(0xE0, 0xF7, 0xFF));
    private static readonly Brush FillBLight = MakeFill(Color.FromRgb(0x0E, 0x74, 0x90));
    private static Pen GridPen => Light ? GridLight : GridDark;
    private static Pen PenB => Light ? PenBLight : PenBDark;
    private static Brush FillB => Light ? FillBLight : FillBDark;

    private static Pen MakePen(Color c, double t)
    {
        var p = new Pen(new SolidColorBrush(c), t) { LineJoin = PenLineJoin.Round };
        p.Freeze(); return p;
    }
    private static Brush MakeFill(Color c)
    {
        // The gradient runs from alpha 70 at the top to fully transparent at the bottom.
        var g = new LinearGradientBrush(Color.FromArgb(70, c.R, c.G, c.B),
            Color.FromArgb(0, c.R, c.G, c.B), 90);
        g.Freeze(); return g;
    }

    /// <summary>Push one sample of both series, each in [0, 100].</summary>
    public void Push(double a, double b)
    {
        // Shift left by one so index Capacity-1 always holds the newest sample; the oldest falls
        // off the front.
        Array.Copy(_a, 1, _a, 0, Capacity - 1);
        Array.Copy(_b, 1, _b, 0, Capacity - 1);
        _a[^1] = a; _b[^1] = b;
        // _count saturates at Capacity, so only the last _count slots hold real samples.
        if (_count < Capacity) _count++;
        InvalidateVisual();
    }

    protected override void OnRender(DrawingContext dc)
    {
        double w = ActualWidth, h = ActualHeight;
        if (w < 10 || h < 10) return;
        // Transparent background makes the whole area hit-testable, not just the strokes.
        dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, w, h));
        for (int i = 0; i <= 4; i++)
        {
            // Adding half a pixel centres the 1 px line on a pixel row so it stays sharp.
            double y = Math.Round(h * i / 4) + .5;
            dc.DrawLine(GridPen, new(0, y), new(w, y));
        }
        // A line needs at least two points; the grid still draws while empty.
        if (_count < 2) return;
        // Series B is drawn first so series A ends up on top.
        Draw(dc, _b, PenB, FillB, w, h);
        Draw(dc, _a, PenA, FillA, w, h);
    }

    private void Draw(DrawingContext dc, double[] data, Pen pen, Brush fill, double w, double h)
    {
        // Valid samples sit at the end of the array, so drawing starts at Capacity - _count and
        // the newest point is at the right edge.
        int start = Capacity - _count;
        // Spacing is fixed by Capacity, not _count; with 60 slots and w = 590 each step is 10, so
        // a partly filled chart grows in from the right.
        double step = w / (Capacity - 1);
        Point P(int k) => new(k * step,
            h - Math.Clamp(data[k], 0, 100) / 100 * (h - 4) - 2);

        var line = new StreamGeometry();
        using (var g = line.Open())
        {
            g.BeginFigure(P(start), false, false);
            for (int k = start + 1; k < Capacity; k++) g.LineTo(P(k), true, true);
        }
        line.Freeze();

        var area = new StreamGeometry();
        using (var g = area.Open())
        {
            // The fill is closed down to the baseline at both ends so the gradient spans only the
            // drawn part.
            g.BeginFigure(new(start * step, h), true, true);
            for (int k = start; k < Capacity; k++) g.LineTo(P(k), false, true);
            g.LineTo(new(w, h), false, false);
        }
        area.Freeze();

        dc.DrawGeometry(fill, null, area);   // glow first
        dc.DrawGeometry(null, pen, line);    // line on top of its fill
    }
}
