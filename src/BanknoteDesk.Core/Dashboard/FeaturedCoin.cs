/*
 * Positional record of text fields and two image paths for one featured item; the last four
 * nullable fields default to null when omitted.
 */
namespace BanknoteDesk.Core.Dashboard;

public record FeaturedCoin(
    Guid Id,
    string Title,
    string Subtitle,
    string Authority,
    string Country,
    string DateText,
    string Material,
    string Reference,
    string ObverseLegend,
    string ReverseLegend,
    string ObverseDescription,
    string ObverseImagePath,
    string ReverseImagePath,
    string? TypeFormat = null,
    string? DimensionsText = null,
    string? HeightText = null,
    string? WatermarkText = null);
