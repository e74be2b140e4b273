/*
 * Carries a license token's fields: product, type, holder email, device hash, device limit, issue
 * and expiry times, entitlements and base version.
 */
namespace BanknoteDesk.Core.Licensing;

public class LicenseToken
{
    public string ProductCode { get; set; } = "";
    public string LicenseType { get; set; } = "LIFETIME";  // LIFETIME | TRIAL
    public string Email { get; set; } = "";
    public string DeviceHash { get; set; } = "";
    public int MaxDevices { get; set; } = 2;
    public DateTime IssuedAt { get; set; }
    public DateTime? ExpiresAt { get; set; }
    public List<string> Entitlements { get; set; } = new();
    public string? BaseVersion { get; set; }

    /// <summary>
    /// Compared case-insensitively, so "trial" also counts; any other type, including empty, is not
    /// a trial.
    /// </summary>
    public bool IsTrial => string.Equals(LicenseType, "TRIAL", StringComparison.OrdinalIgnoreCase);
}
