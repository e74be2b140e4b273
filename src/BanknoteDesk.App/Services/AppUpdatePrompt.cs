using BanknoteDesk.Core;
using BanknoteDesk.Core.Update;

namespace BanknoteDesk.App.Services;

/// <summary>Once at start: offers a newer program and a newer catalogue; says nothing when the server does not answer.</summary>
public sealed class AppUpdatePrompt(IUpdateService updates, IBaseUpdateService catalogue, DialogService dialog, AppUpdateInstaller installer)
{
    public async Task RunAsync()
    {
        try
        {
            var app = await updates.CheckForUpdateAsync();
            if (app is { IsUpdateAvailable: true, Manifest: { } manifest }
                && await dialog.ConfirmAsync(L.T("UpdAppTitle"), L.F("UpdAppConfirm", manifest.Version, AppInfo.Version, manifest.ReleaseNotes))
                && await installer.InstallAppAsync(manifest))
                return;

            if (await catalogue.CheckAsync() is not { } package) return;
            if (await dialog.ConfirmAsync(L.T("UpdCatalogTitle"), L.F("UpdCatalogConfirm", package.Version, package.ReleaseNotes)))
                await installer.StageCatalogAsync(package);
            else
                // A declined catalogue is not offered again until a newer one comes.
                catalogue.Postpone(package);
        }
        catch (Exception)
        {
            // The update server is optional: a failed check leaves the program as it is.
        }
    }
}
