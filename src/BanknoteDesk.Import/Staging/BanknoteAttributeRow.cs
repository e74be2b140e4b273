namespace BanknoteDesk.Import.Staging;

/// <summary>
/// One staging row holding a structured attribute (key/value) of a type, optionally of one variant.
/// </summary>
public class BanknoteAttributeRow
{
    public string? CatalogCode { get; set; }
    public string? VariantCode { get; set; }
    public string? Key { get; set; }
    public string? Value { get; set; }
}
