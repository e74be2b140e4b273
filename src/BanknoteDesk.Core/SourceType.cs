/*
 * Names the kinds of source; Publication is the zero default value.
 */
namespace BanknoteDesk.Core;

public enum SourceType
{
    Publication,
    BanqueDeFrance,
    Catalog,
    Archive,
    AuctionResult,
    Book,
    Community,
    Photo
}
