/*
 * Holds one key/value attribute of a banknote type, optionally narrowed to a single variant, with
 * a nullable value.
 */
namespace BanknoteDesk.Core.Entities;

public class BanknoteAttribute
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid BanknoteTypeId { get; set; }
    public BanknoteType? BanknoteType { get; set; }
    public Guid? VariantId { get; set; }
    public BanknoteVariant? Variant { get; set; }
    public string Key { get; set; } = string.Empty;
    public string? Value { get; set; }
}
