/*
 * A wanted banknote, given by catalog item id or as free text, with a target price, priority and
 * notes.
 */
namespace BanknoteDesk.Core.Entities;

public class WishlistItem
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid? CatalogItemId { get; set; }
    public string? FreeText { get; set; }
    public decimal? TargetPrice { get; set; }
    public int? Priority { get; set; }
    public string? Notes { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}
