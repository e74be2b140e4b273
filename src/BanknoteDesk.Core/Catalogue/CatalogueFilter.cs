/*
 * Optional catalogue criteria; every member defaults to null, so an empty filter sets none of
 * them.
 */
namespace BanknoteDesk.Core.Catalogue;

public record CatalogueFilter(
    BanknoteCategory? Category = null,
    string? Country = null,
    string? Issuer = null,
    string? Denomination = null,
    string? Period = null,
    RarityLevel? Rarity = null,
    IReadOnlyDictionary<string, string>? Attributes = null);
