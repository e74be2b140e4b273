using BanknoteDesk.Core.Product;
using BanknoteDesk.Core.Update;

namespace BanknoteDesk.Infrastructure.Updater;

/// <summary>
/// Offers the catalogue package (ProductConfig.BasePackageId) of the release manifest when it is newer
/// than the installed one, and stages it for AppDatabaseInitializer to apply at the next start.
/// </summary>
public sealed class BaseUpdateService(AppPaths paths, IProductConfigProvider config) : IBaseUpdateService
{
    private string PostponedVersionFile => Path.Combine(paths.DataDir, "catalog-version.postponed");

    /// <summary>The recorded catalogue version; empty when none was ever installed.</summary>
    public string InstalledVersion => Read(paths.CatalogVersionFile) ?? "";

    /// <summary>The newer package, or null when none (or the postponed one) is offered or the manifest cannot be read.</summary>
    public async Task<BaseUpdateInfo?> CheckAsync(CancellationToken ct = default)
    {
        try
        {
            var id = config.Get().BasePackageId;
            var package = (await UpdateClient.ReadManifestAsync(ct)).Packages?
                .FirstOrDefault(p => string.Equals(p.PackageId, id, StringComparison.OrdinalIgnoreCase));
            return package is not null && UpdateClient.IsNewer(package.Version, InstalledVersion)
                && package.Version != Read(PostponedVersionFile) ? package : null;
        }
        catch (Exception) when (!ct.IsCancellationRequested) { return null; }
    }

    /// <summary>Throws InvalidDataException when the package cannot be downloaded or fails its SHA-256 check.</summary>
    public async Task DownloadAndStageAsync(BaseUpdateInfo info, IProgress<double>? progress, CancellationToken ct = default)
    {
        var part = paths.StagedCatalogDatabase + ".part";
        if (!await UpdateClient.DownloadVerifiedAsync(info.DownloadUrl, info.Sha256, part, progress, ct))
            throw new InvalidDataException($"The catalogue {info.Version} could not be downloaded or failed its SHA-256 check.");
        // The version goes first: the start applies nothing until the staged database is in place.
        File.WriteAllText(paths.PendingCatalogVersionFile, info.Version);
        File.Move(part, paths.StagedCatalogDatabase, overwrite: true);
    }

    public void Postpone(BaseUpdateInfo info)
    {
        Directory.CreateDirectory(paths.DataDir);
        File.WriteAllText(PostponedVersionFile, info.Version);
    }

    private static string? Read(string path) => File.Exists(path) ? File.ReadAllText(path).Trim() : null;
}
