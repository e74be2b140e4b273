/*
 * Pairs one distinct value with a count, as returned for country facets.
 */
namespace BanknoteDesk.Core.Catalogue;

public record CatalogueFacet(string Value, int Count);
