/*
 * Holds the current license status for the app, plus a LicenseResult record pairing a success flag
 * with a message.
 */
namespace BanknoteDesk.Core.Licensing;

public class LicenseState
{
    public LicenseMode Mode { get; set; }
    public string LicenseType { get; set; }                // LIFETIME | TRIAL
    public string Email { get; set; }
    public string DeviceHash { get; set; }
    public DateTime? LastValidationAt { get; set; }
    public DateTime? ExpiresAt { get; set; }
    public int MaxDevices { get; set; } = 2;
    public int ActiveDevices { get; set; } = 1;
    public bool TrialExpired { get; set; }
    public string Notice { get; set; }

    /// <summary>
    /// Any mode other than Locked counts as unlocked, including Trial.
    /// </summary>
    public bool IsUnlocked => Mode != LicenseMode.Locked;
    /// <summary>
    /// Null unless in Trial mode with an expiry; partial days round up and the result never drops
    /// below 0, e.g. 2.3 days left gives 3, an expiry in the past gives 0.
    /// </summary>
    public int? TrialDaysLeft(DateTime utcNow) =>
        Mode == LicenseMode.Trial && ExpiresAt is { } exp
            ? Math.Max(0, (int)Math.Ceiling((exp.ToUniversalTime() - utcNow).TotalDays))
            : null;
}

public record LicenseResult(bool Success, string Message);
