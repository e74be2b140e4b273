using BanknoteDesk.Core.Entities;

namespace BanknoteDesk.Core.Catalogue;

/// <summary>
/// The global banknote wishlist (local, lightweight): banknote types the
/// collector has put on their list. One flag per type — no status/price/notes,
/// deliberately; it's a reference list, not a document manager.
/// </summary>
public interface IWishlistService
{
    /// <summary>Banknote types currently wanted, in no guaranteed order.</summary>
    Task<IReadOnlyList<BanknoteType>> GetWantedAsync(CancellationToken ct = default);

    /// <summary>Ids of wanted types only — cheap lookup for list decoration.</summary>
    Task<IReadOnlyList<Guid>> GetWantedIdsAsync(CancellationToken ct = default);

    /// <summary>
    /// True when the type is flagged as wanted.
    /// </summary>
    Task<bool> IsWantedAsync(Guid banknoteTypeId, CancellationToken ct = default);

    /// <summary>Set or clear the wanted flag on a type (idempotent either way).</summary>
    Task SetWantedAsync(Guid banknoteTypeId, bool wanted, CancellationToken ct = default);
}
