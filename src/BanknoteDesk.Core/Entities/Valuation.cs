/*
 * A price estimate for a banknote type, or for one of its variants, at a given grade, with low,
 * typical and high values. The currency code defaults to EUR and confidence to Medium. Each value
 * is nullable, so any of the three may be unknown.
 */
namespace BanknoteDesk.Core.Entities;

public class Valuation
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid BanknoteTypeId { get; set; }
    public BanknoteType? BanknoteType { get; set; }
    public Guid? VariantId { get; set; }
    public BanknoteVariant? Variant { get; set; }
    public string GradeCode { get; set; } = string.Empty;
    public decimal? ValueLow { get; set; }
    public decimal? ValueTypical { get; set; }
    public decimal? ValueHigh { get; set; }
    public string CurrencyCode { get; set; } = "EUR";
    public string? ValuationDate { get; set; }
    public Guid? SourceId { get; set; }
    public Source? Source { get; set; }
    public ConfidenceLevel ConfidenceLevel { get; set; } = ConfidenceLevel.Medium;
    public MarketScope MarketScope { get; set; }
    public string? Notes { get; set; }
}
