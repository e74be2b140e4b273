namespace BanknoteDesk.Core.Entities;

/// <summary>
/// Catalogue image of one side of a type or, when VariantId is set, of one variant.
/// </summary>
public class MediaAsset
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid BanknoteTypeId { get; set; }
    public BanknoteType? BanknoteType { get; set; }
    public Guid? VariantId { get; set; }
    public BanknoteVariant? Variant { get; set; }
    public BanknoteSide Side { get; set; }
    public string FilePath { get; set; } = string.Empty;
    public string? ThumbnailPath { get; set; }
    public string? MimeType { get; set; }
    public int? WidthPx { get; set; }
    public int? HeightPx { get; set; }
    public string? Sha256 { get; set; }
    public string? CopyrightHolder { get; set; }
    public string? LicenseType { get; set; }
    public Guid? SourceId { get; set; }
    public Source? Source { get; set; }
    public string? AttributionText { get; set; }
    /// <summary>
    /// Separate from RightsStatus; both are stored and nothing here keeps them consistent.
    /// </summary>
    public bool PublicationAllowed { get; set; }
    public MediaRightsStatus RightsStatus { get; set; }
    public bool IsPlaceholder { get; set; }
}
