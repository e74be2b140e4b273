/*
 * Stores per-item replacements for catalog fields of a banknote type, keyed by a plain
 * CatalogItemId Guid rather than a navigation property. Its text and size fields mirror names on
 * BanknoteType and are all nullable, so each one can be left unset on its own. Image paths come
 * with separate cleared flags.
 */
namespace BanknoteDesk.Core.Entities;

public class CatalogTypeOverride
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CatalogItemId { get; set; }
    public string? Title { get; set; }
    public string? Subtitle { get; set; }
    public string? DenominationDisplay { get; set; }
    public string? Material { get; set; }
    public string? SeriesName { get; set; }
    public string? TypeName { get; set; }
    public string? PrimarySubject { get; set; }
    public int? WidthMm { get; set; }
    public int? HeightMm { get; set; }
    public string? WatermarkDescription { get; set; }
    public string? IssueStartDate { get; set; }
    public string? IssueEndDate { get; set; }
    public string? CatalogSummary { get; set; }
    public string? FrontDescription { get; set; }
    public string? BackDescription { get; set; }
    public string? CollectorNotes { get; set; }
    /// <summary>Replaces the first reference number of the type.</summary>
    public string? ReferenceNumber { get; set; }
    public string? ObverseImagePath { get; set; }
    public string? ReverseImagePath { get; set; }
    /// <summary>
    /// A separate flag from ObverseImagePath, so a clearing is recorded even when no path is
    /// stored.
    /// </summary>
    public bool ObverseImageCleared { get; set; }
    public bool ReverseImageCleared { get; set; }
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
}
