using System.Globalization;
using System.Text.Json;
using BanknoteDesk.Core;
using BanknoteDesk.Core.Settings;
using DeskSuite.Localization;

namespace BanknoteDesk.App.Services;

/// <summary>Loads the French or English string table (embedded Strings.fr.json / Strings.en.json) into the localizer.</summary>
public sealed class LanguageService(ISettingsStore settings)
{
    public static readonly string[] Languages = { "fr", "en" };

    /// <summary>Loads the saved language.</summary>
    public void Apply() => Load(settings.Load().Language);

    /// <summary>Saves and loads another language; screens built afterwards show it.</summary>
    public void SetLanguage(string language)
    {
        var s = settings.Load();
        s.Language = language;
        settings.Save(s);
        Load(language);
    }

    public static IReadOnlyDictionary<string, string> ReadTable(string language)
    {
        using var stream = typeof(LanguageService).Assembly.GetManifestResourceStream($"Strings.{language}.json")
            ?? throw new InvalidOperationException("No string table for " + language);
        return JsonSerializer.Deserialize<Dictionary<string, string>>(stream)!;
    }

    private static void Load(string? language)
    {
        // Anything but English falls back to French, the program's first language.
        var english = language == "en";
        Localizer.Current.Load(CultureInfo.GetCultureInfo(english ? "en-GB" : "fr-FR"), ReadTable(english ? "en" : "fr"));
        CatalogTerms.IsEnglishProvider = () => english;
    }
}
