/*
 * Names the value types an attribute can hold; Text is the zero default.
 */
namespace BanknoteDesk.Core.Entities;

public enum AttributeDataType
{
    Text,
    Number,
    Decimal,
    Date,
    Year,
    Boolean,
    Select,
    MultiSelect
}
