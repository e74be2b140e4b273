/*
 * An immutable record of one Commons search result. Its two flags derive from LicenseShortName:
 * "CC BY 4.0" is whitelisted and requires attribution, while "CC0" is whitelisted without
 * attribution.
 */
namespace BanknoteDesk.Import.Wikimedia;

public record WikimediaImage
{
    public string Title { get; init; } = "";
    public string ImageUrl { get; init; } = "";        // original URL
    public string? ThumbUrl { get; init; }             // 600px thumb
    public string DescriptionUrl { get; init; } = "";  // page description (page source URL)
    public string? LicenseShortName { get; init; }
    public string? LicenseUrl { get; init; }
    public string? Artist { get; init; }
    public string? CreditLine { get; init; }

    public bool IsCommercialWhitelisted => LicenseWhitelist.IsAllowed(LicenseShortName);
    public bool RequiresAttribution => LicenseShortName?.StartsWith("CC BY", StringComparison.OrdinalIgnoreCase) == true;
}
