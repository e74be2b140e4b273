/*
 * A named place where collection items are kept, with the list of items stored there.
 */
namespace BanknoteDesk.Core.Entities;

public class StorageLocation
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public List<CollectionItem> Items { get; set; } = [];
}
