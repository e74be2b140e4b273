namespace BanknoteDesk.Core.Update;

/// <summary>
/// The release manifest: the newest installer (version, download address, SHA-256 in hex, notes)
/// and the data packages it describes, such as the reference catalogue.
/// </summary>
public record UpdateManifest(
    string Version, string DownloadUrl, string Sha256, string? ReleaseNotes = null,
    IReadOnlyList<BaseUpdateInfo>? Packages = null);

/// <summary>Outcome of a check; Error says why when the manifest could not be read.</summary>
public record UpdateCheckResult(bool IsUpdateAvailable, UpdateManifest? Manifest = null, string? Error = null);

/// <summary>A catalogue package offered by the manifest.</summary>
public record BaseUpdateInfo(
    string PackageId, string Version, string DownloadUrl, string Sha256, string? ReleaseNotes = null);
