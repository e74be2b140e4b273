using BanknoteDesk.Core;
using BanknoteDesk.Core.Update;

namespace BanknoteDesk.Infrastructure.Updater;

/// <summary>Checks the release manifest against AppInfo.Version and downloads the installer it names.</summary>
public sealed class UpdateService : IUpdateService
{
    public async Task<UpdateCheckResult> CheckForUpdateAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var manifest = await UpdateClient.ReadManifestAsync(cancellationToken);
            return new UpdateCheckResult(UpdateClient.IsNewer(manifest.Version, AppInfo.Version), manifest);
        }
        catch (Exception e) when (!cancellationToken.IsCancellationRequested)
        {
            return new UpdateCheckResult(false, null, e.Message);
        }
    }

    /// <summary>Progress goes from 0 to 1; false, and no file, when the SHA-256 differs.</summary>
    public Task<bool> DownloadAndVerifyAsync(UpdateManifest manifest, string destinationPath, IProgress<double>? progress = null, CancellationToken cancellationToken = default) =>
        UpdateClient.DownloadVerifiedAsync(manifest.DownloadUrl, manifest.Sha256, destinationPath, progress, cancellationToken);
}
