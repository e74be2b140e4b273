/*
 * Describes one variant of a banknote type: its issue and print details, signature combination,
 * serial and alphabet ranges, printer, physical differences, rarity and review state. The variant
 * belongs to a type through BanknoteTypeId. Optional links point to a signature combination and to
 * a Person who acts as printer.
 */
namespace BanknoteDesk.Core.Entities;

public class BanknoteVariant
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid BanknoteTypeId { get; set; }
    public BanknoteType? BanknoteType { get; set; }
    public string? VariantCode { get; set; }
    public string? VariantName { get; set; }
    /// <summary>
    /// Defaults to true, so a new variant counts as issued unless set otherwise.
    /// </summary>
    public bool IssuedStatus { get; set; } = true;
    public string? IssueDate { get; set; }
    public int? PrintedYear { get; set; }
    public Guid? SignatureCombinationId { get; set; }
    public SignatureCombination? SignatureCombination { get; set; }
    public string? AlphabetStart { get; set; }
    public string? AlphabetEnd { get; set; }
    public string? SerialRangeStart { get; set; }
    public string? SerialRangeEnd { get; set; }
    public Guid? PrinterId { get; set; }
    public Person? Printer { get; set; }
    public string? PaperType { get; set; }
    public string? WatermarkVariant { get; set; }
    public string? ColorVariant { get; set; }
    public string? OverprintText { get; set; }
    public SpecimenStatus SpecimenStatus { get; set; }
    public RarityLevel RarityLevel { get; set; }
    public string? IdentificationNotes { get; set; }
    public ReviewStatus ReviewStatus { get; set; }
    public bool IsPublished { get; set; }
}
