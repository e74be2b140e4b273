using System.Diagnostics;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using BanknoteDesk.Core.Update;

namespace BanknoteDesk.App.Services;

/// <summary>Downloads, checks and launches a new installer, or stages a new catalogue for the next start.</summary>
public sealed class AppUpdateInstaller(IUpdateService updates, IBaseUpdateService catalogue, NotificationService notifications)
{
    /// <summary>False, with a notice, when the installer cannot be downloaded or fails its check.</summary>
    public async Task<bool> InstallAppAsync(UpdateManifest manifest)
    {
        var name = Path.GetFileName(manifest.DownloadUrl.Split('?')[0]);
        var file = Path.Combine(Path.GetTempPath(), string.IsNullOrWhiteSpace(name) ? "BanknoteDesk-setup" : name);
        if (!await updates.DownloadAndVerifyAsync(manifest, file))
        {
            notifications.Notify(L.T("UpdDownloadFailed"));
            return false;
        }
        // The installer replaces the running program, so the program closes once it has started.
        Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
        (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Shutdown();
        return true;
    }

    /// <summary>The staged catalogue replaces the current one at the next start (AppDatabaseInitializer).</summary>
    public async Task<bool> StageCatalogAsync(BaseUpdateInfo info)
    {
        try { await catalogue.DownloadAndStageAsync(info, null); }
        catch (InvalidDataException) { notifications.Notify(L.T("UpdDownloadFailed")); return false; }
        notifications.Notify(L.F("UpdCatalogStaged", info.Version));
        return true;
    }
}
