/*
 * Names the roles a person can have on a note; Designer is the default.
 */
namespace BanknoteDesk.Core;

public enum PersonRole
{
    Designer,
    Artist,
    Engraver,
    Typographer,
    Depicted,
    Signatory
}
