/*
 * Serves catalogue browsing and editing over an Entity Framework Core context. The list, count and
 * facet queries all build their criteria through the private Apply helper, so a count and the
 * pages it describes match on the same rows. Reads run without change tracking. The page,
 * related-types and single-item reads pass their results through the editorial override service
 * before returning them. The edit methods load a tracked entity, change it and save; an unknown id
 * makes them return without doing anything. Delete skips the change tracker and runs raw SQL.
 */
using Microsoft.EntityFrameworkCore;
using BanknoteDesk.Core;
using BanknoteDesk.Core.Catalogue;
using BanknoteDesk.Core.Entities;
using BanknoteDesk.Core.Images;
using BanknoteDesk.Data;

namespace BanknoteDesk.Services.Catalogue;

/// <summary>
/// Catalog queries and editor operations. Editorial overrides are applied via
/// <see cref="IEditorialOverrideService"/> to the types returned to the UI.
/// </summary>
public class CatalogueService : ICatalogueService
{
    /// <summary>
    /// One context serves every query here, and the update methods depend on its change tracker to
    /// detect the edited fields.
    /// </summary>
    private readonly CatalogDbContext _db;
    private readonly IEditorialOverrideService _overrides;

    public CatalogueService(CatalogDbContext db, IEditorialOverrideService overrides)
    { _db = db; _overrides = overrides; }

    /// <summary>
    /// Runs the same Apply criteria as GetPageAsync, so the total matches the rows that paging can
    /// reach.
    /// </summary>
    public Task<int> CountAsync(CatalogueFilter? filter = null, CancellationToken ct = default)
        => Apply(_db.BanknoteTypes.AsNoTracking(), filter).CountAsync(ct);

    public async Task<IReadOnlyList<BanknoteType>> GetPageAsync(int skip, int take, CatalogueFilter? filter = null, CancellationToken ct = default)
    {
        // The order is denomination value and then title, fixed before Skip and Take. Without a
        // fixed order, consecutive pages could overlap or skip rows.
        var page = await Apply(_db.BanknoteTypes.AsNoTracking()
                .Include(t => t.Issuer).Include(t => t.Country).Include(t => t.Media), filter)
            .OrderBy(t => t.DenominationValue)
            .ThenBy(t => t.Title)
            .Skip(skip).Take(take).ToListAsync(ct);
        // Overrides are applied after loading. Filtering and ordering therefore ran on the stored
        // values, not on the overridden ones the caller sees.
        await _overrides.ApplyAsync(page, ct);
        return page;
    }

    /// <summary>
    /// Null and empty labels are both excluded. The sort follows the database's collation, not the
    /// current culture.
    /// </summary>
    public async Task<IReadOnlyList<string>> GetDenominationsAsync(CancellationToken ct = default)
        => await _db.BanknoteTypes.AsNoTracking()
            .Where(t => t.DenominationDisplay != null && t.DenominationDisplay != "")
            .Select(t => t.DenominationDisplay!)
            .Distinct()
            .OrderBy(d => d)
            .ToListAsync(ct);

    public async Task<IReadOnlyList<string>> GetIssuersAsync(CancellationToken ct = default)
        => await _db.Issuers.AsNoTracking()
            .Where(i => i.Name != "")
            .Select(i => i.Name)
            .Distinct()
            .OrderBy(n => n)
            .ToListAsync(ct);

    /// <summary>
    /// Periods are not deduplicated and are sorted by their SortOrder column rather than by name.
    /// </summary>
    public async Task<IReadOnlyList<string>> GetPeriodsAsync(CancellationToken ct = default)
        => await _db.HistoricalPeriods.AsNoTracking()
            .OrderBy(p => p.SortOrder)
            .Select(p => p.NameFr)
            .ToListAsync(ct);

    public async Task<IReadOnlyList<string>> GetSearchSuggestionsAsync(CancellationToken ct = default)
    {
        // Both sets are loaded in full, and the merging below runs in memory.
        var types = await _db.BanknoteTypes.AsNoTracking()
            .Include(t => t.Country)
            .Where(t => t.Title != "")
            .ToListAsync(ct);
        var issuers = await _db.Issuers.AsNoTracking()
            .Where(i => i.Name != "")
            .ToListAsync(ct);

        // Deduplication ignores case and keeps the first spelling it meets, in the order titles,
        // issuer names, denominations. If a title reads "Franc" and an issuer reads "franc", only
        // "Franc" survives. The result is then sorted by the current culture.
        return types.Select(t => t.TitleLocalized)
            .Concat(issuers.Select(i => i.NameLocalized))
            .Concat(types.Select(t => t.DenominationLocalized).Where(d => !string.IsNullOrWhiteSpace(d)).Select(d => d!))
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(s => s, StringComparer.CurrentCulture)
            .ToList();
    }

