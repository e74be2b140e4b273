/*
 * Loads catalogue banknote types and variants for a batch of collection items, passes the types
 * through the editorial override service, and attaches the results to each item's CatalogType and
 * CatalogVariant. Each kind is fetched in one query keyed by distinct id, so many items sharing a
 * type cost a single lookup. GetAsync applies the same overlay to one type, loading only its
 * media.
 */
using BanknoteDesk.Core.Catalogue;
using BanknoteDesk.Core.Entities;
using BanknoteDesk.Data;
using Microsoft.EntityFrameworkCore;

namespace BanknoteDesk.Services.Catalogue
{
    /// <summary>
    /// Catalogue correction hook. Collection rows keep their snapshot so identity never shifts;
    /// this adds the current catalogue definition alongside (volitional editorial override).
    /// </summary>
    public class CoinTypeResolver
    {
        private readonly CatalogDbContext _catalog;
        private readonly IEditorialOverrideService _overrides;

        public CoinTypeResolver(CatalogDbContext catalog, IEditorialOverrideService overrides)
        {
            _catalog = catalog;
            _overrides = overrides;
        }

        public async Task AttachAsync(IReadOnlyCollection<CollectionItem> items, CancellationToken ct = default)
        {
            // Items without a catalogue id are skipped and keep whatever CatalogType they already
            // hold; Distinct keeps the id list in the query small when many items share a type.
            var typeIds = items.Where(c => c.CatalogItemId != null).Select(c => c.CatalogItemId!.Value).Distinct().ToList();
            if (typeIds.Count > 0)
            {
                var types = await _catalog.BanknoteTypes.AsNoTracking()
                    .Include(t => t.Issuer)
                    .Include(t => t.Country)
                    .Include(t => t.Media)
                    .Include(t => t.ReferenceNumbers)
                    .Where(t => typeIds.Contains(t.Id))
                    .ToListAsync(ct);
                // Overrides go on before attaching, so every item that shares a type id receives
                // the same overlaid instance; the rows are loaded with AsNoTracking, so these
                // in-memory edits are not saved back by the catalogue context.
                await _overrides.ApplyAsync(types, ct);
                var byType = types.ToDictionary(t => t.Id);
                // An id with no matching catalogue row leaves that item unchanged.
                foreach (var c in items)
                    if (c.CatalogItemId is { } id && byType.TryGetValue(id, out var t))
                        c.CatalogType = t;
            }

            var variantIds = items.Where(c => c.VariantId != null).Select(c => c.VariantId!.Value).Distinct().ToList();
            if (variantIds.Count > 0)
            {
                // Variants are attached as loaded, with no override pass.
                var variants = await _catalog.BanknoteVariants.AsNoTracking()
                    .Where(v => variantIds.Contains(v.Id))
                    .ToListAsync(ct);
                var byVariant = variants.ToDictionary(v => v.Id);
                foreach (var c in items)
                    if (c.VariantId is { } vid && byVariant.TryGetValue(vid, out var v))
                        c.CatalogVariant = v;
            }
        }

        public async Task<BanknoteType?> GetAsync(Guid id, CancellationToken ct = default)
        {
            // Only Media is included here, unlike AttachAsync; an unknown id yields null, which
            // ApplyOneAsync skips and GetAsync returns.
            var t = await _catalog.BanknoteTypes.AsNoTracking()
                .Include(x => x.Media)
                .FirstOrDefaultAsync(x => x.Id == id, ct);
            await _overrides.ApplyOneAsync(t, ct);
            return t;
        }
    }
}
