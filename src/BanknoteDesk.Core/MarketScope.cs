/*
 * Names the kind of market figure; EditorialQuote is the zero default.
 */
namespace BanknoteDesk.Core;

public enum MarketScope
{
    EditorialQuote,
    AuctionResult,
    DealerAsk
}
