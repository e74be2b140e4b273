/*
 * Names the states an owned item can be in; Collection is the zero default.
 */
namespace BanknoteDesk.Core;

public enum CollectionStatus
{
    Collection,
    Duplicate,
    Exchange,
    ForSale,
    Sold,
    Wanted
}
