/*
 * Drives the collection screens' view models, and one editor view on the headless platform, over
 * services built with a temporary HOME. Each test fills the catalogue through AddType and the
 * collection through AddNote. Every notification is kept in _notes, so its last entry is the
 * message the latest step produced. Dialog accepts every confirmation and hands back a fixed save
 * path, so delete and PDF export run without a window. View models load asynchronously, and tests
 * wait with Until before reading them.
 */
using System.Security.Cryptography;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using BanknoteDesk.App.Bootstrap;
using BanknoteDesk.App.Services;
using BanknoteDesk.App.ViewModels;
using BanknoteDesk.App.Views;
using BanknoteDesk.Core;
using BanknoteDesk.Core.Collection;
using BanknoteDesk.Core.Entities;
using BanknoteDesk.Data;
using BanknoteDesk.Infrastructure;
using BanknoteDesk.Tests.Infrastructure;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;
using Xunit;

namespace BanknoteDesk.Tests.ScreensCollection;

/// <summary>The collection screens through their view models, over the services as the program builds them.</summary>
[Collection("HOME")]
public sealed class CollectionScreensTests : IDisposable
{
    private readonly string _home = Directory.CreateTempSubdirectory("bd-screens10-").FullName;
    private readonly string? _oldHome = Environment.GetEnvironmentVariable("HOME");
    private readonly IServiceProvider _sp;
    private readonly List<string> _notes = new();

    public CollectionScreensTests()
    {
        Environment.SetEnvironmentVariable("HOME", _home);
        _sp = ServiceConfiguration.Build();
        // The handler is attached right after the provider is built, before any view model exists
        // to raise a notification.
        _sp.GetRequiredService<NotificationService>().Notified += _notes.Add;
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", _oldHome);
        SqliteConnection.ClearAllPools();
    }