    public async Task<IReadOnlyList<BanknoteType>> GetRelatedTypesAsync(Guid excludeId, BanknoteCategory category, string? issuer, int limit = 12, CancellationToken ct = default)
    {
        // The excluded id keeps the item being viewed out of its own related list.
        var q = _db.BanknoteTypes.AsNoTracking()
            .Include(t => t.Issuer).Include(t => t.Country).Include(t => t.Media)
            .Where(t => t.Id != excludeId);
        // A non-blank issuer takes priority, and the category is ignored in that case. Only when
        // there is no issuer does the grouping fall back to category.
        if (!string.IsNullOrWhiteSpace(issuer))
        {
            q = q.Where(t => t.Issuer != null && t.Issuer.Name == issuer);
        }
        else
        {
            q = q.Where(t => t.BanknoteCategory == category);
        }

        // Types that have media sort first, because true sorts after false and the order is
        // descending. Denomination value breaks ties, and limit caps the count.
        var related = await q.OrderByDescending(t => t.Media.Any())
            .ThenBy(t => t.DenominationValue)
            .Take(limit)
            .ToListAsync(ct);
        await _overrides.ApplyAsync(related, ct);
        return related;
    }

    /// <summary>
    /// Uses the same issuer-or-category rule as GetRelatedTypesAsync but excludes no id, so the
    /// count includes the current item.
    /// </summary>
    public async Task<int> CountGroupAsync(BanknoteCategory category, string? issuer, CancellationToken ct = default)
    {
        if (!string.IsNullOrWhiteSpace(issuer))
        {
            return await _db.BanknoteTypes.CountAsync(t => t.Issuer != null && t.Issuer.Name == issuer, ct);
        }

        return await _db.BanknoteTypes.CountAsync(t => t.BanknoteCategory == category, ct);
    }

    private static IQueryable<BanknoteType> Apply(IQueryable<BanknoteType> q, CatalogueFilter? f)
    {
        // A null filter leaves the query unchanged and matches every type.
        if (f is null) return q;

        if (f.Category is { } cat) q = q.Where(t => t.BanknoteCategory == cat);
        if (f.Rarity is { } rar) q = q.Where(t => t.RarityLevel == rar);
        // Text criteria match exactly. A blank or whitespace-only value counts as not set.
        if (!string.IsNullOrWhiteSpace(f.Denomination)) q = q.Where(t => t.DenominationDisplay == f.Denomination);
        if (!string.IsNullOrWhiteSpace(f.Country)) q = q.Where(t => t.Country != null && t.Country.NameFr == f.Country);
        if (!string.IsNullOrWhiteSpace(f.Issuer)) q = q.Where(t => t.Issuer != null && t.Issuer.Name == f.Issuer);
        if (!string.IsNullOrWhiteSpace(f.Period)) q = q.Where(t => t.HistoricalPeriod != null && t.HistoricalPeriod.NameFr == f.Period);

        // Each key/value pair adds its own Any condition, so a type must match every pair, each
        // possibly on a different attribute row. Pairs with a blank value are skipped. Each
        // foreach iteration has its own variables, so every lambda captures its own key and value.
        if (f.Attributes is { Count: > 0 })
        {
            foreach (var (key, value) in f.Attributes)
            {
                if (string.IsNullOrWhiteSpace(value)) continue;
                q = q.Where(t => t.Attributes.Any(a => a.Key == key && a.Value == value));
            }
        }

        return q;
    }

    public async Task<IReadOnlyList<CatalogueFacet>> GetCountryFacetsAsync(CatalogueFilter? filter = null, CancellationToken ct = default)
    {
        filter ??= new CatalogueFilter();
        // Clearing only the country lets each facet show how many types would match if that
        // country were chosen under the other criteria. For example, with Country = France and
        // Rarity = 3, each country's count is its number of types with rarity 3.
        var scoped = filter with { Country = null };
        var counts = await Apply(_db.BanknoteTypes.AsNoTracking(), scoped)
            .Where(t => t.Country != null)
            .GroupBy(t => t.Country!.NameFr)
            .Select(g => new { Name = g.Key, Count = g.Count() })
            .ToListAsync(ct);
        // Group keys are distinct, so ToDictionary cannot meet a duplicate name here.
        var byName = counts.ToDictionary(x => x.Name, x => x.Count);

        // Only active countries are listed. Active countries with no match appear with a count of
        // 0, and matching types in inactive countries produce no facet.
        var names = await _db.Countries.AsNoTracking()
            .Where(c => c.IsActive)
            .Select(c => c.NameFr)
            .ToListAsync(ct);

        // Facets are ordered by count, highest first, then alphabetically by the current culture.
        return names.Select(n => new CatalogueFacet(n, byName.TryGetValue(n, out var c) ? c : 0))
            .OrderByDescending(f => f.Count)
            .ThenBy(f => f.Value, StringComparer.CurrentCulture)
            .ToList();
    }

    /// <summary>The attribute definitions to offer as filters for a country.</summary>
    public async Task<IReadOnlyList<AttributeDefinition>> GetFilterableAttributeDefinitionsAsync(string? countryName, CancellationToken ct = default)
    {
        // When the name is blank or unknown, countryId stays null and only the global definitions,
        // those with no CountryId, are returned.
        Guid? countryId = null;
        if (!string.IsNullOrWhiteSpace(countryName))
        {
            countryId = await _db.Countries.AsNoTracking()
                .Where(c => c.NameFr == countryName)
                .Select(c => (Guid?)c.Id)
                .FirstOrDefaultAsync(ct);
        }

        return await _db.AttributeDefinitions.AsNoTracking()
            .Where(d => d.IsFilterable && (d.CountryId == null || d.CountryId == countryId))
            .OrderBy(d => d.SortOrder)
            .ThenBy(d => d.LabelFr)
            .ToListAsync(ct);
    }

