/*
 * Rarity scale from Common to ExtremelyRare, with Unknown as the zero default.
 */
namespace BanknoteDesk.Core;

public enum RarityLevel
{
    Unknown,
    Common,
    Scarce,
    Rare,
    VeryRare,
    ExtremelyRare
}
