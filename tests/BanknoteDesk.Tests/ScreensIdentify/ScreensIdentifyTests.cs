/*
 * Runs the desktop program end to end through its view models, starting the real service container
 * in a private HOME directory. Each test's catalogue database and reference images are copied
 * there from a freshly built reference catalogue. Start must run after the constructor has pointed
 * HOME at the temporary folder, because AppPaths is created inside Start and resolves its paths
 * under that HOME. Dispose restores HOME, clears the two endpoint variables the tests may set, and
 * empties SQLite connection pools before deleting the folder. Photo turns a reference image into a
 * JPEG snapshot and reports where the note sits in it, which the identify test feeds to the crop
 * step. The Dialog subclass answers prompts with fixed values so export and restore run without a
 * window.
 */
using System.Runtime.CompilerServices;
using BanknoteDesk.App.Bootstrap;
using BanknoteDesk.App.Services;
using BanknoteDesk.App.ViewModels;
using BanknoteDesk.Core.Backup;
using BanknoteDesk.Core.Collection;
using BanknoteDesk.Core.Entities;
using BanknoteDesk.Core.Licensing;
using BanknoteDesk.Core.Settings;
using BanknoteDesk.Data;
using BanknoteDesk.DataBuilder;
using BanknoteDesk.Infrastructure;
using BanknoteDesk.Tests.Updates;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;
using Xunit;

namespace BanknoteDesk.Tests.ScreensIdentify;

/// <summary>
/// The program started in a HOME of its own whose catalogue is the reference catalogue built from
/// the DataBuilder's data (database and images in place before the start).
/// </summary>
[Collection("HOME")]
public sealed class ScreensIdentifyTests : IDisposable
{
    /// <summary>
    /// Computed once from the source tree that Root locates, so the tests read the DataBuilder
    /// input folder in place.
    /// </summary>
    private static readonly string Data = Path.Combine(Root(), "tools", "BanknoteDesk.DataBuilder", "data");
    /// <summary>
    /// Each test instance gets a new temporary directory; the prefix only makes it recognisable on
    /// disk.
    /// </summary>
    private readonly string _home = Directory.CreateTempSubdirectory("bd-screens11-").FullName;
    /// <summary>
    /// Field initialisers run before the constructor body, so this captures the HOME value from
    /// before the switch, including null, for Dispose to restore.
    /// </summary>
    private readonly string? _oldHome = Environment.GetEnvironmentVariable("HOME");

