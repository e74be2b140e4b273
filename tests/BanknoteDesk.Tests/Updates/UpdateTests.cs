/*
 * Tests the app and catalogue updaters against a local HTTP server that publishes whatever files
 * sit in a temp folder. Serve points BANKNOTEDESK_UPDATE_ENDPOINT at the server's manifest before
 * the test builds its UpdateService. A BaseUpdateService gets AppPaths under a fresh temp root, so
 * each test starts with no installed or staged catalogue.
 */
using Xunit;
using BanknoteDesk.Infrastructure;
using BanknoteDesk.Infrastructure.Licensing;
using BanknoteDesk.Infrastructure.Updater;

namespace BanknoteDesk.Tests.Updates;

/// <summary>
/// The "Updates" collection also holds VisionTests, and both set process-wide environment
/// variables, so their tests must not overlap.
/// </summary>
[Collection("Updates")]
public class UpdateTests
{
    /// <summary>
    /// The catalogue files served below are named PackageId-version.sqlite, so the server presents
    /// them as catalogue packages.
    /// </summary>
    private static readonly string PackageId = new ProductConfigProvider().Get().BasePackageId;

    private static async Task<Microsoft.AspNetCore.Builder.WebApplication> Serve(string folder)
    {
        var (app, url) = await StandIn.StartAsync(folder);
        // The variable is not reset afterwards; each test sets it again before creating a service.
        Environment.SetEnvironmentVariable("BANKNOTEDESK_UPDATE_ENDPOINT", url + "/updates/manifest.json");
        return app;
    }

    /// <summary>
    /// The expected values fix the boundary: 0.2.4 is offered while 0.2.3 and 0.1.9 are not, yet
    /// the manifest still reports whichever version is served.
    /// </summary>
    [Theory]
    [InlineData("0.2.4", true)]
    [InlineData("0.2.3", false)]
    [InlineData("0.1.9", false)]
    public async Task Check_offers_only_a_newer_release(string version, bool available)
    {
        var dir = StandIn.TempDir();
        File.WriteAllText(Path.Combine(dir, $"BanknoteDesk-{version}.exe"), "installer");
        await using var app = await Serve(dir);

        var result = await new UpdateService().CheckForUpdateAsync();

        Assert.Null(result.Error);
        Assert.Equal(available, result.IsUpdateAvailable);
        Assert.Equal(version, result.Manifest!.Version);
    }

    [Fact]
    public async Task Download_keeps_a_verified_file_and_refuses_a_changed_one()
    {
        var dir = StandIn.TempDir();
        var served = Path.Combine(dir, "BanknoteDesk-0.3.0.exe");
        File.WriteAllText(served, "installer 0.3.0");
        await using var app = await Serve(dir);
        var service = new UpdateService();
        var manifest = (await service.CheckForUpdateAsync()).Manifest!;
        var target = Path.Combine(StandIn.TempDir(), "setup.exe");
        double last = 0;

        // SyncProgress runs the callback inline, unlike Progress<T>, which posts it to a
        // synchronization context or the thread pool and could leave last unset when the assert
        // runs.
        Assert.True(await service.DownloadAndVerifyAsync(manifest, target, new SyncProgress(p => last = p)));
        Assert.Equal("installer 0.3.0", File.ReadAllText(target));
        Assert.Equal(1, last);

        // Deleting target first means the final File.Exists check shows that the failed download
        // leaves no file behind, not that an old file was kept.
        File.Delete(target);
        File.WriteAllText(served, "tampered installer");
        // The manifest still describes the content read by the first check, so the changed bytes
        // must fail verification.
        Assert.False(await service.DownloadAndVerifyAsync(manifest, target));
        Assert.False(File.Exists(target));
    }

    [Fact]
    public async Task Catalogue_package_is_staged_where_the_start_applies_it()
    {
        var dir = StandIn.TempDir();
        File.WriteAllBytes(Path.Combine(dir, $"{PackageId}-2025.6.1.sqlite"), [1, 2, 3, 4]);
        await using var app = await Serve(dir);
        var paths = new AppPaths(StandIn.TempDir());
        var service = new BaseUpdateService(paths, new ProductConfigProvider());

        var info = await service.CheckAsync();
        Assert.Equal("2025.6.1", info!.Version);
        await service.DownloadAndStageAsync(info, null);

        Assert.Equal([1, 2, 3, 4], File.ReadAllBytes(paths.StagedCatalogDatabase));
        Assert.Equal("2025.6.1", File.ReadAllText(paths.PendingCatalogVersionFile));
    }

    [Fact]
    public async Task Catalogue_check_skips_installed_and_postponed_versions()
    {
        var dir = StandIn.TempDir();
        File.WriteAllText(Path.Combine(dir, $"{PackageId}-2025.6.1.sqlite"), "catalogue");
        await using var app = await Serve(dir);
        var paths = new AppPaths(StandIn.TempDir());
        // DataDir is created by hand because the version file is written into it before any
        // service call.
        Directory.CreateDirectory(paths.DataDir);
        var service = new BaseUpdateService(paths, new ProductConfigProvider());

        File.WriteAllText(paths.CatalogVersionFile, "2025.6.1");
        Assert.Null(await service.CheckAsync());

        File.WriteAllText(paths.CatalogVersionFile, "2025.1.0");
        // The version file now holds an older version, so 2025.6.1 is offered, postponed, and then
        // hidden; a newer 2025.9.0 is still offered after that.
        service.Postpone((await service.CheckAsync())!);
        Assert.Null(await service.CheckAsync());

        File.WriteAllText(Path.Combine(dir, $"{PackageId}-2025.9.0.sqlite"), "catalogue");
        Assert.Equal("2025.9.0", (await service.CheckAsync())?.Version);
    }

    private sealed class SyncProgress(Action<double> report) : IProgress<double>
    {
        public void Report(double value) => report(value);
    }
}
