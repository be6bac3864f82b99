using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Lorvavo.Controls;
using Lorvavo.Models;
using static Lorvavo.Native.NativeMethods;

namespace Lorvavo.Windows;

/// <summary>
/// Prozor overlaya preko igre: bez okvira, providan, uvek na vrhu, klikovi prolaze kroz njega i
/// nikad ne uzima fokus. Drži jedan OverlayPanel u uglu ekrana na kom je igra.
/// </summary>
public sealed class OverlayWindow : Window
{
    /// <summary>Razmak od ivice ekrana, u DIP-ovima.</summary>
    private const double EdgeGap = 12;

    private readonly OverlayPanel _panel = new();
    private OverlayPosition _position;
    private nint _gameHwnd;

    public OverlayWindow()
    {
        WindowStyle = WindowStyle.None;
        AllowsTransparency = true;
        Background = Brushes.Transparent;
        Topmost = true;
        ShowActivated = false;
        ShowInTaskbar = false;
        Focusable = false;
        IsHitTestVisible = false;
        ResizeMode = ResizeMode.NoResize;
        SizeToContent = SizeToContent.WidthAndHeight;
        Title = "Lorvavo Overlay";
        Content = _panel;
        // The extended styles can only be set once the window has a handle.
        SourceInitialized += (_, _) =>
        {
            var h = new WindowInteropHelper(this).Handle;
            SetWindowLong(h, GWL_EXSTYLE, GetWindowLong(h, GWL_EXSTYLE) | WS_EX_TRANSPARENT | WS_EX_LAYERED | WS_EX_TOOLWINDOW | WS_EX_NOACTIVATE);
        };
        // The size is known only after layout; a changed layout or metric count moves the corner.
        SizeChanged += (_, _) => Place();
    }

    public void Build(OverlayLayout layout, bool showGraph)
    {
        _position = layout.Position;
        _panel.Build(layout, showGraph);
        Place();
    }

    public void UpdateData(OverlaySnapshot s) => _panel.Update(s);

    /// <summary>Shows the overlay on the monitor of the game window (0 = the overlay's own monitor).</summary>
    public void ShowOver(nint gameHwnd)
    {
        _gameHwnd = gameHwnd;
        if (!IsVisible) Show();
        Place();
        KeepOnTop();
    }

    /// <summary>A fullscreen game can push itself above other topmost windows; this takes the place back.</summary>
    public void KeepOnTop()
    {
        var h = new WindowInteropHelper(this).Handle;
        if (h != 0) SetWindowPos(h, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE);
    }

    /// <summary>Moves the window into the layout's corner of the game's monitor, in device pixels.</summary>
    private void Place()
    {
        var h = new WindowInteropHelper(this).Handle;
        if (h == 0) return;
        var info = new MONITORINFO { cbSize = Marshal.SizeOf<MONITORINFO>() };
        if (!GetMonitorInfo(MonitorFromWindow(_gameHwnd != 0 ? _gameHwnd : h, MONITOR_DEFAULTTONEAREST), ref info)) return;
        var r = info.rcMonitor;
        var dpi = VisualTreeHelper.GetDpi(this);
        int w = (int)Math.Ceiling(ActualWidth * dpi.DpiScaleX), ht = (int)Math.Ceiling(ActualHeight * dpi.DpiScaleY);
        int gx = (int)(EdgeGap * dpi.DpiScaleX), gy = (int)(EdgeGap * dpi.DpiScaleY);
        int x = _position switch
        {
            OverlayPosition.TopLeft or OverlayPosition.BottomLeft => r.Left + gx,
            OverlayPosition.TopCenter => r.Left + (r.Right - r.Left - w) / 2,
            _ => r.Right - w - gx,
        };
        int y = _position is OverlayPosition.BottomLeft or OverlayPosition.BottomRight ? r.Bottom - ht - gy : r.Top + gy;
        SetWindowPos(h, HWND_TOPMOST, x, y, 0, 0, SWP_NOSIZE | SWP_NOACTIVATE);
    }
}
