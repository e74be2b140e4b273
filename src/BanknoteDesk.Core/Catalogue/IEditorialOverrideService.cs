/*
 * Declares saving, applying, checking and resetting editorial overrides on banknote types;
 * SaveAsync takes optional image paths plus flags to clear either image, and ApplyAsync works on a
 * whole collection of types.
 */
using BanknoteDesk.Core.Entities;

namespace BanknoteDesk.Core.Catalogue;

public interface IEditorialOverrideService
{
    Task SaveAsync(BanknoteType edited, string? obverseImagePath, string? reverseImagePath,
                   bool clearObverse = false, bool clearReverse = false, CancellationToken ct = default);
    Task ApplyAsync(IReadOnlyCollection<BanknoteType> types, CancellationToken ct = default);
    Task ApplyOneAsync(BanknoteType type, CancellationToken ct = default);
    Task ResetAsync(Guid catalogItemId, CancellationToken ct = default);
    Task<bool> HasOverrideAsync(Guid catalogItemId, CancellationToken ct = default);
}
