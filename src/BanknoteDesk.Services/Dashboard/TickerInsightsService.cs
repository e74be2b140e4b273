using BanknoteDesk.Core;
using BanknoteDesk.Core.Dashboard;
using BanknoteDesk.Core.Entities;
using BanknoteDesk.Data;
using Microsoft.EntityFrameworkCore;

namespace BanknoteDesk.Services.Dashboard;

public class TickerInsightsService : ITickerInsightsService
{
    private readonly CatalogDbContext _catalog;
    private readonly UserDbContext _user;

    public TickerInsightsService(CatalogDbContext catalog, UserDbContext user)
    {
        _catalog = catalog;
        _user = user;
    }

    public async Task<TickerInsights> GetAsync(CancellationToken ct = default)
    {
        // Every type is loaded with its country, issuer and media, since all the facts below work
        // on this one list in memory.
        var types = await _catalog.BanknoteTypes.AsNoTracking()
            .Include(t => t.Country).Include(t => t.Issuer).Include(t => t.Media)
            .ToListAsync(ct);

        // Only Collection and Duplicate items count, and items without a catalogue id are skipped;
        // Distinct keeps one id per type however many copies are held.
        var ownedIds = (await _user.CollectionItems.AsNoTracking()
                .Where(c => c.CatalogItemId != null &&
                            (c.Status == CollectionStatus.Collection || c.Status == CollectionStatus.Duplicate))
                .Select(c => c.CatalogItemId!.Value)
                .Distinct().ToListAsync(ct))
            .ToHashSet();

        // Countries are grouped by their French name, so types without a country or with a blank
        // name are left out.
        var byCountry = Progress(types, t => t.Country?.NameFr, ownedIds);
        var bySeries = Progress(types, t => t.SeriesName, ownedIds);

        // Pick a random illustrated type that is not owned yet; fall back to any
        // illustrated type when every one of them is already owned.
        var pool = types.Where(t => !ownedIds.Contains(t.Id) && t.Media.Count > 0 && t.Title != "").ToList();
        // This fallback can pick a type the user already owns, so the pick is not always unowned.
        if (pool.Count == 0)
            pool = types.Where(t => t.Media.Count > 0 && t.Title != "").ToList();
        var pick = pool.Count == 0 ? null : pool[Random.Shared.Next(pool.Count)];

        var oldest = types
            .Select(t => (type: t, year: YearOf(t.IssueStartDate)))
            .Where(x => x.year != null)
            .OrderBy(x => x.year).ThenBy(x => x.type.Title)
            .Select(x => new OldestFact(x.type, x.year!.Value))
            .FirstOrDefault();

        // Types with a missing or non-positive width or height are skipped; area ties are broken
        // by title.
        var largest = types
            .Where(t => t.WidthMm is > 0 && t.HeightMm is > 0)
            .OrderByDescending(t => t.WidthMm!.Value * t.HeightMm!.Value)
            .ThenBy(t => t.Title)
            .Select(t => new LargestFact(t, t.WidthMm!.Value, t.HeightMm!.Value))
            .FirstOrDefault();

        // The type with the most variants (more than one).
        var variantGroup = await _catalog.BanknoteVariants.AsNoTracking()
            .GroupBy(v => v.BanknoteTypeId)
            .Select(g => new { TypeId = g.Key, Count = g.Count() })
            .ToListAsync(ct);
        // Groups of exactly one variant are dropped; on a tie in count, which type wins depends on
        // the order the grouped rows came back in.
        var busiest = variantGroup.Where(v => v.Count > 1)
            .OrderByDescending(v => v.Count).FirstOrDefault();
        var typeById = types.ToDictionary(t => t.Id);
        // A variant whose type id has no loaded type yields no fact instead of throwing.
        var variants = busiest != null && typeById.TryGetValue(busiest.TypeId, out var host)
            ? new VariantsFact(host, busiest.Count)
            : null;

        return new TickerInsights(
            types.Count,
            types.Count(t => ownedIds.Contains(t.Id)),
            byCountry, bySeries, pick, oldest, largest, variants);
    }

    /// <summary>Families (countries / series) sorted by how many of their listed types are owned.</summary>
    private static List<GroupProgress> Progress(
        List<BanknoteType> types, Func<BanknoteType, string?> key, HashSet<Guid> ownedIds) =>
        types.Select(t => (type: t, key: key(t)))
            .Where(x => !string.IsNullOrWhiteSpace(x.key))
            .GroupBy(x => x.key!)
            .Select(g => new GroupProgress(g.Key,
                g.Count(x => ownedIds.Contains(x.type.Id)), g.Count()))
            .Where(p => p.OwnedTypes > 0)
            .OrderByDescending(p => p.OwnedTypes).ThenByDescending(p => (double)p.OwnedTypes / p.CatalogueTypes)
            .ToList();

    /// <summary>First four digits of a banknote's issue date ("1998-11-14" → 1998).</summary>
    private static int? YearOf(string? date)
    {
        if (string.IsNullOrWhiteSpace(date)) return null;
        var digits = new string(date.Trim().TakeWhile(char.IsDigit).ToArray());
        // Only a run of exactly four leading digits counts as a year: "1998-11-14" gives 1998,
        // while "98" or "19980" give null and the type is left out of the oldest fact.
        return digits.Length == 4 && int.TryParse(digits, out var y) ? y : null;
    }
}
