using BanknoteDesk.Core.Entities;

namespace BanknoteDesk.Core.Trays;

/// <summary>
/// Physical storage locations and which collection items sit in each; locations are addressed by
/// the Guid that CreateAsync returns.
/// </summary>
public interface ITrayService
{
    /// <summary>
    /// Lists every storage location.
    /// </summary>
    Task<IReadOnlyList<StorageLocation>> GetAllAsync(CancellationToken ct = default);
    /// <summary>
    /// Creates a location and returns its Guid, which the other members take as the location id.
    /// </summary>
    Task<Guid> CreateAsync(string name, string? description, CancellationToken ct = default);
    Task RenameAsync(Guid id, string name, string? description, CancellationToken ct = default);
    /// <summary>
    /// Removes a location by the id CreateAsync returned.
    /// </summary>
    Task DeleteAsync(Guid id, CancellationToken ct = default);

    /// <summary>Read every item currently assigned to a location.</summary>
    Task<IReadOnlyList<CollectionItem>> GetItemsAsync(Guid locationId, CancellationToken ct = default);

    /// <summary>Items that haven't been given a physical location yet.</summary>
    Task<IReadOnlyList<CollectionItem>> GetUnassignedAsync(CancellationToken ct = default);

    /// <summary>Move an existing item into a location.</summary>
    Task AssignAsync(Guid itemId, Guid locationId, CancellationToken ct = default);

    /// <summary>Clear an item's location.</summary>
    Task UnassignAsync(Guid itemId, CancellationToken ct = default);
}
