using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Lorvavo.Services;

namespace Lorvavo.Windows;

/// <summary>
/// Uvodni ekran dok se pravi glavni prozor. Finished se završi posle najkraćeg vremena prikaza,
/// pa App tek tada prikaže glavni prozor i zatvori ovaj.
/// </summary>
public sealed class StartupSplash
{
    private static readonly TimeSpan MinShown = TimeSpan.FromMilliseconds(1200);
    private readonly Window _window;

    public Task Finished { get; }

    private StartupSplash(bool light)
    {
        var accent = light ? Color.FromRgb(0x0E, 0x74, 0x90) : Color.FromRgb(0x22, 0xD3, 0xEE);
        var panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        panel.Children.Add(new TextBlock
        {
            Text = "LORVAVO", FontFamily = new FontFamily("Bahnschrift"), FontSize = 40, FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(accent), HorizontalAlignment = HorizontalAlignment.Center,
        });
        panel.Children.Add(new TextBlock
        {
            Text = "v" + AppVersion.Text, FontSize = 12, HorizontalAlignment = HorizontalAlignment.Center,
            Foreground = new SolidColorBrush(light ? Color.FromRgb(0x7B, 0x87, 0x94) : Color.FromRgb(0x6F, 0x74, 0x82)),
        });
        panel.Children.Add(new ProgressBar
        {
            IsIndeterminate = true, Width = 200, Height = 3, Margin = new Thickness(0, 24, 0, 0), BorderThickness = new Thickness(0),
            Foreground = new SolidColorBrush(accent), Background = Brushes.Transparent,
        });
        _window = new Window
        {
            Width = 420, Height = 240, WindowStyle = WindowStyle.None, ResizeMode = ResizeMode.NoResize,
            WindowStartupLocation = WindowStartupLocation.CenterScreen, Title = "LORVAVO",
            Background = new SolidColorBrush(light ? Color.FromRgb(0xF4, 0xF7, 0xF9) : Color.FromRgb(0x0E, 0x0E, 0x13)),
            Content = panel,
        };
        Finished = Task.Delay(MinShown);
    }

    public static StartupSplash Show(bool light)
    {
        var splash = new StartupSplash(light);
        splash._window.Show();
        // The main window is built right after this on the same thread; let the splash paint first.
        splash._window.Dispatcher.Invoke(() => { }, DispatcherPriority.Loaded);
        return splash;
    }

    public void Close() => _window.Close();
}
