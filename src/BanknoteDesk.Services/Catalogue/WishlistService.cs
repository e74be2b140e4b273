/*
 * Keeps the user's wishlist as rows of catalogue type ids in the user database and turns them into
 * catalogue banknote types when asked. SetWantedAsync adds or removes the row for one id, while
 * the getters read the ids first and GetAsync-style loading then fetches matching types from the
 * catalogue context.
 */
using BanknoteDesk.Core.Entities;
using BanknoteDesk.Data;
using BanknoteDesk.Core.Catalogue;
using Microsoft.EntityFrameworkCore;

namespace BanknoteDesk.Services.Catalogue
{
    /// <summary>
    /// Look-up shopping list, private to the local user. Only attested catalogue types can be
    /// wishlisted, and only ids are kept here, so the list shares nothing with the collection.
    /// </summary>
    public class WishlistService : IWishlistService
    {
        private readonly UserDbContext _user;
        private readonly CatalogDbContext _catalog;

        public WishlistService(UserDbContext user, CatalogDbContext catalog)
        {
            _user = user;
            _catalog = catalog;
        }

        /// <summary>
        /// Rows with a null CatalogItemId are skipped; the order of the returned ids is whatever
        /// the database yields.
        /// </summary>
        public async Task<IReadOnlyList<Guid>> GetWantedIdsAsync(CancellationToken ct = default)
            => await _user.WishlistItems.AsNoTracking()
                .Where(w => w.CatalogItemId != null)
                .Select(w => w.CatalogItemId!.Value)
                .ToListAsync(ct);

        public async Task<bool> IsWantedAsync(Guid banknoteTypeId, CancellationToken ct = default)
            => await _user.WishlistItems.AsNoTracking().AnyAsync(w => w.CatalogItemId == banknoteTypeId, ct);

        public async Task<IReadOnlyList<BanknoteType>> GetWantedAsync(CancellationToken ct = default)
        {
            var ids = await GetWantedIdsAsync(ct);
            // An empty wishlist returns without querying the catalogue.
            if (ids.Count == 0) return Array.Empty<BanknoteType>();

            // Ids with no catalogue row drop out of the result, which is sorted by
            // DenominationValue.
            return await _catalog.BanknoteTypes.AsNoTracking()
                .Include(t => t.Issuer)
                .Include(t => t.Media)
                .Where(t => ids.Contains(t.Id))
                .OrderBy(t => t.DenominationValue)
                .ToListAsync(ct);
        }

        public async Task SetWantedAsync(Guid banknoteTypeId, bool wanted, CancellationToken ct = default)
        {
            // Tracked so Remove can delete it; only the first matching row is touched per call.
            var existing = await _user.WishlistItems
                .FirstOrDefaultAsync(w => w.CatalogItemId == banknoteTypeId, ct);

            // Adding an id that is already wanted, or removing one that is absent, changes
            // nothing, though SaveChangesAsync still runs.
            if (wanted)
            {
                if (existing is null)
                    _user.WishlistItems.Add(new WishlistItem { CatalogItemId = banknoteTypeId });
            }
            else if (existing is not null)
            {
                _user.WishlistItems.Remove(existing);
            }
            await _user.SaveChangesAsync(ct);
        }
    }
}
