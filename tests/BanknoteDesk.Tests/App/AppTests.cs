/*
 * Tests the desktop app's startup and wiring. They build the real dependency container in a fresh
 * data folder and check the dashboard figures, the copying of the reference catalogue and the
 * update prompt against a local update server. A last test checks that every localisation key used
 * in the source exists in each language table. Each test gets its own temporary HOME, set in the
 * constructor and restored in Dispose along with the update endpoint. That shared process state is
 * why the collection below turns parallel runs off.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using BanknoteDesk.App.Bootstrap;
using BanknoteDesk.App.Services;
using BanknoteDesk.App.ViewModels;
using BanknoteDesk.Core;
using BanknoteDesk.Core.Collection;
using BanknoteDesk.Core.Entities;
using BanknoteDesk.Data;
using BanknoteDesk.Infrastructure;
using BanknoteDesk.Infrastructure.Licensing;
using BanknoteDesk.Infrastructure.Updater;
using BanknoteDesk.Tests.Updates;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BanknoteDesk.Tests.App;

// These tests set HOME, the update endpoint and the static image roots: they run alone.
[CollectionDefinition(Name, DisableParallelization = true)]
public class AppCollection { public const string Name = "App"; }

[Collection(AppCollection.Name)]
public sealed class AppTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own empty HOME folder.
    /// </summary>
    private readonly string _home = Directory.CreateTempSubdirectory("bd-app-").FullName;
    /// <summary>
    /// Field initialisers run before the constructor body, so this captures the real HOME before
    /// the constructor replaces it.
    /// </summary>
    private readonly string? _oldHome = Environment.GetEnvironmentVariable("HOME");

    public AppTests() => Environment.SetEnvironmentVariable("HOME", _home);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", _oldHome);
        Environment.SetEnvironmentVariable("BANKNOTEDESK_UPDATE_ENDPOINT", null);
        // Drops pooled SQLite connections, so open handles on the databases in this test's folder
        // do not outlive the test.
        SqliteConnection.ClearAllPools();
    }

    [Fact]
    public void Start_resolves_every_registered_type_in_a_fresh_data_folder()
    {
        var services = new ServiceCollection();
        var sp = ServiceConfiguration.Build(services);

        // Open generic registrations cannot be resolved as they stand, so only closed service
        // types are requested, each of which must resolve to a non-null instance.
        foreach (var d in services.Where(d => !d.ServiceType.IsGenericTypeDefinition))
            Assert.NotNull(sp.GetRequiredService(d.ServiceType));
        Assert.True(File.Exists(new AppPaths().UserDatabase));
        var main = sp.GetRequiredService<MainWindowViewModel>();
        // The menu size is pinned here, so adding or removing a navigation page means changing
        // this number.
        Assert.Equal(11, main.Menu.Count);
        Assert.IsType<DashboardViewModel>(main.CurrentPage);
    }

    [Fact]
    public async Task Dashboard_shows_the_figures_of_the_collection()
    {
        var sp = ServiceConfiguration.Build();
        var type = new BanknoteType { Title = "100 francs Bonaparte", Issuer = new Issuer { Name = "Banque de France" }, DenominationDisplay = "100 francs" };
        using (var catalog = sp.GetRequiredService<CatalogDbContext>()) { catalog.BanknoteTypes.Add(type); catalog.SaveChanges(); }
        var collection = sp.GetRequiredService<ICollectionService>();
        await collection.AddAsync(new CollectionItem { CatalogItemId = type.Id, EstimatedValue = 100 });
        await collection.AddAsync(new CollectionItem { CatalogItemId = type.Id, EstimatedValue = 50 });

        var vm = sp.GetRequiredService<DashboardViewModel>();
        // The view model loads its data in the background: this polls up to 200 times at 25 ms,
        // about 5 seconds, until the featured block is ready.
        for (var i = 0; i < 200 && !vm.HasFeatured; i++) await Task.Delay(25);

        // Two items valued 100 and 50 give a count of "2" and a value of "150 €", both under one
        // issuing authority.
        Assert.Equal(("2", "150 €", "1", true), (vm.CollectionCount, vm.EstimatedValue, vm.AuthorityCount, vm.HasCollectionData));
        Assert.Equal(2, vm.RecentAcquisitions.Count);
        Assert.Equal("Banque de France", vm.FeaturedTitle);
        vm.SelectDistributionScopeCommand.Execute("1");
        Assert.Equal("2", vm.DistributionCenterValue);
        Assert.Equal(new TopAuthorityItem("Banque de France", 2, 100), Assert.Single(vm.TopAuthorities));
    }

    [Fact]
    public void Reference_catalogue_is_copied_again_when_only_its_wal_changed()
    {
        // An installed reference beside the program, its new rows held in the -wal sidecar alone.
        var dir = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "catalog")).FullName;
        // The reference and its -wal are plain text here: only the copying is checked, not SQLite
        // content.
        var reference = Path.Combine(dir, "banknotedesk-reference.db");
        try
        {
            File.WriteAllText(reference, "main");
            File.WriteAllText(reference + "-wal", "seed 1");
            var paths = new AppPaths();
            AppDatabaseInitializer.Initialize(paths);
            File.WriteAllText(reference + "-wal", "seed 2");
            // The second run sees the main file unchanged and only the -wal rewritten; it must
            // still copy the reference again.
            AppDatabaseInitializer.Initialize(paths);
            Assert.Equal("seed 2", File.ReadAllText(paths.CatalogDatabase + "-wal"));
        }
        finally { Directory.Delete(dir, true); }
    }

    /// <summary>
    /// Dialog double that records each confirmation title and always gives the answer it was built
    /// with.
    /// </summary>
    private sealed class Answer(bool yes) : DialogService
    {
        public List<string> Asked { get; } = new();
        public override Task<bool> ConfirmAsync(string title, string message) { Asked.Add(title); return Task.FromResult(yes); }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Update_prompt_stages_an_accepted_catalogue_and_postpones_a_declined_one(bool accept)
    {
        var folder = Directory.CreateDirectory(Path.Combine(_home, "updates")).FullName;
        var id = new ProductConfigProvider().Get().BasePackageId;
        File.WriteAllText(Path.Combine(folder, $"{id}-2099.1.0.sqlite"), "catalogue");
        var (server, url) = await StandIn.StartAsync(folder);
        await using var _ = server;
        Environment.SetEnvironmentVariable("BANKNOTEDESK_UPDATE_ENDPOINT", url + "/updates/manifest.json");
        var (paths, dialog) = (new AppPaths(Path.Combine(_home, "data")), new Answer(accept));
        var catalogue = new BaseUpdateService(paths, new ProductConfigProvider());

        await Prompt(paths, dialog).RunAsync();

        // Exactly one confirmation is asked, whichever answer is given.
        Assert.Single(dialog.Asked);
        Assert.Equal(accept, File.Exists(paths.StagedCatalogDatabase));
        if (accept) Assert.Equal("catalogue", File.ReadAllText(paths.StagedCatalogDatabase));
        // Declined, it is not offered again.
        Assert.Equal(accept, await catalogue.CheckAsync() is not null);
    }

    [Fact]
    public async Task Update_prompt_is_silent_when_the_server_does_not_answer()
    {
        // Nothing is expected to listen on loopback port 9, so the check fails to connect, and the
        // prompt must then ask nothing.
        Environment.SetEnvironmentVariable("BANKNOTEDESK_UPDATE_ENDPOINT", "http://127.0.0.1:9/updates/manifest.json");
        var dialog = new Answer(true);
        await Prompt(new AppPaths(Path.Combine(_home, "data")), dialog).RunAsync();
        Assert.Empty(dialog.Asked);
    }

    /// <summary>
    /// The installer is given the same UpdateService and BaseUpdateService instances that the
    /// prompt uses.
    /// </summary>
    private static AppUpdatePrompt Prompt(AppPaths paths, DialogService dialog)
    {
        var (updates, catalogue) = (new UpdateService(), new BaseUpdateService(paths, new ProductConfigProvider()));
        return new AppUpdatePrompt(updates, catalogue, dialog, new AppUpdateInstaller(updates, catalogue, new NotificationService()));
    }

    /// <summary>Every key of L.T/L.F, {l:T}, Localizer.Current[...] and .Format in 003, 004 and 005.</summary>
    [Fact]
    public void Every_string_key_the_code_uses_is_in_both_tables()
    {
        // The pattern matches L.T("k"), L.F("k") and bare T("k") or F("k") not preceded by a
        // letter, digit or dot. It also matches {l:T k} in XAML and Localizer.Current["k"] or
        // Localizer.Current.Format("k"). The key is the first capture group that matched, so
        // L.T("NavDashboard") yields NavDashboard.
        var root = Root();
        var keys = new[] { "BanknoteDesk.Services", "BanknoteDesk.App", "BanknoteDesk.Pdf" }
            .SelectMany(p => Directory.EnumerateFiles(Path.Combine(root, "src", p), "*", SearchOption.AllDirectories))
            .Where(f => f.EndsWith(".cs") || f.EndsWith(".axaml"))
            .SelectMany(f => Regex.Matches(File.ReadAllText(f),
                @"(?:\bL\.|(?<![\w.]))[TF]\(\s*""(\w+)""|\{l:T (\w+)\}|Localizer\.Current(?:\[|\.Format\()\s*""(\w+)""").Select(m => m.Groups.Values.Skip(1).First(g => g.Success).Value))
            .ToHashSet();
        // Guards against a pattern that matches nothing, which would leave the key set empty and
        // let the check below pass vacuously.
        Assert.Contains("NavDashboard", keys);
        foreach (var language in LanguageService.Languages)
        {
            var table = JsonSerializer.Deserialize<Dictionary<string, string>>(
                File.ReadAllText(Path.Combine(root, "src", "BanknoteDesk.App", "Assets", $"Strings.{language}.json")))!;
            // The JSON file in the source tree and the table LanguageService loads at run time
            // must hold the same keys.
            Assert.Equal(table.Keys.Order(), LanguageService.ReadTable(language).Keys.Order());
            // Missing keys are listed as "language: key", so a failure names every one of them.
            Assert.Empty(keys.Where(k => !table.ContainsKey(k)).Select(k => $"{language}: {k}"));
        }
    }

    /// <summary>
    /// Starts from this source file's compile-time path and walks up to the folder holding
    /// BanknoteDesk.slnx. Past the filesystem root, Parent is null and the loop throws.
    /// </summary>
    private static string Root([CallerFilePath] string file = "")
    {
        var dir = new DirectoryInfo(Path.GetDirectoryName(file)!);
        while (!File.Exists(Path.Combine(dir.FullName, "BanknoteDesk.slnx"))) dir = dir.Parent!;
        return dir.FullName;
    }
}
