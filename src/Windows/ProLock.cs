using System.Windows;
using System.Windows.Controls;
using Lorvavo.Services;

namespace Lorvavo.Windows;

/// <summary>
/// Traka "ovo je u Pro verziji" sa dugmetom koje otvara stranicu Pro.
/// </summary>
public static class ProLock
{
    /// <param name="host">The page the bar sits on; its window is asked to open the "pro" page.</param>
    /// <param name="gate">True when the bar stands alone in front of a locked section (a card of its
    /// own); false when it sits inside an existing card.</param>
    public static UIElement Bar(FrameworkElement host, string text, bool gate)
    {
        var button = new Button { Content = Loc.T("Otključaj Pro"), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 0, 0, 0) };
        button.SetResourceReference(FrameworkElement.StyleProperty, "BtnPrimary");
        button.Click += (_, _) =>
            ((MainWindow)(Window.GetWindow(host) ?? Application.Current.MainWindow)).NavigateTo("pro");
        DockPanel.SetDock(button, Dock.Right);

        var icon = new TextBlock { Text = "\uE72E", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 10, 0) };
        icon.SetResourceReference(FrameworkElement.StyleProperty, "Icon");
        icon.SetResourceReference(TextBlock.ForegroundProperty, "BrushAccent");
        DockPanel.SetDock(icon, Dock.Left);

        var label = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
        label.SetResourceReference(FrameworkElement.StyleProperty, "TBody");

        var row = new DockPanel();
        row.Children.Add(button);
        row.Children.Add(icon);
        row.Children.Add(label);

        var bar = new Border { Child = row };
        if (gate)
        {
            bar.SetResourceReference(FrameworkElement.StyleProperty, "Card");
            bar.Margin = new Thickness(0, 0, 0, 16);
        }
        else
        {
            bar.CornerRadius = new CornerRadius(9);
            bar.Padding = new Thickness(12, 10, 12, 10);
            bar.Margin = new Thickness(0, 10, 0, 0);
            bar.SetResourceReference(Border.BackgroundProperty, "Surface2");
        }
        return bar;
    }
}
