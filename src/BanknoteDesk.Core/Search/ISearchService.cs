/*
 * Declares a paged search over the banknote-type catalog, taking a query, limit, offset and
 * cancellation token.
 */
using BanknoteDesk.Core.Entities;

namespace BanknoteDesk.Core.Search;

public interface ISearchService
{
    /// <summary>Search against the banknote-type catalog.</summary>
    Task<IReadOnlyList<BanknoteType>> SearchBanknoteTypesAsync(
        string query, int limit = 50, int offset = 0,
        CancellationToken ct = default);
}
