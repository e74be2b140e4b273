/*
 * Names the rights states of a media item; Candidate is the zero default.
 */
namespace BanknoteDesk.Core;

public enum MediaRightsStatus
{
    Candidate,
    RightsToCheck,
    Approved,
    Rejected
}
