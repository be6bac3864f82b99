using System.Windows;
using System.Windows.Media;
using Lorvavo.Windows;

namespace Lorvavo.Services;

/// <summary>
/// Tema aplikacije: paleta Themes/Dark.xaml ili Themes/Light.xaml u resursima aplikacije.
/// Stilovi (App.xaml) i DynamicResource reference prate zamenu bez ponovnog otvaranja stranica.
/// </summary>
public static class ThemeManager
{
    public static bool IsLight { get; private set; }

    /// <summary>"light" gives the light palette; anything else the dark one.</summary>
    public static void Apply(string theme)
    {
        IsLight = string.Equals(theme, "light", StringComparison.OrdinalIgnoreCase);
        var dict = new ResourceDictionary
        {
            Source = new Uri($"/Lorvavo;component/Themes/{(IsLight ? "Light" : "Dark")}.xaml", UriKind.Relative),
        };
        var merged = Application.Current.Resources.MergedDictionaries;
        // The palette is the merged dictionary loaded from Themes/ (App.xaml starts with the dark one).
        var old = merged.FirstOrDefault(d => d.Source?.OriginalString.Contains("Themes/") == true);
        if (old != null) merged[merged.IndexOf(old)] = dict;
        else merged.Add(dict);
        // Title bars of windows already open follow the new theme too.
        foreach (Window w in Application.Current.Windows) WindowLook.Apply(w);
    }

    /// <summary>
    /// The theme brush under key, read now (code that draws itself calls this on every use). A
    /// missing key gives gray instead of throwing.
    /// </summary>
    public static Brush Get(string key) =>
        Application.Current?.TryFindResource(key) as Brush ?? Brushes.Gray;

    /// <summary>Code-side DynamicResource: el's property follows the theme brush under key.</summary>
    public static T Dyn<T>(this T el, DependencyProperty dp, string key) where T : FrameworkElement
    {
        el.SetResourceReference(dp, key);
        return el;
    }
}
