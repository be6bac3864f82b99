using System.Globalization;
using System.Windows.Data;
using Lorvavo.Services;

namespace Lorvavo.Controls;

/// <summary>
/// XAML binding helper: translates the key given as ConverterParameter
/// through Loc.T.
/// </summary>
public sealed class LocConverter : IValueConverter
{
    /// <summary>
    /// A missing or non-string parameter becomes an empty key; the bound value itself is ignored.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => Loc.T(parameter as string ?? "");

    /// <summary>
    /// One-way only: nothing is ever written back to the source.
    /// </summary>
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => Binding.DoNothing;
}
