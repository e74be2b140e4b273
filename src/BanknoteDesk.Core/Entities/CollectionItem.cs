/*
 * Records one banknote the user owns: serial and alphabet details, grade, purchase and estimated
 * value, storage place, status, quantity, notes, and lists of media, tags and custom field values.
 * CatalogItemId and VariantId are plain Guids with no mapped navigation. CatalogType and
 * CatalogVariant are [NotMapped], so they are not persisted and stay null unless code fills them.
 * Authority, Denomination, Material and Description hold free text on the item itself.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace BanknoteDesk.Core.Entities;

public class CollectionItem
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid? CatalogItemId { get; set; }
    public Guid? VariantId { get; set; }
    public string? SerialNumber { get; set; }
    public string? Alphabet { get; set; }
    public string? Prefix { get; set; }
    public string? Suffix { get; set; }
    public string? PrintedDate { get; set; }
    public string? SignatureNotes { get; set; }
    public string? GradeCode { get; set; }
    public int? GradeNumeric { get; set; }
    public string? GradingCompany { get; set; }
    public string? CertificateNumber { get; set; }
    public DateTime? PurchaseDate { get; set; }
    public decimal? PurchasePrice { get; set; }
    public string? PurchaseCurrency { get; set; }
    public string? Seller { get; set; }
    public string? AcquisitionPlace { get; set; }
    public decimal? EstimatedValue { get; set; }
    public DateTime? EstimatedValueDate { get; set; }
    public Guid? StorageLocationId { get; set; }
    public StorageLocation? StorageLocation { get; set; }
    public CollectionStatus Status { get; set; }
    /// <summary>
    /// Defaults to 1, so a new record stands for a single note.
    /// </summary>
    public int Quantity { get; set; } = 1;
    public bool IsFavorite { get; set; }
    public string? PersonalNotes { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    public List<UserMedia> Media { get; set; } = [];
    public List<CollectionItemTag> Tags { get; set; } = [];
    public List<CustomFieldValue> CustomValues { get; set; } = [];

    [NotMapped] public BanknoteType? CatalogType { get; set; }
    [NotMapped] public BanknoteVariant? CatalogVariant { get; set; }

    public string? Authority { get; set; }
    public string? Denomination { get; set; }
    public string? Material { get; set; }
    public string? Description { get; set; }
}
