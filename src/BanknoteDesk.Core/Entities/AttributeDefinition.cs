/*
 * Describes one catalog attribute: its key, a French label with an optional English one, a data
 * type, an optional country scope, and flags for filtering, search, visibility and ordering.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace BanknoteDesk.Core.Entities;

public class AttributeDefinition
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Key { get; set; } = string.Empty;
    public string LabelFr { get; set; } = string.Empty;
    public string? LabelEn { get; set; }
    [NotMapped]
    public string LabelLocalized => CatalogTerms.English && !string.IsNullOrWhiteSpace(LabelEn) ? LabelEn! : LabelFr;
    public AttributeDataType DataType { get; set; }
    public Guid? CountryId { get; set; }
    public Country? Country { get; set; }
    public bool IsFilterable { get; set; }
    public bool IsSearchable { get; set; }
    public bool IsVisible { get; set; } = true;
    public int SortOrder { get; set; }
    public string? AllowedValues { get; set; }
}
