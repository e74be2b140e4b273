namespace BanknoteDesk.Core.Licensing;

/// <summary>
/// Talks to the BanknoteDesk license API.
/// </summary>
public interface ILicenseServerClient
{
    /// <summary>Activates a license key on this device.</summary>
    Task<ServerActivation> ActivateAsync(string email, string key, string deviceFingerprint, CancellationToken ct = default);

    /// <summary>Revalidates an existing token.</summary>
    Task<ServerValidation> ValidateAsync(string rawToken, CancellationToken ct = default);

    /// <summary>Frees this device's activation slot server-side.</summary>
    Task DeactivateAsync(string rawToken, CancellationToken ct = default);

    /// <summary>Requests the trial.</summary>
    Task RequestTrialAsync(string email, CancellationToken ct = default);
}
