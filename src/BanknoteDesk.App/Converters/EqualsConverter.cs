using System.Globalization;
using Avalonia.Data.Converters;

namespace BanknoteDesk.App.Converters;

/// <summary>True when the bound value, as text, equals the parameter (e.g. a tab index).</summary>
public sealed class EqualsConverter : IValueConverter
{
    public static readonly EqualsConverter Instance = new();

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        Equals(value?.ToString(), parameter?.ToString());

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
