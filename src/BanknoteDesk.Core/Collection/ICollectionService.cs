/*
 * Declares the owned-collection store: listing, fetching, adding, updating and deleting
 * CollectionItem records, attaching or removing images per side, and listing items for sale.
 */
using BanknoteDesk.Core.Images;
using BanknoteDesk.Core.Entities;

namespace BanknoteDesk.Core.Collection;

public interface ICollectionService
{
    Task<IReadOnlyList<CollectionItem>> GetAllAsync(CancellationToken ct = default);
    Task<CollectionItem?> GetByIdAsync(Guid id, CancellationToken ct = default);
    /// <summary>
    /// Returns the Guid of the added item.
    /// </summary>
    Task<Guid> AddAsync(CollectionItem item, CancellationToken ct = default);
    Task UpdateAsync(CollectionItem item, CancellationToken ct = default);
    Task DeleteAsync(Guid id, CancellationToken ct = default);

    // Media
    Task AddImageAsync(Guid itemId, BanknoteSide side, StoredImage image, CancellationToken ct = default);
    /// <summary>
    /// Removal goes by media id, not by item id.
    /// </summary>
    Task RemoveImageAsync(Guid mediaId, CancellationToken ct = default);

    // Selections
    Task<IReadOnlyList<CollectionItem>> GetForSaleAsync(CancellationToken ct = default);
}
