/*
 * Holds published catalogs (name, edition, publisher, year, ISBN) and the numbers each banknote
 * type carries in them. A BanknoteReferenceNumber ties a type, and optionally one of its variants,
 * to a CatalogReference through the ReferenceNumber string.
 */
namespace BanknoteDesk.Core.Entities;

public class CatalogReference
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    public string? Edition { get; set; }
    public string? Publisher { get; set; }
    public int? PublicationYear { get; set; }
    public string? Isbn { get; set; }
    public string? Website { get; set; }
    public string? UsageNotes { get; set; }
    public string? LicenseNotes { get; set; }
}

public class BanknoteReferenceNumber
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid BanknoteTypeId { get; set; }
    public BanknoteType? BanknoteType { get; set; }
    /// <summary>
    /// Optional; when null, the number is tied only to the type and not to one variant.
    /// </summary>
    public Guid? VariantId { get; set; }
    public BanknoteVariant? Variant { get; set; }
    public Guid CatalogReferenceId { get; set; }
    public CatalogReference? CatalogReference { get; set; }
    public string ReferenceNumber { get; set; } = string.Empty;
    public string? ReferenceUrl { get; set; }
    public string? Notes { get; set; }
}