    /// <summary>
    /// Every confirmation is accepted, and a save dialog returns saveTo as the chosen path, or null
    /// when none was given.
    /// </summary>
    private sealed class Dialog(string? saveTo) : DialogService
    {
        public override Task<bool> ConfirmAsync(string title, string message) => Task.FromResult(true);
        public override Task<string?> SaveFileAsync(string suggestedName, string extension, string fileTypeLabel) => Task.FromResult(saveTo);
    }

    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 200 && !done(); i++) await Task.Delay(25);
        Assert.True(done());
    }

    private BanknoteType AddType(string title, string issuer, string denomination, string? material = null,
        BanknoteCategory category = BanknoteCategory.Unknown, params MediaAsset[] media)
    {
        // The type is saved to the catalogue database with its issuer, denomination, material,
        // category and media, and returned with the Id the tests pass on.
        var type = new BanknoteType { Title = title, Issuer = new Issuer { Name = issuer }, DenominationDisplay = denomination,
            Material = material, BanknoteCategory = category, Media = media.ToList() };
        using var catalog = _sp.GetRequiredService<CatalogDbContext>();
        catalog.BanknoteTypes.Add(type);
        catalog.SaveChanges();
        return type;
    }

    /// <summary>
    /// A year becomes a purchase date on a fixed day of that year, and a null type Id gives a free
    /// entry with no catalogue type.
    /// </summary>
    private Task<Guid> AddNote(Guid? typeId, CollectionStatus status = CollectionStatus.Collection, decimal? price = null, int? year = null) =>
        _sp.GetRequiredService<ICollectionService>().AddAsync(new CollectionItem { CatalogItemId = typeId, Status = status,
            PurchasePrice = price, PurchaseDate = year is { } y ? new DateTime(y, 5, 1) : null });

    [Fact]
    public async Task Note_from_a_type_with_a_cropped_photo_is_stored_shown_edited_exported_and_deleted()
    {
        var type = AddType("100 francs Bonaparte", "Banque de France", "100 francs", media: new MediaAsset { Side = BanknoteSide.Back, FilePath = "ref-back.jpg" });
        var photo = Pictures.Note(Path.Combine(_home, "photo.png"), SKColors.DarkBlue, SKColors.Orange);
        // The editor starts from the type with the photo as its front; the type's back picture
        // fills the reverse and is marked as a reference picture.
        var edit = CollectionCoinEditViewModel.Create(_sp, fromCoinTypeId: type.Id, initialObversePhotoPath: photo);
        await Until(() => edit.SelectedStorage != null);
        Assert.Equal(("Banque de France", "100 francs", photo, "ref-back.jpg", true), (edit.Authority, edit.Denomination, edit.ObverseImagePath, edit.ReverseImagePath, edit.ReverseIsReference));

        // Crop of the face being edited: the left half of the front; the reference back stays.
        edit.CropReverseCommand.Execute(null);
        // Asking to crop the reference reverse leaves the frame closed; only the user's own front
        // opens it.
        Assert.False(edit.CropVisible);
        edit.CropObverseCommand.Execute(null);
        // ApplyCrop takes fractions: x 0, y 0, width 0.5 and height 1 on the 400 × 200 photo give
        // 200 × 200, and the frame closes afterwards.
        edit.ApplyCrop(0, 0, 0.5, 1);
        Assert.False(edit.CropVisible);
        using (var cropped = Pictures.Read(edit.ObverseImagePath!)) Assert.Equal((200, 200), (cropped.Width, cropped.Height));
        Assert.Equal("ref-back.jpg", edit.ReverseImagePath);
        // The cropped file's bytes are kept to check that the save stores and hashes exactly them.
        var croppedBytes = File.ReadAllBytes(edit.ObverseImagePath!);
        // The spaces around the inventory number are trimmed, and it is stored as SerialNumber
        // "A123".
        edit.InventoryNumber = " A123 ";
        await edit.SaveCommand.ExecuteAsync(null);

        var collection = _sp.GetRequiredService<ICollectionService>();
        // A single media row is saved, on the front side; the reference back is not copied into
        // the note's own media.
        var saved = Assert.Single(await collection.GetAllAsync());
        var media = Assert.Single(saved.Media);
        Assert.Equal(("A123", BanknoteSide.Front), (saved.SerialNumber, media.Side));
        // The media path is relative to the images folder of the AppPaths under the temporary
        // HOME.
        Assert.Equal(croppedBytes, File.ReadAllBytes(Path.Combine(new AppPaths().ImagesDir, media.FilePath)));
        // Sha256 holds the lowercase hex SHA-256 of the stored bytes.
        Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(croppedBytes)), media.Sha256);
        Assert.IsType<CollectionViewModel>(_sp.GetRequiredService<NavigationService>().Current);
        // After saving, navigation returns to the collection list, and the last notification names
        // the inventory number.
        Assert.Equal(L.F("NotifyBanknoteSaved", "A123"), _notes.Last());

        var pdf = Path.Combine(_home, "sheet.pdf");
        // ActivatorUtilities fills the remaining constructor arguments from the provider, while
        // the note Id and the Dialog answering with the PDF path are passed directly.
        var sheet = ActivatorUtilities.CreateInstance<CollectionCoinDetailViewModel>(_sp, saved.Id, new Dialog(pdf));
        await Until(() => sheet.Inventory == "A123");
        // The sheet shows the type's title, the note's own front and the type's back.
        Assert.Equal(("100 francs Bonaparte", "A123", media.FilePath, "ref-back.jpg"), (sheet.Title, sheet.Inventory, sheet.ObverseImagePath, sheet.ReverseImagePath));
        await sheet.ExportPdfCommand.ExecuteAsync(null);
        // A PDF file begins with the %PDF header.
        Assert.StartsWith("%PDF", File.ReadAllText(pdf));

        var again = CollectionCoinEditViewModel.Create(_sp, saved.Id);
        // Waiting on both IsEdit and a storage choice makes sure the existing note has loaded
        // before fields change.
        await Until(() => again.IsEdit && again.SelectedStorage != null);
        again.IsForSale = true;
        // "12,50" must be read as 12.50. After saving, the status is ForSale and the note keeps
        // its one picture.
        again.EstimatedValueText = "12,50";
        await again.SaveCommand.ExecuteAsync(null);
        var updated = (await collection.GetByIdAsync(saved.Id))!;
        Assert.Equal((CollectionStatus.ForSale, 12.50m, 1), (updated.Status, updated.EstimatedValue, updated.Media.Count));

        // The sheet's delete passes through Dialog's confirmation, which accepts.
        await sheet.DeleteCommand.ExecuteAsync(null);
        Assert.Empty(await collection.GetAllAsync());
    }

    /// <summary>The frame dragged over the shown picture is applied as parts of the picture.</summary>
    [Fact]
    public async Task Editor_whose_note_failed_to_load_does_not_save_over_it()
    {
        // The note refers to a type Id that exists in no catalogue.
        var id = await _sp.GetRequiredService<ICollectionService>().AddAsync(new CollectionItem { CatalogItemId = Guid.NewGuid(), SerialNumber = "A.1" });
        // A broken catalogue file: the note cannot be read with its type.
        SqliteConnection.ClearAllPools();
        // Pools are cleared first so no open connection holds the old file, then the catalogue
        // file is overwritten with text.
        File.WriteAllText(_sp.GetRequiredService<AppPaths>().CatalogDatabase, "not a database");
        var edit = CollectionCoinEditViewModel.Create(_sp, id);

        // Saving fails with a SQLite error, and the stored serial number is unchanged afterwards.
        await Assert.ThrowsAnyAsync<SqliteException>(() => edit.SaveCommand.ExecuteAsync(null));
        using var user = _sp.GetRequiredService<UserDbContext>();
        Assert.Equal("A.1", user.CollectionItems.Single(c => c.Id == id).SerialNumber);
    }

    [AvaloniaFact]
    public async Task Crop_frame_dragged_over_the_picture_crops_that_part()
    {
        var photo = Pictures.Note(Path.Combine(_home, "photo.png"), SKColors.DarkBlue, SKColors.Orange);
        var edit = CollectionCoinEditViewModel.Create(_sp, initialObversePhotoPath: photo);
        // A fixed 1200 × 800 window gives the crop image real bounds for the mouse to aim at.
        var window = new Window { Width = 1200, Height = 800, Content = new CollectionCoinEditView { DataContext = edit } };
        window.Show();
        await Until(() => edit.SelectedStorage != null);
        edit.CropObverseCommand.Execute(null);
        window.UpdateLayout();

        // The image's top-left corner in window coordinates and its laid-out size turn fractions
        // of the shown picture into mouse positions.
        var image = window.GetVisualDescendants().OfType<Image>().Single(i => i.Name == "CropImage");
        var (origin, size) = (image.TranslatePoint(default, window)!.Value, image.Bounds.Size);
        // Worked drag on the 400 × 200 photo: press at 75% across and half way down, then release
        // at 25% across, 50 px above the top. The frame spans 25% to 75% across and runs from the
        // top, where it is clamped, to half way down, giving 200 × 100.
        window.MouseDown(origin + new Point(size.Width * 0.75, size.Height / 2), MouseButton.Left);
        window.MouseMove(origin + new Point(size.Width / 4, -50));
        window.MouseUp(origin + new Point(size.Width / 4, -50), MouseButton.Left);
        // Single throws if the localized label is missing or shared, so the apply button must be
        // the only one with that text.
        window.GetVisualDescendants().OfType<Button>().Single(b => Equals(b.Content, L.T("CceApplyCrop")))
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        // From 400 × 200, dragged up and left past the top: the middle half of the upper half.
        using var cropped = Pictures.Read(edit.ObverseImagePath!);
        Assert.Equal((200, 100), (cropped.Width, cropped.Height));
    }

    [Fact]
    public async Task Tray_takes_two_notes_from_the_picker_and_gives_one_back()
    {
        var type = AddType("50 francs Henri IV", "Banque de France", "50 francs");
        // One note from a type and one free entry, so the picker starts with two unassigned notes.
        await AddNote(type.Id);
        await AddNote(null);
        var trays = _sp.GetRequiredService<TraysViewModel>();
        trays.NewTrayName = "Boîte 1";
        await trays.CreateTrayCommand.ExecuteAsync(null);
        // Creating the tray selects it and shows one empty slot.
        Assert.True(trays.HasSelection);
        Assert.True(Assert.Single(trays.Slots).IsEmpty);

        trays.SlotClicked(trays.Slots[0]);
        Assert.True(trays.ShowPicker);
        // Each pick takes the first unassigned note; the list shrinks, so the second call takes
        // the other note.
        await trays.PickCoinAsync(trays.Unassigned[0]);
        await trays.PickCoinAsync(trays.Unassigned[0]);
        // After two picks the tray shows the two filled slots followed by one new empty slot.
        Assert.Equal(new[] { false, false, true }, trays.Slots.Select(s => s.IsEmpty));
        Assert.Empty(trays.Unassigned);

        // Removing from the first slot returns its note to the unassigned list and drops a slot,
        // leaving two.
        await trays.RemoveFromTrayAsync(trays.Slots[0]);
        Assert.Equal(2, trays.Slots.Count);
        Assert.Single(trays.Unassigned);
        // The tray's count text is formatted with the number of notes left, one.
        Assert.Equal(L.F("TrBanknoteCount", 1), Assert.Single(trays.Trays).CountText);

        // A blank name is refused with a message; the tray keeps its name.
        trays.EditTrayName = "  ";
        // The two spaces count as a blank name.
        await trays.RenameTrayCommand.ExecuteAsync(null);
        Assert.Equal((L.T("NotifyTrayNameEmpty"), "Boîte 1"), (_notes.Last(), trays.Trays[0].Name));
    }

    [Fact]
    public async Task Statistics_sum_and_rank_the_seeded_collection()
    {
        // Two catalogue types with the same material and different categories; the fourth note has
        // no type.
        var bdf = AddType("100 francs", "Banque de France", "100 francs", "Papier", BanknoteCategory.BanqueDeFrance);
        var tresor = AddType("Bon", "Trésor", "50 francs", "Papier", BanknoteCategory.Tresor);
        await AddNote(bdf.Id, price: 100, year: 2023);
        await AddNote(bdf.Id, price: 50, year: 2024);
        await AddNote(tresor.Id, price: 150, year: 2024);
        await AddNote(null);

        var stats = _sp.GetRequiredService<StatisticsViewModel>();
        // Two purchase years are expected, so seeing two bars means the statistics have finished
        // loading.
        await Until(() => stats.ExpensesByYear.Count == 2);

        // Worked totals: four notes, and purchases of 100 + 50 + 150 = 300 €. There are two
        // authorities, since the free note has none.
        Assert.Equal(("4", "300 €", "2", false), (stats.CollectionCount, stats.PurchaseTotal, stats.AuthorityCount, stats.IsEmpty));
        // The first authority has two notes and, as the largest group, is drawn at 100%.
        Assert.Equal(new StatBar("Banque de France", "2", 100), stats.TopAuthorities[0]);
        Assert.Equal(new StatBar("100 francs", "2", 100), stats.ByDenomination[0]);
        // Only the three typed notes have a material, all the same one, so ByMetal has one bar
        // with 3.
        Assert.Equal("3", Assert.Single(stats.ByMetal).Value);
        // Spending is 100 in the first year and 50 + 150 = 200 in the second; bars are scaled to
        // the largest, so 50% and 100%.
        Assert.Equal(new[] { ("2023", 50.0), ("2024", 100.0) }, stats.ExpensesByYear.Select(b => (b.Label, b.Percent)));
        // Periods hold 2, 1 and 1 of the four notes, and their percentages add up to 100.
        Assert.Equal(new[] { 2, 1, 1 }, stats.ByPeriod.Select(p => p.Count));
        Assert.Equal(100, stats.ByPeriod.Sum(p => p.Percent));
    }

    [Fact]
    public async Task Exchanges_list_only_the_notes_for_sale_and_open_their_sheet()
    {
        // Three notes: one in the collection, one for sale with its own issuer and denomination,
        // and one sold; only the note for sale is listed.
        await AddNote(null);
        var forSale = await _sp.GetRequiredService<ICollectionService>().AddAsync(
            new CollectionItem { Status = CollectionStatus.ForSale, Authority = "Banque de l'Algérie", Denomination = "5 francs" });
        await AddNote(null, CollectionStatus.Sold);

        var exchanges = _sp.GetRequiredService<ExchangesViewModel>();
        await Until(() => exchanges.Items.Count > 0);

        Assert.Equal(forSale, Assert.Single(exchanges.Items).Id);
        exchanges.OpenCommand.Execute(exchanges.Items[0]);
        // A free entry's sheet shows its own identification.
        var sheet = Assert.IsType<CollectionCoinDetailViewModel>(_sp.GetRequiredService<NavigationService>().Current);
        // The sheet shows "—" until the note has loaded; waiting for a change ensures the free
        // entry's own fields are in place.
        await Until(() => sheet.Denomination != "—");
        Assert.Equal(("Banque de l'Algérie", "5 francs"), (sheet.Authority, sheet.Denomination));
    }
}
