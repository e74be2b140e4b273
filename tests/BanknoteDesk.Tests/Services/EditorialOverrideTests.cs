/*
 * Checks that user edits to catalogue types are stored as override rows in the user database and
 * laid over every read, while the catalogue database keeps the attested values. SaveAsync takes
 * the edited type, optional obverse and reverse image paths, and clear flags for each side. The
 * row is removed by ResetAsync, or when a save brings every field back to the catalogue value.
 */
using BanknoteDesk.Core;
using BanknoteDesk.Core.Catalogue;
using BanknoteDesk.Core.Entities;
using BanknoteDesk.Data;
using BanknoteDesk.Services.Catalogue;
using BanknoteDesk.Tests.TestSupport;
using Microsoft.EntityFrameworkCore;
using Xunit;
using static BanknoteDesk.Tests.TestSupport.TestDesk;

namespace BanknoteDesk.Tests.Services;

public sealed class EditorialOverrideTests : IDisposable
{
    private readonly TestDesk _d = new();
    private IEditorialOverrideService Ov => _d.Get<IEditorialOverrideService>();
    public void Dispose() => _d.Dispose();

    /// <summary>
    /// Loads through the catalogue service, so the result already includes any override.
    /// </summary>
    private async Task<BanknoteType> Load(Guid id) => (await _d.Get<ICatalogueService>().GetByIdAsync(id))!;

    [Fact]
    public async Task Saved_edits_overlay_every_read_and_leave_the_catalogue_alone()
    {
        var edited = await Load(F100);
        edited.Title = "100 francs Bonaparte (corrigé)";
        edited.WidthMm = 173;
        // Null image paths leave both sides untouched.
        await Ov.SaveAsync(edited, null, null);

        using (var user = _d.Get<UserDbContext>())
        {
            var row = await user.CatalogTypeOverrides.SingleAsync();
            // Only the differing fields are stored.
            Assert.Equal(("100 francs Bonaparte (corrigé)", 173, null), (row.Title, row.WidthMm, row.SeriesName));
        }
        using (var catalog = _d.Get<CatalogDbContext>())
            Assert.Equal("100 francs Bonaparte", (await catalog.BanknoteTypes.FindAsync(F100))!.Title);
        // The override shows up alike in GetByIdAsync, in page listings and in CoinTypeResolver.
        Assert.True(await Ov.HasOverrideAsync(F100));
        Assert.Equal(173, (await Load(F100)).WidthMm);
        Assert.Contains(await _d.Get<ICatalogueService>().GetPageAsync(0, 10), t => t.Title.EndsWith("(corrigé)"));
        Assert.Equal("100 francs Bonaparte (corrigé)", (await _d.Get<CoinTypeResolver>().GetAsync(F100))!.Title);

        // Reset removes the row, so the next read gives the catalogue title back.
        await Ov.ResetAsync(F100);
        Assert.False(await Ov.HasOverrideAsync(F100));
        Assert.Equal("100 francs Bonaparte", (await Load(F100)).Title);
    }

    [Fact]
    public async Task An_edit_back_to_the_attested_values_removes_the_row()
    {
        var t = await Load(F50);
        t.DenominationDisplay = "50 Francs"; // differs only in case: still an override
        await Ov.SaveAsync(t, null, null);
        Assert.True(await Ov.HasOverrideAsync(F50));
        t.DenominationDisplay = "50 francs";
        await Ov.SaveAsync(t, null, null);
        Assert.False(await Ov.HasOverrideAsync(F50));
        // Nothing differing: nothing is inserted.
        await Ov.SaveAsync(await Load(T100), " ", null);
        Assert.False(await Ov.HasOverrideAsync(T100));
    }

    [Fact]
    public async Task Images_replace_or_clear_a_side()
    {
        // Replacing the front and clearing the reverse leaves a single media entry.
        await Ov.SaveAsync(await Load(F100), "own-front.jpg", null, clearReverse: true);
        var media = (await Load(F100)).Media;
        var front = Assert.Single(media);
        Assert.Equal((BanknoteSide.Front, "own-front.jpg"), (front.Side, front.FilePath));

        // A new path wins over a clear request and resets the cleared flag.
        await Ov.SaveAsync(await Load(F100), null, "own-back.jpg", clearObverse: true, clearReverse: true);
        Assert.Equal(new[] { "own-back.jpg" }, (await Load(F100)).Media.Select(m => m.FilePath));
    }
}
