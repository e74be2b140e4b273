/*
 * Reads and writes a user's collection items and their images through the user database context.
 * Read methods query without change tracking, eager-load related rows, and then hand the
 * materialised results to the resolver, which adds catalogue data in memory. Write methods each
 * end with a single SaveChangesAsync. The update, image and delete methods return silently when
 * the target row is missing, so a caller cannot tell a no-op from a success.
 */
using BanknoteDesk.Core;
using BanknoteDesk.Core.Collection;
using BanknoteDesk.Core.Entities;
using BanknoteDesk.Core.Images;
using BanknoteDesk.Data;
using BanknoteDesk.Services.Catalogue;
using Microsoft.EntityFrameworkCore;

namespace BanknoteDesk.Services.Collection;

public class CollectionService : ICollectionService
{
    private readonly UserDbContext _db;
    /// <summary>
    /// Used only by the read methods, after their query has finished.
    /// </summary>
    private readonly CoinTypeResolver _resolver;

    public CollectionService(UserDbContext db, CoinTypeResolver resolver)
    {
        _db = db;
        _resolver = resolver;
    }

    public async Task<IReadOnlyList<CollectionItem>> GetAllAsync(CancellationToken ct = default)
    {
        // No catalogue join here; catalogue data is attached in memory after the query runs.
        var items = await _db.CollectionItems.AsNoTracking()
            .Include(c => c.Media)
            .OrderByDescending(c => c.CreatedAt)
            .ToListAsync(ct);
        await _resolver.AttachAsync(items, ct);
        return items;
    }

    public async Task<CollectionItem?> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        // The single-item read also loads tags, custom values and storage location, which the list
        // reads leave unloaded.
        var item = await _db.CollectionItems.AsNoTracking()
            .Include(c => c.Media)
            .Include(c => c.Tags)
            .Include(c => c.CustomValues)
            .Include(c => c.StorageLocation)
            .FirstOrDefaultAsync(c => c.Id == id, ct);
        // The resolver is skipped when the id has no match, so null comes back without a catalogue
        // lookup.
        if (item != null)
            await _resolver.AttachAsync(new[] { item }, ct);
        return item;
    }

    public async Task<Guid> AddAsync(CollectionItem item, CancellationToken ct = default)
    {
        // Timestamps supplied by the caller are overwritten, and at creation UpdatedAt equals
        // CreatedAt exactly.
        item.CreatedAt = DateTime.UtcNow;
        item.UpdatedAt = item.CreatedAt;
        _db.CollectionItems.Add(item);
        await _db.SaveChangesAsync(ct);
        return item.Id;
    }

    public async Task UpdateAsync(CollectionItem item, CancellationToken ct = default)
    {
        // The item is loaded with tracking so the assignments below become the changes saved. Only
        // the listed scalar fields are copied, so CreatedAt, Media, Tags and CustomValues keep
        // their stored values whatever the incoming item holds.
        var existing = await _db.CollectionItems.FirstOrDefaultAsync(c => c.Id == item.Id, ct);
        if (existing == null) return;

        existing.CatalogItemId = item.CatalogItemId;
        existing.VariantId = item.VariantId;
        existing.SerialNumber = item.SerialNumber;
        existing.Alphabet = item.Alphabet;
        existing.Prefix = item.Prefix;
        existing.Suffix = item.Suffix;
        existing.PrintedDate = item.PrintedDate;
        existing.SignatureNotes = item.SignatureNotes;
        existing.GradeCode = item.GradeCode;
        existing.GradeNumeric = item.GradeNumeric;
        existing.GradingCompany = item.GradingCompany;
        existing.CertificateNumber = item.CertificateNumber;
        existing.Quantity = item.Quantity;
        existing.PurchaseDate = item.PurchaseDate;
        existing.PurchasePrice = item.PurchasePrice;
        existing.PurchaseCurrency = item.PurchaseCurrency;
        existing.Seller = item.Seller;
        existing.AcquisitionPlace = item.AcquisitionPlace;
        existing.EstimatedValue = item.EstimatedValue;
        existing.EstimatedValueDate = item.EstimatedValueDate;
        existing.StorageLocationId = item.StorageLocationId;
        existing.Status = item.Status;
        existing.IsFavorite = item.IsFavorite;
        existing.PersonalNotes = item.PersonalNotes;
		existing.Authority       = item.Authority;
		existing.Denomination    = item.Denomination;
		existing.Material        = item.Material;
		existing.Description     = item.Description;
        existing.UpdatedAt = DateTime.UtcNow;
        await _db.SaveChangesAsync(ct);
    }

    public async Task AddImageAsync(Guid itemId, BanknoteSide side, StoredImage image, CancellationToken ct = default)
    {
        // An unknown item id adds nothing and raises no error.
        var exists = await _db.CollectionItems.AnyAsync(c => c.Id == itemId, ct);
        if (!exists) return;

        // The next sort order follows the highest one the item holds, so with orders 0 and 2 left
        // after a removal the new image gets 3; the first image gets 0.
        var nextOrder = (await _db.UserMedia.Where(m => m.CollectionItemId == itemId).MaxAsync(m => (int?)m.SortOrder, ct) ?? -1) + 1;
        // Only the path and hash from the stored image are recorded; this method does not read or
        // write the file itself.
        _db.UserMedia.Add(new UserMedia
        {
            Id = Guid.NewGuid(),
            CollectionItemId = itemId,
            Side = side,
            FilePath = image.LocalPath,
            Sha256 = image.Sha256,
            SortOrder = nextOrder
        });
        await _db.SaveChangesAsync(ct);
    }

    public async Task RemoveImageAsync(Guid mediaId, CancellationToken ct = default)
    {
        // FindAsync can return an already tracked entity without a query. Only the media row is
        // removed; nothing here touches the file at its FilePath.
        var media = await _db.UserMedia.FindAsync(new object?[] { mediaId }, ct);
        if (media == null) return;
        _db.UserMedia.Remove(media);
        await _db.SaveChangesAsync(ct);
    }

    public async Task DeleteAsync(Guid id, CancellationToken ct = default)
    {
        // An unknown id is ignored, so deleting twice is harmless.
        var item = await _db.CollectionItems.FindAsync(new object?[] { id }, ct);
        if (item == null) return;
        _db.CollectionItems.Remove(item);
        await _db.SaveChangesAsync(ct);
    }

    public async Task<IReadOnlyList<CollectionItem>> GetForSaleAsync(CancellationToken ct = default)
    {
        // Same shape as GetAllAsync, newest first, but restricted to items whose status is
        // ForSale.
        var items = await _db.CollectionItems.AsNoTracking()
            .Include(c => c.Media)
            .Where(c => c.Status == CollectionStatus.ForSale)
            .OrderByDescending(c => c.CreatedAt)
            .ToListAsync(ct);
        await _resolver.AttachAsync(items, ct);
        return items;
    }
}
