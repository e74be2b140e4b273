/*
 * Manages storage locations and which collection items sit in them, through the user database
 * context. Reads are untracked, and item lists go through the resolver's AttachAsync before they
 * are returned. Writes load the tracked entity, change it and save at once, and they do nothing
 * when the id is not found.
 */
using BanknoteDesk.Core.Entities;
using BanknoteDesk.Core.Trays;
using BanknoteDesk.Data;
using BanknoteDesk.Services.Catalogue;
using Microsoft.EntityFrameworkCore;

namespace BanknoteDesk.Services.Trays;

public class TrayService : ITrayService
{
    private readonly UserDbContext _db;
    private readonly CoinTypeResolver _resolver;

    public TrayService(UserDbContext db, CoinTypeResolver resolver)
    {
        _db = db;
        _resolver = resolver;
    }

    /// <summary>
    /// Each location comes with its items, and locations are sorted by name.
    /// </summary>
    public async Task<IReadOnlyList<StorageLocation>> GetAllAsync(CancellationToken ct = default) =>
        await _db.StorageLocations.AsNoTracking().Include(s => s.Items)
                 .OrderBy(s => s.Name).ToListAsync(ct);

    public async Task<Guid> CreateAsync(string name, string? description, CancellationToken ct = default)
    {
        // A blank name falls back to the localized TrNewLocation text; any other name is trimmed.
        // The description is stored as given.
        var loc = new StorageLocation
        {
            Name = string.IsNullOrWhiteSpace(name) ? DeskSuite.Localization.Localizer.Current["TrNewLocation"] : name.Trim(),
            Description = description
        };
        _db.StorageLocations.Add(loc);
        await _db.SaveChangesAsync(ct);
        return loc.Id;
    }

    public async Task RenameAsync(Guid id, string name, string? description, CancellationToken ct = default)
    {
        var c = await _db.StorageLocations.FirstOrDefaultAsync(s => s.Id == id, ct);
        if (c is null) return;
        // A blank name keeps the current one, whereas a blank description is cleared to null.
        c.Name = string.IsNullOrWhiteSpace(name) ? c.Name : name.Trim();
        c.Description = string.IsNullOrWhiteSpace(description) ? null : description.Trim();
        await _db.SaveChangesAsync(ct);
    }

    public async Task DeleteAsync(Guid id, CancellationToken ct = default)
    {
        var c = await _db.StorageLocations.Include(s => s.Items)
                         .FirstOrDefaultAsync(s => s.Id == id, ct);
        if (c is null) return;
        // Les pièces restent dans la collection ; leur emplacement est retiré, pas leurs données
        foreach (var it in c.Items) it.StorageLocationId = null;
        _db.StorageLocations.Remove(c);
        await _db.SaveChangesAsync(ct);
    }

    public async Task<IReadOnlyList<CollectionItem>> GetItemsAsync(Guid locationId, CancellationToken ct = default)
    {
        // The results are untracked, so edits callers make to these items are not saved through
        // this context.
        var items = await _db.CollectionItems.AsNoTracking().Include(c => c.Media)
                             .Where(c => c.StorageLocationId == locationId).ToListAsync(ct);
        await _resolver.AttachAsync(items, ct);
        return items;
    }

    public async Task<IReadOnlyList<CollectionItem>> GetUnassignedAsync(CancellationToken ct = default)
    {
        var items = await _db.CollectionItems.AsNoTracking().Include(c => c.Media)
                             .Where(c => c.StorageLocationId == null).OrderByDescending(c => c.CreatedAt).ToListAsync(ct);
        await _resolver.AttachAsync(items, ct);
        return items;
    }

    public async Task AssignAsync(Guid itemId, Guid locationId, CancellationToken ct = default)
    {
        // The item is loaded with tracking so the new StorageLocationId is saved; locationId is
        // written exactly as given.
        var m = await _db.CollectionItems.FirstOrDefaultAsync(c => c.Id == itemId, ct);
        if (m is null) return;
        m.StorageLocationId = locationId;
        await _db.SaveChangesAsync(ct);
    }

    public async Task UnassignAsync(Guid itemId, CancellationToken ct = default)
    {
        var m = await _db.CollectionItems.FirstOrDefaultAsync(c => c.Id == itemId, ct);
        if (m is null) return;
        m.StorageLocationId = null;
        await _db.SaveChangesAsync(ct);
    }
}
