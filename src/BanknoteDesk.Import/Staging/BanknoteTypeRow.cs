/*
 * Holds one type row as raw text, with every field a nullable string; BanknoteImporter does all
 * trimming, parsing and entity resolution, so unparseable numbers become null and unknown enum
 * names take defaults.
 */
namespace BanknoteDesk.Import.Staging;

/// <summary>
/// One source-neutral staging row describing a banknote type (normally a recto).
/// Consumed by <see cref="BanknoteImporter"/>.
/// </summary>
public class BanknoteTypeRow
{
    /// <summary>
    /// Required: rows with a blank code are rejected, and a repeated code, ignoring case, is
    /// skipped.
    /// </summary>
    public string? CatalogCode { get; set; }
    public string? Country { get; set; }
    public string? Issuer { get; set; }
    public string? Currency { get; set; }
    public string? HistoricalPeriod { get; set; }
    /// <summary>
    /// Parsed as a decimal, with either comma or dot as the separator.
    /// </summary>
    public string? DenominationValue { get; set; }
    public string? DenominationDisplay { get; set; }
    public string? Title { get; set; }
    public string? TypeName { get; set; }
    public string? SeriesName { get; set; }
    public string? IssueStartDate { get; set; }
    public string? IssueEndDate { get; set; }
    /// <summary>
    /// Parsed as an integer; anything else is stored as null.
    /// </summary>
    public string? WidthMm { get; set; }
    public string? HeightMm { get; set; }
    public string? Material { get; set; }
    public string? DominantColors { get; set; }
    public string? FrontDescription { get; set; }
    public string? BackDescription { get; set; }
    public string? WatermarkDescription { get; set; }
    public string? SecurityFeatures { get; set; }
    /// <summary>
    /// Used only together with PrimaryReferenceNumber; if either is blank, nothing is added.
    /// </summary>
    public string? PrimaryReferenceName { get; set; }
    public string? PrimaryReferenceNumber { get; set; }
    public string? PickNumber { get; set; }
    public string? NumistaNumber { get; set; }
    public string? KolskyNumber { get; set; }
    public string? SourceUrl { get; set; }
    public string? SourceNote { get; set; }
    public string? ReviewStatus { get; set; }
    public string? DataConfidence { get; set; }
    /// <summary>
    /// When blank or not a member name or number, the category is inferred from Issuer;
    /// EssaySpecimen rows are excluded.
    /// </summary>
    public string? BanknoteCategory { get; set; }
    public string? RarityLevel { get; set; }

    // Fields enriched from the deeper legacy source.
    public string? PrimarySubject { get; set; }
    public string? HistoricalContext { get; set; }
    public string? CatalogSummary { get; set; }
    /// <summary>
    /// Stored as the type's DesignerNotes.
    /// </summary>
    public string? Designer { get; set; }
    public string? Printer { get; set; }
    public string? PrintingProcess { get; set; }
    public string? WithdrawalDate { get; set; }
    public string? DemonetizationDate { get; set; }
    public string? LegalTenderStatus { get; set; }
    public string? IdentificationNotes { get; set; }
    public string? CollectorNotes { get; set; }
}
