using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using BanknoteDesk.Infrastructure;

namespace BanknoteDesk.App.Converters;

/// <summary>A stored image path (resolved against the images folder) to a bitmap; null when there is no such file.</summary>
public sealed class PathToBitmapConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var path = ImagePathResolver.Resolve(value as string);
        if (path is null || !File.Exists(path)) return null;
        try { return new Bitmap(path); }
        catch (Exception) { return null; }
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
