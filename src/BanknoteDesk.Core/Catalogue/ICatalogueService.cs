/*
 * Declares catalogue access: counting and paging banknote types under an optional CatalogueFilter,
 * listing distinct denominations, issuers, periods, attribute values and country facets that can
 * feed filter choices, and reading, updating, imaging and deleting single types. CountAsync and
 * GetPageAsync take the same filter, so a pager can pair one total with its skip/take pages.
 */
using BanknoteDesk.Core.Entities;
using BanknoteDesk.Core.Images;

namespace BanknoteDesk.Core.Catalogue;

public interface ICatalogueService
{
    Task<int> CountAsync(CatalogueFilter? filter = null, CancellationToken ct = default);
    Task<IReadOnlyList<BanknoteType>> GetPageAsync(int skip, int take, CatalogueFilter? filter = null, CancellationToken ct = default);
    Task<IReadOnlyList<string>> GetDenominationsAsync(CancellationToken ct = default);
    Task<IReadOnlyList<string>> GetIssuersAsync(CancellationToken ct = default);
    Task<IReadOnlyList<string>> GetPeriodsAsync(CancellationToken ct = default);
    Task<IReadOnlyList<CatalogueFacet>> GetCountryFacetsAsync(CatalogueFilter? filter = null, CancellationToken ct = default);
    Task<IReadOnlyList<AttributeDefinition>> GetFilterableAttributeDefinitionsAsync(string countryName, CancellationToken ct = default);
    Task<IReadOnlyList<string>> GetAttributeValuesAsync(string key, CancellationToken ct = default);
    Task<IReadOnlyList<string>> GetSearchSuggestionsAsync(CancellationToken ct = default);
    /// <summary>
    /// limit defaults to 12 and issuer may be null; excludeId names one type to leave out of the
    /// result.
    /// </summary>
    Task<IReadOnlyList<BanknoteType>> GetRelatedTypesAsync(Guid excludeId, BanknoteCategory category, string? issuer, int limit = 12, CancellationToken ct = default);

    Task<int> CountGroupAsync(BanknoteCategory category, string? issuer, CancellationToken ct = default);
    Task<BanknoteType?> GetByIdAsync(Guid id, CancellationToken ct = default);
    Task UpdateTypeAsync(BanknoteType type, CancellationToken ct = default);
    /// <summary>
    /// Takes a StoredImage, the type IImageStorage returns, and ties it to one side of the type.
    /// </summary>
    Task SetTypeImageAsync(Guid typeId, BanknoteSide side, StoredImage image, CancellationToken ct = default);
    Task DeleteTypeAsync(Guid id, CancellationToken ct = default);
}
