/*
 * Plain holders for the dashboard figures that IDashboardService fills in, plus small records for
 * labelled counts, period slices and recent acquisitions.
 */
namespace BanknoteDesk.Core.Dashboard;

/// <summary>
/// Figures of the dashboard, computed by IDashboardService.
/// </summary>
public class DashboardStats
{
    public int CollectionCount { get; set; }
    public decimal EstimatedValueTotal { get; set; }
    public int AuthorityCount { get; set; }
    public int MintCount { get; set; }
    public int? PeriodFrom { get; set; }
    public int? PeriodTo { get; set; }
    public double CataloguePercent { get; set; }
    public int CountryCount { get; set; }
    public int CatalogueTypeCount { get; set; }
    /// <summary>
    /// The list properties default to empty arrays, so a stats object that was never filled still
    /// binds without null checks.
    /// </summary>
    public IReadOnlyList<LabeledCount> TopAuthorities { get; set; } = [];
    public IReadOnlyList<LabeledCount> TopAuthoritiesCollection { get; set; } = [];
    public IReadOnlyList<PeriodSlice> PeriodDistribution { get; set; } = [];
    public IReadOnlyList<PeriodSlice> PeriodDistributionCollection { get; set; } = [];
    public IReadOnlyList<RecentAcquisition> RecentAcquisitions { get; set; } = [];
    public bool BasedOnCatalogue { get; set; }
    public FeaturedCoin? Featured { get; set; }
}

public record LabeledCount(string Label, int Count);

public record PeriodSlice(string Label, int Count, double Percent, string Color);

/// <summary>
/// Carries both a catalogue type id and nullable display fields, so an acquisition can be shown
/// even when some details are unknown.
/// </summary>
public record RecentAcquisition(
    Guid CollectionCoinId,
    string? Authority,
    string? Denomination,
    string? Country,
    int? DateFrom,
    int? DateTo,
    DateTime CreatedAt,
    string? ThumbnailPath,
    DateTime? PurchaseDate);
