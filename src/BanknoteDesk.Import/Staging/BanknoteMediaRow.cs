namespace BanknoteDesk.Import.Staging;

/// <summary>
/// One staging row describing a banknote image or plate (media), source-neutral.
/// </summary>
public class BanknoteMediaRow
{
    public string? CatalogCode { get; set; }
    /// <summary>
    /// Parsed as a side name or number; blank or invalid means Front.
    /// </summary>
    public string? Side { get; set; }
    /// <summary>
    /// Required; only the file name is kept, stored under "reference/".
    /// </summary>
    public string? File { get; set; }
    public string? CopyrightHolder { get; set; }
    public string? LicenseType { get; set; }           // source-neutral legal license (e.g. CC0 1.0)
    public string? Attribution { get; set; }
    public string? SourceUrl { get; set; }             // provenance of the media file
    public string? PublicationAllowed { get; set; }    // "true"/"false" gate
    public string? RightsStatus { get; set; }          // overrides the status inferred from PublicationAllowed when provided
}
