namespace BanknoteDesk.Core.Update;

/// <summary>
/// Checks, downloads and stages updates relative to InstalledVersion.
/// </summary>
public interface IBaseUpdateService
{
    /// <summary>
    /// Version currently installed, as a string.
    /// </summary>
    string InstalledVersion { get; }

    /// <summary>Check whether an update is available.</summary>
    Task<BaseUpdateInfo?> CheckAsync(CancellationToken ct = default);

    /// <summary>Download the update and stage it.</summary>
    Task DownloadAndStageAsync(BaseUpdateInfo info, IProgress<double>? progress, CancellationToken ct = default);

    /// <summary>
    /// Defers the given update.
    /// </summary>
    void Postpone(BaseUpdateInfo info);
}
