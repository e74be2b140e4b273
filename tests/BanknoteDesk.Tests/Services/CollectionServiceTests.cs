/*
 * Checks the collection, wishlist, tray and CSV export services over TestDesk's catalogue, each
 * test on its own TestDesk that is disposed after it. Items come from _d.AddItemAsync, given a
 * catalogue type id or null for an entry not linked to the catalogue. Unknown ids are passed
 * throughout to show that updates, deletes and image calls on them change nothing.
 */
using System.Text;
using BanknoteDesk.Core;
using BanknoteDesk.Core.Catalogue;
using BanknoteDesk.Core.Collection;
using BanknoteDesk.Core.Entities;
using BanknoteDesk.Core.Export;
using BanknoteDesk.Core.Images;
using BanknoteDesk.Core.Trays;
using BanknoteDesk.Tests.TestSupport;
using Xunit;
using static BanknoteDesk.Tests.TestSupport.TestDesk;

namespace BanknoteDesk.Tests.Services;

public sealed class CollectionServiceTests : IDisposable
{
    private readonly TestDesk _d = new();
    private ICollectionService Svc => _d.Get<ICollectionService>();
    public void Dispose() => _d.Dispose();

    [Fact]
    public async Task Added_item_reads_back_with_its_catalogue_note()
    {
        var id = await _d.AddItemAsync(F100);
        var item = (await Svc.GetByIdAsync(id))!;
        // A new item's creation and update times are equal, and its catalogue type is loaded
        // together with its issuer.
        Assert.Equal(item.CreatedAt, item.UpdatedAt);
        Assert.Equal("Banque de France", item.CatalogType!.Issuer!.Name);
        Assert.Null(await Svc.GetByIdAsync(Guid.NewGuid()));
    }

    [Fact]
    public async Task Update_copies_fields_and_keeps_the_creation_time()
    {
        var id = await _d.AddItemAsync(null);
        var created = (await Svc.GetByIdAsync(id))!.CreatedAt;
        // UpdateAsync takes a detached item carrying the existing id. Its default CreatedAt is not
        // copied; the stored creation time is kept.
        await Svc.UpdateAsync(new CollectionItem { Id = id, CatalogItemId = F50, GradeCode = "TTB", Authority = "BdF", Status = CollectionStatus.ForSale });
        await Svc.UpdateAsync(new CollectionItem()); // unknown id: ignored
        var item = (await Svc.GetByIdAsync(id))!;
        Assert.Equal(("TTB", "BdF", created, F50), (item.GradeCode, item.Authority, item.CreatedAt, item.CatalogType!.Id));
        Assert.True(item.UpdatedAt > created);
        // Setting Status to ForSale is enough for GetForSaleAsync to return the item.
        Assert.Equal(new[] { id }, (await Svc.GetForSaleAsync()).Select(i => i.Id));
    }

    [Fact]
    public async Task Images_are_numbered_in_order_and_removed_by_media_id()
    {
        var id = await _d.AddItemAsync(F100);
        await Svc.AddImageAsync(id, BanknoteSide.Front, new StoredImage("a.jpg", "1"));
        await Svc.AddImageAsync(id, BanknoteSide.Back, new StoredImage("b.jpg", "2"));
        // An image for an unknown item is attached nowhere, so the item still has exactly two.
        await Svc.AddImageAsync(Guid.NewGuid(), BanknoteSide.Back, new StoredImage("x.jpg", "3"));
        var media = (await Svc.GetByIdAsync(id))!.Media.OrderBy(m => m.SortOrder).ToList();
        // SortOrder starts at 0 and grows by one per added image, whatever the side.
        Assert.Equal(new[] { ("a.jpg", 0), ("b.jpg", 1) }, media.Select(m => (m.FilePath, m.SortOrder)));
        // Removal goes by the media row's own id, not by the item id.
        await Svc.RemoveImageAsync(media[0].Id);
        Assert.Equal("b.jpg", Assert.Single((await Svc.GetByIdAsync(id))!.Media).FilePath);
    }

    [Fact]
    public async Task Delete_removes_the_item_with_its_images()
    {
        var keep = await _d.AddItemAsync(F50);
        var id = await _d.AddItemAsync(F100);
        await Svc.AddImageAsync(id, BanknoteSide.Front, new StoredImage("a.jpg", "1"));
        await Svc.DeleteAsync(id);
        await Svc.DeleteAsync(Guid.NewGuid());
        // Deleting the item with an image, and then an unknown id, leaves only the other item.
        Assert.Equal(new[] { keep }, (await Svc.GetAllAsync()).Select(i => i.Id));
    }

