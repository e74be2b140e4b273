namespace BanknoteDesk.Import.Wikimedia;

/// <summary>
/// Whitelisted licenses for commercial use.
/// Public domain: "Public domain", "PD"
/// CC0: "CC0", "CC0 1.0"
/// CC BY family: "CC BY 1.0", "CC BY 2.0", "CC BY 2.5", "CC BY 3.0", "CC BY 4.0", etc.
/// Explicitly excluded: CC-*-SA*, CC-*-NC*.
/// </summary>
public static class LicenseWhitelist
{
    public static bool IsAllowed(string? licenseShortName)
    {
        if (string.IsNullOrWhiteSpace(licenseShortName)) return false;
        var l = licenseShortName.Trim();
        // SA and NC are checked before the CC BY prefix. Otherwise "CC BY-SA 4.0" would pass
        // because it starts with "CC BY". The match is on the substring anywhere in the name.
        if (l.Contains("SA", StringComparison.OrdinalIgnoreCase)) return false;
        if (l.Contains("NC", StringComparison.OrdinalIgnoreCase)) return false;
        // Matches the phrase anywhere in the name, such as "Public domain in the US".
        if (l.Contains("Public domain", StringComparison.OrdinalIgnoreCase)) return true;
        // An exact match only, so "PD-old" does not pass here.
        if (l.Equals("PD", StringComparison.OrdinalIgnoreCase)) return true;
        if (l.StartsWith("CC0", StringComparison.OrdinalIgnoreCase)) return true;
        if (l.StartsWith("CC BY", StringComparison.OrdinalIgnoreCase)) return true;
        return false;
    }
}
