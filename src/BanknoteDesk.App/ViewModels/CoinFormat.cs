/*
 * Turns years, date ranges, issuer names and titles into display strings for the catalogue,
 * formatting numbers with the current localizer culture. The integer and free-text range methods
 * merge identical bounds and otherwise fall back to whichever bound is present. MintAndDate and
 * CountryAndDate join a place to such a range with a comma, or return whichever part is non-blank.
 * TitleWithIssuer pairs a title with the shortened issuer from IssuerShort.
 */
using System.Globalization;
using DeskSuite.Localization;
using BanknoteDesk.App.Services;

namespace BanknoteDesk.App.ViewModels;

/// <summary>Formatage des dates, émetteurs et titres numismatiques.</summary>
public static class CoinFormat
{
    private static CultureInfo Culture => Localizer.Current.Culture;

    /// <summary>
    /// Negative years are BC: -44 becomes L.F("YearBc", "44"); zero and positive years print as
    /// plain numbers.
    /// </summary>
    public static string Year(int year) => year >= 0
        ? year.ToString(Culture)
        : L.F("YearBc", (-year).ToString(Culture)); // avant notre ère

    public static string DateRange(int? from, int? to)
    {
        if (from == null && to == null) return "";
        if (from != null && to != null)
            return from == to ? Year(from.Value) : $"{Year(from.Value)} – {Year(to.Value)}";
        // Only one bound is set here, so from null and to 1802 gives "1802".
        return Year((from ?? to)!.Value);
    }

    public static string MintAndDate(string? mint, int? from, int? to)
    {
        var date = DateRange(from, to);
        // With mint "Paris" and no dates, this gives "Paris"; a blank mint gives the date alone,
        // which may be "".
        return !string.IsNullOrWhiteSpace(mint) && !string.IsNullOrWhiteSpace(date)
            ? $"{mint}, {date}"
            : string.IsNullOrWhiteSpace(mint) ? date : mint!;
    }

    /// <summary>Plage de dates libres (texte), bornes identiques fusionnées.</summary>
    public static string DateRange(string? from, string? to)
    {
        var start = from?.Trim();
        var end = to?.Trim();
        if (string.IsNullOrWhiteSpace(start) && string.IsNullOrWhiteSpace(end)) return "";
        // Equal bounds are matched ignoring case, and the start's spelling is kept.
        if (!string.IsNullOrWhiteSpace(start) && !string.IsNullOrWhiteSpace(end))
            return string.Equals(start, end, StringComparison.OrdinalIgnoreCase)
                ? start
                : $"{start} – {end}";
        return string.IsNullOrWhiteSpace(start) ? end! : start!;
    }

    /// <summary>Forme abrégée de l'émetteur (BDF, Trésor, Assignat), sinon le nom tel quel.</summary>
    public static string IssuerShort(string? issuer)
    {
        if (string.IsNullOrWhiteSpace(issuer)) return "";
        // The checks run in order on lowercased text, so a name containing both "banque de france"
        // and "république" gives "BDF".
        var lower = issuer.ToLowerInvariant();
        if (lower.Contains("banque de france")) return "BDF";
        if (lower.Contains("trésor") || lower.Contains("tresor")) return "Trésor";
        if (lower.Contains("assemblée") || lower.Contains("assemblee")
            || lower.Contains("république") || lower.Contains("republique")
            || lower.Contains("assignat"))
            return "Assignat";
        return issuer.Trim();
    }

    public static string TitleWithIssuer(string? title, string? issuer)
    {
        var t = string.IsNullOrWhiteSpace(title) ? "" : title.Trim();
        var i = IssuerShort(issuer);
        // Without a title, the short issuer is returned alone, possibly "".
        if (t.Length == 0) return i;
        return i.Length != 0 ? $"{t} — {i}" : t;
    }

    public static string CountryAndDate(string? country, string? from, string? to)
    {
        var date = DateRange(from, to);
        return !string.IsNullOrWhiteSpace(country) && !string.IsNullOrWhiteSpace(date)
            ? $"{country}, {date}"
            : string.IsNullOrWhiteSpace(country) ? date : country!;
    }
}
