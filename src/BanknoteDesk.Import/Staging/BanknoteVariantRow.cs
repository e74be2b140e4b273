namespace BanknoteDesk.Import.Staging;

/// <summary>
/// One staging row describing a variant of a recto type, attached by its catalog code.
/// </summary>
public class BanknoteVariantRow
{
    public string? CatalogCode { get; set; }
    public string? VariantCode { get; set; }
    public string? VariantName { get; set; }
    public string? IssueDate { get; set; }
    public string? PrintedYear { get; set; }
    public string? AlphabetStart { get; set; }
    public string? AlphabetEnd { get; set; }
    public string? SpecimenStatus { get; set; }
    public string? RarityLevel { get; set; }
    public string? IdentificationNotes { get; set; }
}
