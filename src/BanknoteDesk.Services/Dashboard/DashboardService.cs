/*
 * Builds the home-page dashboard figures by combining the user's collection entries with the
 * reference catalogue of banknote types. GetStatsAsync loads both sides, then derives counts, a
 * year range, the catalogue coverage percentage, top-five issuer lists, category breakdowns with
 * chart colours, the newest acquisitions and one featured catalogue note. GetFeaturedAsync loads a
 * single type by id and shares the same card builder. The two database contexts and the resolver
 * are injected, and the only state is the static category colour table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BanknoteDesk.Core;
using BanknoteDesk.Core.Dashboard;
using BanknoteDesk.Core.Entities;
using Microsoft.EntityFrameworkCore;
using BanknoteDesk.Data;

using BanknoteDesk.Services.Catalogue;

namespace BanknoteDesk.Services.Dashboard;

/// <summary>
/// Agrège la collection de l'utilisateur (<see cref="UserDbContext"/>) et le
/// catalogue de référence (<see cref="CatalogDbContext"/>) pour la page
/// d'accueil.
/// </summary>
public class DashboardService : IDashboardService
{
    /// <summary>
    /// The catalogue context supplies the reference types, while the user context holds collection
    /// entries whose CatalogType is read only after the resolver has been given the list.
    /// </summary>
    private readonly CatalogDbContext _catalog;
    private readonly UserDbContext _user;
    private readonly CoinTypeResolver _resolver;

    public DashboardService(CatalogDbContext catalog, UserDbContext user, CoinTypeResolver resolver)
    {
        _catalog = catalog;
        _user = user;
        _resolver = resolver;
    }

    public async Task<DashboardStats> GetStatsAsync(CancellationToken ct = default)
    {
        // Only Collection and Sold entries count toward every collection figure. Media is loaded so a
        // recent acquisition can show its own photo first.
        var items = await _user.CollectionItems
            .AsNoTracking()
            .Where(c => c.Status == CollectionStatus.Collection || c.Status == CollectionStatus.Sold)
            .Include(c => c.Media)
            .ToListAsync(ct);

        // Must run before any statistic below, because every figure derived from the collection
        // reads c.CatalogType on these items.
        await _resolver.AttachAsync(items, ct);

        // Denominator for CataloguePercent; when it is zero the percentage is forced to 0 instead
        // of dividing by zero.
        var catalogueCount = await _catalog.BanknoteTypes.AsNoTracking().CountAsync(ct);

        // Tells the page that the collection is empty, in which case the collection-based figures
        // are zeros, nulls or empty lists.
        var basedOnCatalogue = items.Count == 0;

        // Issuer, Country, ReferenceNumbers and Media are loaded up front because the top issuers,
        // the category breakdown and the featured note all read them from this list.
        var catalogueTypes = await _catalog.BanknoteTypes
            .AsNoTracking()
            .Include(t => t.Issuer)
            .Include(t => t.Country)
            .Include(t => t.ReferenceNumbers)
            .Include(t => t.Media)
            .ToListAsync(ct);

        // Blank or missing issuer names are dropped, so an entry without a catalogue type adds
        // nothing to AuthorityCount or TopAuthoritiesCollection.
        var authorities = items
            .Select(c => c.CatalogType?.IssuerLocalized)
            .Where(a => !string.IsNullOrWhiteSpace(a))
            .Select(a => a!)
            .ToList();
        // Entries whose year cannot be read are left out, so the period is null when no entry
        // yields a year.
        var years = items.Select(c => YearOf(c.CatalogType)).Where(y => y.HasValue).Select(y => y!.Value).ToList();

        // Unlike the issuer list, entries without a catalogue type are kept here and counted under
        // Unknown.
        var periodsCollection = items.Select(c => c.CatalogType?.BanknoteCategory ?? BanknoteCategory.Unknown).ToList();
        // CataloguePercent counts distinct catalogue types held, so duplicates count once; for
        // example 3 distinct types out of 7 gives 42.857, which rounds to 43.
        var stats = new DashboardStats
        {
            CollectionCount = items.Count,
            EstimatedValueTotal = items.Sum(c => c.EstimatedValue ?? 0m),
            AuthorityCount = authorities
                .Distinct()
                .Count(),
            MintCount = items
                .Select(c => c.CatalogType?.Country?.NameFr)
                .Where(m => !string.IsNullOrWhiteSpace(m))
                .Distinct()
                .Count(),
            PeriodFrom = years.Count > 0 ? years.Min() : null,
            PeriodTo = years.Count > 0 ? years.Max() : null,
            CataloguePercent = catalogueCount > 0
                ? Math.Round(
                      items
                          .Where(c => c.CatalogType is not null)
                          .Select(c => c.CatalogType!.Id)
                          .Distinct()
                          .Count() * 100.0 / catalogueCount,
                      0)
                : 0,
            CountryCount = items
                .Select(c => c.CatalogType?.Country?.NameFr)
                .Where(m => !string.IsNullOrWhiteSpace(m))
                .Distinct()
                .Count(),
            CatalogueTypeCount = catalogueCount,
            TopAuthorities = TopLabels(catalogueTypes.Select(t => t.IssuerLocalized)),
            TopAuthoritiesCollection = TopLabels(authorities),
            PeriodDistribution = BuildPeriods(catalogueTypes.Select(t => t.BanknoteCategory)),
            PeriodDistributionCollection = BuildPeriods(periodsCollection),
            RecentAcquisitions = items
                .OrderByDescending(c => c.CreatedAt)
                .Take(24)
                .Select(c => new RecentAcquisition(
                    c.Id,
                    c.CatalogType?.IssuerLocalized,
                    c.CatalogType?.DenominationLocalized,
                    c.CatalogType?.CountryLocalized,
                    YearOf(c.CatalogType),
                    null,
                    c.CreatedAt,
                    c.Media.FirstOrDefault()?.FilePath ?? c.CatalogType?.Media.FirstOrDefault(i => i.Side == BanknoteSide.Front)?.FilePath ?? c.CatalogType?.Media.FirstOrDefault()?.FilePath,
                    c.PurchaseDate))
                .ToList(),
            BasedOnCatalogue = basedOnCatalogue,
            Featured = BuildFeatured(catalogueTypes),
        };

        return stats;
    }

    /// <summary>
    /// Groups identical labels, sorts by frequency and keeps five; groups with equal counts keep
    /// the order in which each label first appeared.
    /// </summary>
    private static List<LabeledCount> TopLabels(IEnumerable<string> source)
        => source.Where(a => !string.IsNullOrWhiteSpace(a))
            .Select(a => a!)
            .GroupBy(a => a)
            .Select(g => new LabeledCount(g.Key, g.Count()))
            .OrderByDescending(x => x.Count)
            .Take(5)
            .ToList();

    /// <summary>
    /// Turns a list of categories into chart slices, each with its display term, count, share of
    /// the total and colour, largest first.
    /// </summary>
    private static List<PeriodSlice> BuildPeriods(IEnumerable<BanknoteCategory> categories)
    {
        var byCategory = categories
            .GroupBy(c => c)
            .Select(g => (Category: g.Key, Count: g.Count()))
            .OrderByDescending(x => x.Count)
            .ToList();

        var total = byCategory.Sum(x => x.Count);
        // With no categories there is nothing to divide by, so an empty list is returned.
        if (total == 0) return new List<PeriodSlice>();

        // Shares are rounded to one decimal, so 3 out of 7 gives 42.9; the shares may not add up
        // to exactly 100.
        return byCategory.Select(x => new PeriodSlice(
            CatalogTerms.Category(x.Category),
            x.Count,
            Math.Round(100.0 * x.Count / total, 1),
            CategoryColors.TryGetValue(x.Category, out var c) ? c : DefaultColor
        )).ToList();
    }

    /// <summary>Catégorie → couleur d'histogramme : un ton par période.</summary>
    private static readonly Dictionary<BanknoteCategory, string> CategoryColors = new()
    {
        [BanknoteCategory.BanqueDeFrance] = "#2C7FDC",     // the site blue
        [BanknoteCategory.Tresor] = "#86BB78", // the site green
        [BanknoteCategory.Assignat] = "#F16D50", // the site salmon
        [BanknoteCategory.NationalIssue] = "#67AEF1",    // the site light blue
        [BanknoteCategory.Exceptional] = "#C2A15A",  // ancient gold, warm
        [BanknoteCategory.EssaySpecimen] = "#9C7BD1",  // the site violet
        [BanknoteCategory.Unknown] = DefaultColor,
    };

    /// <summary>
    /// Used both for the Unknown category and for any category missing from the colour table.
    /// </summary>
    private const string DefaultColor = "#C7CDD6";

    /// <summary>
    /// Returns null when no catalogue type has the given id; otherwise it loads the same related
    /// data as the dashboard list so the card is filled in the same way.
    /// </summary>
    public async Task<FeaturedCoin?> GetFeaturedAsync(Guid banknoteTypeId, CancellationToken ct = default)
    {
        var item = await _catalog.BanknoteTypes.AsNoTracking()
            .Include(x => x.Issuer)
            .Include(x => x.Country)
            .Include(x => x.ReferenceNumbers)
            .Include(x => x.Media)
            .FirstOrDefaultAsync(x => x.Id == banknoteTypeId, ct);
        return item is null ? null : BuildFeatured(item);
    }

    /// <summary>Parmi les types du catalogue, retient d'abord un type dont
    /// l'avers dispose d'une image, puis un type avec n'importe quelle image.</summary>
    private static FeaturedCoin? BuildFeatured(List<BanknoteType> catalogueTypes)
    {
        // A type with a front image wins; failing that, any type with at least one image; a
        // catalogue with no images gives no featured note.
        var withObverse = catalogueTypes.FirstOrDefault(x => x.Media.Any(i => i.Side == BanknoteSide.Front))
                       ?? catalogueTypes.FirstOrDefault(x => x.Media.Any());

        return withObverse is null ? null : BuildFeatured(withObverse);
    }

    /// <summary>
    /// Maps one catalogue type to the featured card, leaving null the fields that this builder does
    /// not fill.
    /// </summary>
    private static FeaturedCoin BuildFeatured(BanknoteType t)
    {
        // Préférer la face avers ; se rabattre sur n'importe laquelle faute d'une.
        var front = t.Media.FirstOrDefault(i => i.Side == BanknoteSide.Front) ?? t.Media.FirstOrDefault();
        // Because front falls back to any image, it can be the same back image found here.
        var reverse = t.Media.FirstOrDefault(i => i.Side == BanknoteSide.Back);
        var dates = FormatDates(t.IssueStartDate, t.IssueEndDate);
        // Only filled when both measurements are present, for example "120 × 70 mm".
        var dimensions = t.WidthMm is { } width && t.HeightMm is { } height ? $"{width} × {height} mm" : null;
        // Takes the first non-blank text, in the order front description, historical context, then
        // catalogue summary.
        var quote = new[] { t.FrontDescription, t.HistoricalContext, t.CatalogSummary }
            .FirstOrDefault(d => !string.IsNullOrWhiteSpace(d));

        // The subtitle joins denomination, issuer and dates with " — ", skipping blanks, so an
        // empty date label never leaves a dangling separator.
        return new FeaturedCoin(
            t.Id,
            string.IsNullOrWhiteSpace(t.Title) ? CatalogTerms.Category(BanknoteCategory.Unknown) : t.TitleLocalized,
            string.Join(" — ", new[] { t.DenominationLocalized, t.IssuerLocalized, dates }
                .Where(s => !string.IsNullOrWhiteSpace(s))),
            t.IssuerLocalized,
            t.CountryLocalized,
            dates,
            t.MaterialLocalized,
            t.ReferenceNumbers.FirstOrDefault()?.ReferenceNumber,
            null,
            null,
            quote,
            front?.FilePath,
            reverse?.FilePath,
            t.DenominationLocalized,
            dimensions,
            null,
            null);
    }

    /// <summary>Etiquette d'intervalle, sans annee inventee ; plage ouverte tolérée.</summary>
    private static string FormatDates(string? from, string? to)
    {
        if (string.IsNullOrWhiteSpace(from) && string.IsNullOrWhiteSpace(to))
            return "";
        // One missing bound returns the other alone; equal bounds collapse to one value; otherwise
        // "1792" and "1793" give "1792 – 1793".
        return string.IsNullOrWhiteSpace(from) || string.IsNullOrWhiteSpace(to)
            ? (string.IsNullOrWhiteSpace(from) ? to : from)!
            : from == to
                ? from
                : $"{from} – {to}";
    }

    /// <summary>Annee d'emission ; une entrée sans annee lisible est simplement hors champ.</summary>
    private static int? YearOf(BanknoteType? t)
    {
        // Falls back to the end date when the start date is null or blank.
        var raw = string.IsNullOrWhiteSpace(t?.IssueStartDate) ? t?.IssueEndDate : t.IssueStartDate;
        if (string.IsNullOrWhiteSpace(raw))
            return null;
        // Only the leading digits are kept: "1795-03" gives 1795, while text starting with a
        // non-digit gives an empty string.
        var digits = new string(raw.TakeWhile(char.IsDigit).ToArray());
        // An empty digit string, or a digit run too long for an int, fails to parse and yields
        // null.
        return int.TryParse(digits, out var year) ? year : (int?)null;
    }

}
