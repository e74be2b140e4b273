/*
 * Stores a country with French and optional English names, ISO code, historical name, optional
 * year span, an active flag and a sort order.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace BanknoteDesk.Core.Entities;

public class Country
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string NameFr { get; set; } = string.Empty;
    public string? NameEn { get; set; }
    [NotMapped]
    public string NameLocalized => CatalogTerms.English && !string.IsNullOrWhiteSpace(NameEn) ? NameEn! : CatalogTerms.Country(NameFr) ?? NameFr;
    public string? IsoCode { get; set; }
    public string? HistoricalName { get; set; }
    public int? StartYear { get; set; }
    public int? EndYear { get; set; }
    public string? Notes { get; set; }
    public bool IsActive { get; set; } = true;
    public int SortOrder { get; set; }
}
