// Stand-in for the maker's DeskSuite.Localization library, which is not to be had here:
// a string table per culture, looked up by key. The strings themselves belong to the app.
using System.Globalization;

namespace DeskSuite.Localization;

public sealed class Localizer
{
    public static Localizer Current { get; } = new();

    private IReadOnlyDictionary<string, string> _strings = new Dictionary<string, string>();

    public CultureInfo Culture { get; private set; } = CultureInfo.GetCultureInfo("fr-FR");

    /// <summary>Raised after Load, so bound texts can refresh.</summary>
    public event EventHandler? Changed;

    /// <summary>The string of the key, or the key itself when the table has none.</summary>
    public string this[string key] => _strings.TryGetValue(key, out var s) ? s : key;

    public string Format(string key, params object?[] args) => string.Format(Culture, this[key], args);

    /// <summary>Replaces the string table and the culture.</summary>
    public void Load(CultureInfo culture, IReadOnlyDictionary<string, string> strings)
    {
        Culture = culture;
        _strings = strings;
        Changed?.Invoke(this, EventArgs.Empty);
    }
}
