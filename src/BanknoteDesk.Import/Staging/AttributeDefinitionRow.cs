namespace BanknoteDesk.Import.Staging;

/// <summary>
/// One staging row of the attribute vocabulary; a blank country makes it apply everywhere.
/// </summary>
public class AttributeDefinitionRow
{
    public string? Key { get; set; }
    public string? Country { get; set; }
    public string? LabelFr { get; set; }
    public string? LabelEn { get; set; }
    public string? DataType { get; set; }
    public string? IsFilterable { get; set; }
    public string? IsSearchable { get; set; }
    public string? IsVisible { get; set; }
    public string? SortOrder { get; set; }
    public string? AllowedValues { get; set; }
}
