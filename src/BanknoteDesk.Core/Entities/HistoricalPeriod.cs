/*
 * Names a historical period in French with an optional English name, plus string start and end
 * dates, sort order and description.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace BanknoteDesk.Core.Entities;

public class HistoricalPeriod
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string NameFr { get; set; } = string.Empty;
    public string? NameEn { get; set; }
    [NotMapped]
    public string NameLocalized => CatalogTerms.English && !string.IsNullOrWhiteSpace(NameEn) ? NameEn! : CatalogTerms.Period(NameFr) ?? NameFr;
    public string? StartDate { get; set; }
    public string? EndDate { get; set; }
    public int SortOrder { get; set; }
    public string? Description { get; set; }
}
