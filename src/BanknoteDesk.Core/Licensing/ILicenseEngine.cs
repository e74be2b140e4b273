namespace BanknoteDesk.Core.Licensing;

/// <summary>
/// The single source of truth for what this install is allowed to do right now.
/// </summary>
public interface ILicenseEngine
{
    /// <summary>
    /// What the app may do right now; read after InitializeAsync.
    /// </summary>
    LicenseMode Mode { get; }
    /// <summary>
    /// Details of the current license.
    /// </summary>
    LicenseState State { get; }

    /// <summary>Called once at app start.</summary>
    Task InitializeAsync(CancellationToken ct = default);

    /// <summary>Force reload from storage.</summary>
    void Refresh();

    /// <summary>Online activation with a license key.</summary>
    Task<LicenseResult> ActivateAsync(string email, string key, CancellationToken ct = default);

    /// <summary>Online trial request.</summary>
    Task<LicenseResult> RequestTrialAsync(string email, CancellationToken ct = default);

    /// <summary>Online revalidation of the stored token.</summary>
    Task<LicenseResult> ValidateAsync(CancellationToken ct = default);

    /// <summary>Frees this device's activation.</summary>
    Task<LicenseResult> DeactivateDeviceAsync(CancellationToken ct = default);

    /// <summary>Raised whenever <see cref="State"/>/<see cref="Mode"/> change.</summary>
    event EventHandler StateChanged;
}