    [Fact]
    public async Task Wishlist_keeps_one_flag_per_note()
    {
        var w = _d.Get<IWishlistService>();
        var gone = Guid.NewGuid();
        // Flagging F100 twice gives one row, and the unknown id is still stored, so the total is 3
        // (F100, IT1 and the unknown id). Unsetting CH10, which was never wanted, changes nothing.
        foreach (var id in new[] { F100, F100, IT1, gone }) await w.SetWantedAsync(id, true);
        await w.SetWantedAsync(CH10, false);
        Assert.Equal(3, (await w.GetWantedIdsAsync()).Count);
        // A wanted id missing from the catalogue is dropped; notes come by denomination.
        Assert.Equal(new[] { IT1, F100 }, (await w.GetWantedAsync()).Select(t => t.Id));
        // Unsetting removes only that note's flag.
        await w.SetWantedAsync(F100, false);
        Assert.False(await w.IsWantedAsync(F100));
        Assert.True(await w.IsWantedAsync(IT1));
    }

    [Fact]
    public async Task Trays_hold_items_and_release_them_when_deleted()
    {
        var trays = _d.Get<ITrayService>();
        var a = await _d.AddItemAsync(F100);
        var b = await _d.AddItemAsync(F50);
        // Names are trimmed, and a blank name is replaced by the localised default name.
        var tray = await trays.CreateAsync("  Classeur 1 ", "rouge");
        var unnamed = await trays.CreateAsync(" ", null);
        await trays.AssignAsync(a, tray);
        await trays.AssignAsync(b, tray);
        // Unassigning b puts it back in the unassigned list while a stays in the tray.
        await trays.UnassignAsync(b);
        Assert.Equal(new[] { a }, (await trays.GetItemsAsync(tray)).Select(i => i.Id));
        Assert.Equal(new[] { b }, (await trays.GetUnassignedAsync()).Select(i => i.Id));

        // A blank name keeps the old one; a blank description clears it.
        await trays.RenameAsync(tray, "", " ");
        // The blank description " " is stored as null, and the empty name leaves "Classeur 1" as
        // it was.
        var all = (await trays.GetAllAsync()).ToDictionary(t => t.Id);
        Assert.Equal(("Classeur 1", null, 1), (all[tray].Name, all[tray].Description, all[tray].Items.Count));
        Assert.Equal(DeskSuite.Localization.Localizer.Current["TrNewLocation"], all[unnamed].Name);

        // Deleting a tray keeps its items, now unassigned, so both a and b are counted there.
        await trays.DeleteAsync(tray);
        Assert.Equal(new[] { unnamed }, (await trays.GetAllAsync()).Select(t => t.Id));
        Assert.Equal(2, (await trays.GetUnassignedAsync()).Count);
    }

    [Fact]
    public async Task Csv_export_is_quoted_utf8_with_bom()
    {
        // The notes hold quotes, a comma and a non-ASCII letter, to exercise quoting and UTF-8.
        await Svc.AddAsync(new CollectionItem { CatalogItemId = F100, PersonalNotes = "dit \"le Bonaparte\", plié", PurchasePrice = 12.5m, IsFavorite = true });
        var path = Path.Combine(_d.Folder, "export.csv");
        await _d.Get<IExportService>().ExportCollectionCsvAsync(path);
        var bytes = await File.ReadAllBytesAsync(path);
        // The file must start with the UTF-8 byte order mark EF BB BF; the rest is decoded after
        // skipping those three bytes.
        Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes[..3]);
        // Lines are split on Environment.NewLine, so the exporter must write the platform's line
        // ending.
        var lines = Encoding.UTF8.GetString(bytes[3..]).Split(Environment.NewLine);
        Assert.StartsWith("Titre,Denomination,Emetteur,Categorie,", lines[0]);
        // Text fields are quoted with inner quotes doubled, empty fields stay empty, numbers are
        // unquoted with a dot, and IsFavorite true is written as oui.
        Assert.Equal("\"100 francs Bonaparte\",\"100 francs\",\"Banque de France\",\"BanqueDeFrance\",,,,,1,12.5,,,,,oui,\"dit \"\"le Bonaparte\"\", plié\"", lines[1]);
    }
}
