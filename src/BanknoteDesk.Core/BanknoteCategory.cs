/*
 * Names the categories a banknote can fall into; Unknown is the zero default value.
 */
namespace BanknoteDesk.Core;

public enum BanknoteCategory
{
    Unknown,
    BanqueDeFrance,
    Tresor,
    Assignat,
    NationalIssue,
    Exceptional,
    EssaySpecimen
}
