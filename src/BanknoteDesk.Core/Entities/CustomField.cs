/*
 * Defines user-named custom fields, ordered by SortOrder, and the string values each collection
 * item stores for them; a CustomFieldValue links one item to one field.
 */
namespace BanknoteDesk.Core.Entities;

public class CustomField
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    public string? FieldType { get; set; }
    public int SortOrder { get; set; }
}

public class CustomFieldValue
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CollectionItemId { get; set; }
    public CollectionItem? CollectionItem { get; set; }
    public Guid CustomFieldId { get; set; }
    public CustomField? CustomField { get; set; }
    public string? Value { get; set; }
}
