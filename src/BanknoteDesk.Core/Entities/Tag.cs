/*
 * User tags with a name and an optional color, and the join rows that attach a tag to a collection
 * item.
 */
namespace BanknoteDesk.Core.Entities;

public class Tag
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    public string? Color { get; set; }
}

public class CollectionItemTag
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CollectionItemId { get; set; }
    public CollectionItem? CollectionItem { get; set; }
    public Guid TagId { get; set; }
    public Tag? Tag { get; set; }
}
