/*
 * Ranks catalogue entries against one query image, or against an obverse and reverse pair,
 * returning the topN best matches, five by default.
 */
namespace BanknoteDesk.Core.Recognition;

public interface ICoinRecognitionService
{
    IReadOnlyList<CoinMatch> Match(string queryImagePath, IEnumerable<CoinImageEntry> catalogue, int topN = 5);
    IReadOnlyList<CoinMatch> MatchTwoSided(string obverseImagePath, string reverseImagePath,
                                            IEnumerable<CoinSidedEntry> catalogue, int topN = 5);
}
