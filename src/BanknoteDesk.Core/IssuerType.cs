/*
 * Names the kinds of issuing body; Unknown is the zero default value.
 */
namespace BanknoteDesk.Core;

public enum IssuerType
{
    Unknown,
    CentralBank,
    Treasury,
    State,
    Military,
    Revolutionary,
    Bank
}
