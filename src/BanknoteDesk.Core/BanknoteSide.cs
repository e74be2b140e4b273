/*
 * Names which face or part of a note an image shows; Front is the zero default.
 */
namespace BanknoteDesk.Core;

public enum BanknoteSide
{
    Front,
    Back,
    Watermark,
    Detail,
    Other
}
