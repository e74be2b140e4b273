using DeskSuite.Localization;

namespace BanknoteDesk.App.Services;

/// <summary>Short access to the loaded string table: T(key) for a string, F(key, args) for a pattern.</summary>
public static class L
{
    public static string T(string key) => Localizer.Current[key];

    public static string F(string key, params object?[] args) => Localizer.Current.Format(key, args);
}
