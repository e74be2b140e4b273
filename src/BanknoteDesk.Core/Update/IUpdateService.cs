namespace BanknoteDesk.Core.Update;

/// <summary>
/// Manifest-driven update check and download; DownloadAndVerifyAsync reports success as a bool.
/// </summary>
public interface IUpdateService
{
    /// <summary>Fetch the manifest and check for an update.</summary>
    Task<UpdateCheckResult> CheckForUpdateAsync(CancellationToken cancellationToken = default);

    /// <summary>Download the update to <paramref name="destinationPath"/> and verify it.</summary>
    Task<bool> DownloadAndVerifyAsync(UpdateManifest manifest, string destinationPath, IProgress<double>? progress = null, CancellationToken cancellationToken = default);
}
