/*
 * An image the user adds to a collection item for one side, with path, thumbnail, hash, caption
 * and a sort position.
 */
namespace BanknoteDesk.Core.Entities;

public class UserMedia
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CollectionItemId { get; set; }
    public CollectionItem? CollectionItem { get; set; }
    public BanknoteSide Side { get; set; }
    public string FilePath { get; set; } = string.Empty;
    public string? ThumbnailPath { get; set; }
    public string? Sha256 { get; set; }
    public string? Caption { get; set; }
    public int SortOrder { get; set; }
}
