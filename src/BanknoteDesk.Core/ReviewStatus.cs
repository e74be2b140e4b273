/*
 * Names review states; NeedsReview is the zero default value.
 */
namespace BanknoteDesk.Core;

public enum ReviewStatus
{
    NeedsReview,
    Reviewed,
    Validated
}