    /// <summary>Distinct known values for an attribute key (for enumerated filters).</summary>
    public async Task<IReadOnlyList<string>> GetAttributeValuesAsync(string key, CancellationToken ct = default)
        => await _db.BanknoteAttributes.AsNoTracking()
            .Where(a => a.Key == key && a.Value != null && a.Value != "")
            .Select(a => a.Value!)
            .Distinct()
            .OrderBy(v => v)
            .ToListAsync(ct);

    public async Task<BanknoteType?> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        // Loads the full detail graph in one query. If the id is not found, type is null and that
        // null is still passed to ApplyOneAsync.
        var type = await _db.BanknoteTypes.AsNoTracking()
            .Include(t => t.Country)
            .Include(t => t.Issuer)
            .Include(t => t.Currency)
            .Include(t => t.HistoricalPeriod)
            .Include(t => t.Variants)
            .Include(t => t.ReferenceNumbers).ThenInclude(r => r.CatalogReference)
            .Include(t => t.Valuations)
            .Include(t => t.Media)
            .FirstOrDefaultAsync(t => t.Id == id, ct);
        await _overrides.ApplyOneAsync(type, ct);
        return type;
    }

    public async Task UpdateTypeAsync(BanknoteType type, CancellationToken ct = default)
    {
        // Loaded with tracking so that the assignments below become an UPDATE on save. Only the
        // listed scalar fields are copied; the id and every collection are left untouched.
        var existing = await _db.BanknoteTypes.FirstOrDefaultAsync(x => x.Id == type.Id, ct);
        if (existing is null) return;

        existing.Title = type.Title;
        existing.Subtitle = type.Subtitle;
        existing.TypeName = type.TypeName;
        existing.SeriesName = type.SeriesName;
        existing.DenominationValue = type.DenominationValue;
        existing.DenominationDisplay = type.DenominationDisplay;
        existing.BanknoteCategory = type.BanknoteCategory;
        existing.IssueStartDate = type.IssueStartDate;
        existing.IssueEndDate = type.IssueEndDate;
        existing.WithdrawalDate = type.WithdrawalDate;
        existing.DemonetizationDate = type.DemonetizationDate;
        existing.LegalTenderStatus = type.LegalTenderStatus;
        existing.FrontDescription = type.FrontDescription;
        existing.BackDescription = type.BackDescription;
        existing.PrimarySubject = type.PrimarySubject;
        existing.WidthMm = type.WidthMm;
        existing.HeightMm = type.HeightMm;
        existing.DominantColors = type.DominantColors;
        existing.Material = type.Material;
        existing.PrintingProcess = type.PrintingProcess;
        existing.WatermarkDescription = type.WatermarkDescription;
        existing.SecurityFeatures = type.SecurityFeatures;
        existing.RarityLevel = type.RarityLevel;
        existing.CatalogSummary = type.CatalogSummary;
        existing.HistoricalContext = type.HistoricalContext;
        existing.IdentificationNotes = type.IdentificationNotes;
        existing.CollectorNotes = type.CollectorNotes;
        existing.ReviewStatus = type.ReviewStatus;
        existing.DataConfidence = type.DataConfidence;
        // The timestamp is set here in UTC; the incoming value is ignored.
        existing.UpdatedAt = DateTime.UtcNow;

        await _db.SaveChangesAsync(ct);
    }

    public async Task SetTypeImageAsync(Guid typeId, BanknoteSide side, StoredImage image, CancellationToken ct = default)
    {
        // Media is included so the old asset for this side can be found and removed.
        var existing = await _db.BanknoteTypes.Include(x => x.Media).FirstOrDefaultAsync(x => x.Id == typeId, ct);
        if (existing is null) return;

        // Replace any type-level (non-variant) asset for this side.
        var replaced = existing.Media.Where(m => m.Side == side && m.VariantId is null).ToList();
        _db.MediaAssets.RemoveRange(replaced);
        // The new asset is marked as rights-approved but not allowed for publication. The removal
        // and the insert are saved in one SaveChanges call.
        _db.MediaAssets.Add(new MediaAsset
        {
            Id = Guid.NewGuid(),
            BanknoteTypeId = typeId,
            Side = side,
            FilePath = image.LocalPath,
            Sha256 = image.Sha256,
            RightsStatus = MediaRightsStatus.Approved,
            PublicationAllowed = false
        });
        await _db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// The DELETE runs straight against the database, and the interpolated id is sent as a
    /// parameter. Entities that are already tracked are not updated, and the affected-row count is
    /// not returned to callers.
    /// </summary>
    public Task DeleteTypeAsync(Guid id, CancellationToken ct = default)
        => _db.Database.ExecuteSqlInterpolatedAsync($"DELETE FROM BanknoteTypes WHERE Id = {id}", ct);
}