    public ScreensIdentifyTests() => Environment.SetEnvironmentVariable("HOME", _home);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", _oldHome);
        Environment.SetEnvironmentVariable("BANKNOTEDESK_LICENSE_SERVER", null);
        Environment.SetEnvironmentVariable("BANKNOTEDESK_VISION_ENDPOINT", null);
        // Pooled connections can keep the copied database file open, so the pools are cleared
        // before the recursive delete.
        SqliteConnection.ClearAllPools();
        Directory.Delete(_home, true);
    }

    private IServiceProvider Start()
    {
        // AppPaths is built after HOME was replaced, so its catalogue and image paths fall inside
        // _home; dist is a separate build output folder.
        var (paths, dist) = (new AppPaths(), Path.Combine(_home, "dist"));
        paths.EnsureDirectories();
        // Builds the reference database and images into dist; the database is then copied into the
        // place the program opens at startup.
        ReferenceBuilder.Build(Data, dist);
        File.Copy(Path.Combine(dist, ReferenceBuilder.DatabaseName), paths.CatalogDatabase);
        Directory.CreateDirectory(paths.ReferenceImagesDir);
        // Only the files directly under images/reference are copied, flat, under their own names.
        foreach (var f in Directory.GetFiles(Path.Combine(dist, "images", "reference")))
            File.Copy(f, Path.Combine(paths.ReferenceImagesDir, Path.GetFileName(f)));
        // The container is built only once the database and images are in place. The language is
        // applied before any view model is resolved, so the texts they set use the same language
        // as the L.T lookups in the assertions.
        var sp = ServiceConfiguration.Build();
        sp.GetRequiredService<LanguageService>().Apply();
        return sp;
    }

    /// <summary>A "photo" of a reference image: smaller, shifted, on a table, in JPEG; with the note's place in it.</summary>
    private (string Path, double X, double Y, double W, double H) Photo(string image)
    {
        using var src = SKBitmap.Decode(Path.Combine(Data, "images", image));
        // The canvas is 120 pixels wider and 90 taller than the source, and the note is drawn at
        // offset (70, 40) scaled to 0.9. For example, a 1000×500 source gives a 1120×590 canvas
        // with the note at 70..970 by 40..490.
        using var bmp = new SKBitmap(src.Width + 120, src.Height + 90);
        using (var c = new SKCanvas(bmp))
        {
            // Fills the margin with a flat brown so the note lies on a plain background.
            c.Clear(new SKColor(120, 100, 80));
            c.DrawBitmap(src, new SKRect(70, 40, 70 + src.Width * 0.9f, 40 + src.Height * 0.9f));
        }
        var path = Path.Combine(_home, "photo-" + Path.ChangeExtension(image, ".jpg"));
        // JPEG at quality 85 adds compression loss, so identification does not see the reference
        // pixels unchanged.
        using var data = SKImage.FromBitmap(bmp).Encode(SKEncodedImageFormat.Jpeg, 85);
        File.WriteAllBytes(path, data.ToArray());
        // Returns the note's rectangle as fractions of the canvas. For the 1000×500 example, X =
        // 70/1120 = 0.0625, Y = 40/590 ≈ 0.068, W = 900/1120 ≈ 0.804 and H = 450/590 ≈ 0.763.
        return (path, 70.0 / bmp.Width, 40.0 / bmp.Height, src.Width * 0.9 / bmp.Width, src.Height * 0.9 / bmp.Height);
    }

    /// <summary>
    /// ConfirmAsync returns Yes, and both file pickers return File, which stays null until a test
    /// sets it.
    /// </summary>
    private sealed class Dialog : DialogService
    {
        public string? File { get; set; }
        public bool Yes { get; set; }
        public override Task<bool> ConfirmAsync(string title, string message) => Task.FromResult(Yes);
        public override Task<string?> SaveFileAsync(string name, string extension, string label) => Task.FromResult(File);
        public override Task<string?> PickFileAsync(string title, string extension) => Task.FromResult(File);
    }

    [Fact]
    public async Task Identify_ranks_first_the_type_of_a_photographed_reference_image_cropped_to_the_note()
    {
        var sp = Start();
        Guid expected;
        using (var db = sp.GetRequiredService<CatalogDbContext>())
            expected = db.MediaAssets.Single(m => m.FilePath == "reference/fr-bdf-100-delacroix-front.png").BanknoteTypeId;
        var vm = sp.GetRequiredService<IdentifyViewModel>();
        var photo = Photo("fr-bdf-100-delacroix-front.png");
        (vm.ObversePhotoPath, vm.HasObverse) = (photo.Path, true);
        // Opens the crop step, then ApplyCrop passes the note's fractional rectangle from Photo.
        vm.CropObverseCommand.Execute(null);
        vm.ApplyCrop(photo.X, photo.Y, photo.W, photo.H);

        await vm.IdentifyCommand.ExecuteAsync(null);

        // After identifying, the crop panel must be closed and the obverse path must differ from
        // the photo's, so the cropped image is stored under a new path.
        Assert.False(vm.CropVisible);
        Assert.NotEqual(photo.Path, vm.ObversePhotoPath);
        // Only the top-ranked candidate is checked, and its CoinTypeId must hold the banknote type
        // id found above.
        Assert.Equal(expected, vm.Candidates[0].CoinTypeId);
    }

    [Fact]
    public async Task Identify_without_photo_and_AI_without_provider_change_nothing_but_say_so()
    {
        var vm = Start().GetRequiredService<IdentifyViewModel>();

        // Both commands run with nothing to work on: no photo is set, and no vision provider is
        // configured in the fresh HOME.
        await vm.IdentifyCommand.ExecuteAsync(null);
        await vm.RefineWithAiCommand.ExecuteAsync(null);

        // Identify leaves the start status in place and produces no candidates.
        Assert.Equal((false, L.T("IdStatusStart")), (vm.HasCandidates, vm.Status));
        Assert.Equal((true, false, L.T("IdAiNotConfigured")), (vm.HasAiError, vm.HasAiResult, vm.AiError));
    }

    [Fact]
    public async Task Vision_settings_saved_are_used_by_identify_with_AI()
    {
        // The server is disposed at the end of the test by await using; its url becomes the vision
        // endpoint before Start builds the container.
        var (server, url) = await StandIn.StartAsync(_home);
        await using var _ = server;
        Environment.SetEnvironmentVariable("BANKNOTEDESK_VISION_ENDPOINT", url);
        var sp = Start();
        var settings = sp.GetRequiredService<SettingsViewModel>();
        (settings.ProviderIndex, settings.ApiKey) = ((int)VisionProvider.OpenAI, " test-key ");
        settings.SaveVisionCommand.Execute(null);
        var vm = sp.GetRequiredService<IdentifyViewModel>();
        (vm.ReversePhotoPath, vm.HasReverse) = (Photo("ch-bns-010-corbusier-back.png").Path, true);

        await vm.RefineWithAiCommand.ExecuteAsync(null);

        var saved = sp.GetRequiredService<ISettingsStore>().Load();
        Assert.Equal((VisionProvider.OpenAI, "test-key"), (saved.VisionProvider, saved.VisionApiKey));
        Assert.True(vm.HasAiResult, vm.AiError);
        Assert.Contains("Stand-in vision API: received 1 image(s)", vm.AiResultText);
    }

    [Fact]
    public async Task Activation_is_refused_with_the_server_message_and_stays_locked()
    {
        var (server, url) = await StandIn.StartAsync(_home);
        await using var _ = server;
        // The licence server address is the server's base url with "/license/" appended.
        Environment.SetEnvironmentVariable("BANKNOTEDESK_LICENSE_SERVER", url + "/license/");
        var sp = Start();
        var vm = sp.GetRequiredService<SettingsViewModel>();
        (vm.Email, vm.LicenseKey) = ("collector@example.org", "ABCD-1234");

        await vm.ActivateCommand.ExecuteAsync(null);

        // The refusal text from the server is shown as is, the engine stays Locked, and the status
        // text matches the localised locked string.
        Assert.Equal("The licence key 'ABCD-1234' is not known for collector@example.org.", vm.LicenseMessage);
        Assert.Equal(LicenseMode.Locked, sp.GetRequiredService<ILicenseEngine>().Mode);
        Assert.Equal(L.T("LicStatusLocked"), vm.License.StatusText);
    }

    [Fact]
    public async Task Csv_export_writes_the_collection_to_the_chosen_file()
    {
        var sp = Start();
        // Picks a type with a non-empty title so the first quoted CSV field can be compared with
        // it.
        var type = sp.GetRequiredService<CatalogDbContext>().BanknoteTypes.First(t => t.Title != "");
        await sp.GetRequiredService<ICollectionService>().AddAsync(new CollectionItem { CatalogItemId = type.Id, EstimatedValue = 12.5m });
        var dialog = new Dialog { File = Path.Combine(_home, "collection.csv") };

        // ActivatorUtilities takes services from the container but uses the Dialog instance as the
        // DialogService argument, so the export goes to the path in File.
        await ActivatorUtilities.CreateInstance<ImportExportViewModel>(sp, dialog).ExportCsvCommand.ExecuteAsync(null);

        var lines = File.ReadAllLines(dialog.File);
        // The header starts with the column name Titre, and 12.5 is written unquoted with a dot as
        // decimal separator.
        Assert.StartsWith("Titre,", lines[0]);
        Assert.StartsWith($"\"{type.Title}\",", lines[1]);
        Assert.Contains(",12.5,", lines[1]);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Backup_then_restore_after_confirmation_brings_back_the_collection(bool confirm)
    {
        var sp = Start();
        var collection = sp.GetRequiredService<ICollectionService>();
        // One item exists at backup time and a second is added afterwards, so the count after
        // restore shows whether the backup replaced the collection.
        await collection.AddAsync(new CollectionItem { PersonalNotes = "before" });
        var dialog = new Dialog { Yes = confirm };
        var vm = ActivatorUtilities.CreateInstance<ImportExportViewModel>(sp, dialog);
        Assert.Equal(L.T("IeNoBackup"), vm.LastBackupText);

        await vm.CreateBackupCommand.ExecuteAsync(null);
        // Exactly one zip must exist in the backup service's folder; it becomes the file the
        // Dialog hands to restore.
        dialog.File = Directory.GetFiles(((BackupService)sp.GetRequiredService<IBackupService>()).BackupDir, "*.zip").Single();
        await collection.AddAsync(new CollectionItem { PersonalNotes = "after" });
        // When ConfirmAsync returns false, restore must leave both items and no restart flag; when
        // it returns true, one item remains and RestartNeeded is set.
        await vm.RestoreCommand.ExecuteAsync(null);

        Assert.NotEqual(L.T("IeNoBackup"), vm.LastBackupText);
        Assert.Equal(confirm, vm.RestartNeeded);
        Assert.Equal(confirm ? 1 : 2, (await sp.GetRequiredService<ICollectionService>().GetAllAsync()).Count);
    }

    [Fact]
    public void Provenance_lists_the_catalogue_sources_and_image_credits()
    {
        var sp = Start();
        using var db = sp.GetRequiredService<CatalogDbContext>();

        var vm = sp.GetRequiredService<ProvenanceViewModel>();

        Assert.NotEmpty(vm.Sources);
        // Source names must equal the catalogue's source titles as a set, so both sides are sorted
        // before comparing.
        Assert.Equal(db.Sources.Select(s => s.Title).OrderBy(t => t), vm.Sources.Select(s => s.Name).OrderBy(t => t));
        // All reference images share a single credit line, whose name embeds the count of media
        // assets.
        var credit = Assert.Single(vm.ImageCredits);
        Assert.Equal("CC0 1.0", credit.License);
        Assert.Equal(L.F("ProvImageCount", "BanknoteDesk (image de substitution)", db.MediaAssets.Count()), credit.Name);
    }

    /// <summary>
    /// CallerFilePath supplies this source file's compile-time path, and the loop climbs parent
    /// folders until one holds BanknoteDesk.slnx.
    /// </summary>
    private static string Root([CallerFilePath] string file = "")
    {
        var dir = new DirectoryInfo(Path.GetDirectoryName(file)!);
        while (!File.Exists(Path.Combine(dir.FullName, "BanknoteDesk.slnx"))) dir = dir.Parent!;
        return dir.FullName;
    }
}
