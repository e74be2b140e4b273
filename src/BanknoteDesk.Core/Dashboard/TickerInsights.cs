/*
 * Ticker data: catalogue and owned type counts, progress by country and series, and four nullable
 * facts.
 */
namespace BanknoteDesk.Core.Dashboard;

using BanknoteDesk.Core.Entities;

public record TickerInsights(
    int CatalogueTypes,
    int OwnedTypes,
    IReadOnlyList<GroupProgress> Countries,
    IReadOnlyList<GroupProgress> Series,
    BanknoteType? Featured,
    OldestFact? Oldest,
    LargestFact? Largest,
    VariantsFact? MostVariants);
