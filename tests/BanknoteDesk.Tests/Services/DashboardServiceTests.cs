/*
 * Checks the dashboard statistics, featured-note and ticker services. SeedItems builds one item
 * per status, one with its own photo, and one free entry with no catalogue type. The statistics
 * count kept and sold items, while the ticker counts kept and duplicate items as owning a type.
 * The empty-collection test shows the fallback to catalogue-wide figures and how the date text is
 * built from blank start or end dates.
 */
using BanknoteDesk.Core;
using BanknoteDesk.Core.Collection;
using BanknoteDesk.Core.Dashboard;
using BanknoteDesk.Core.Images;
using BanknoteDesk.Data;
using BanknoteDesk.Tests.TestSupport;
using Xunit;
using static BanknoteDesk.Tests.TestSupport.TestDesk;

namespace BanknoteDesk.Tests.Services;

public sealed class DashboardServiceTests : IDisposable
{
    private readonly TestDesk _d = new();
    public void Dispose() => _d.Dispose();

    /// <summary>F100 kept, CH10 sold (with own photo), F50 for sale, IT1 duplicate, one free entry.</summary>
    private async Task<(Guid f100, Guid ch10, Guid free)> SeedItems()
    {
        var f100 = await _d.AddItemAsync(F100, CollectionStatus.Collection, 120);
        var ch10 = await _d.AddItemAsync(CH10, CollectionStatus.Sold, 30);
        await _d.Get<ICollectionService>().AddImageAsync(ch10, BanknoteSide.Front, new StoredImage("own.jpg", "1"));
        await _d.AddItemAsync(F50, CollectionStatus.ForSale, 999);
        await _d.AddItemAsync(IT1, CollectionStatus.Duplicate, 999);
        var free = await _d.AddItemAsync(null, CollectionStatus.Collection, 5);
        return (f100, ch10, free);
    }

    [Fact]
    public async Task Stats_count_kept_and_sold_items_against_the_catalogue()
    {
        var (f100, ch10, free) = await SeedItems();
        var s = await _d.Get<IDashboardService>().GetStatsAsync();

        // F100, CH10 and the free entry make 3 items, and their values give 120 + 30 + 5 = 155.
        // The 999 values of the for-sale and duplicate items are left out.
        Assert.Equal((3, 155m, 2, 2, 2), (s.CollectionCount, s.EstimatedValueTotal, s.AuthorityCount, s.MintCount, s.CountryCount));
        // "1997-2016" reads as 1997; the free entry has no year.
        Assert.Equal((1959, 1997), (s.PeriodFrom!.Value, s.PeriodTo!.Value));
        // F100 and CH10 are 2 of the 5 catalogue types, which gives 40.0 percent.
        Assert.Equal((40.0, 5, false), (s.CataloguePercent, s.CatalogueTypeCount, s.BasedOnCatalogue));
        Assert.Equal(new LabeledCount("Banque de France", 2), s.TopAuthorities[0]);
        Assert.Equal(4, s.TopAuthorities.Count);
        // Catalogue slices are shares of the five types: 2 of 5 = 40.0 and 1 of 5 = 20.0. The
        // collection slice is 1 of the 3 counted items, rounded to 33.3.
        Assert.Contains(new PeriodSlice("Banque de France", 2, 40.0, "#2C7FDC"), s.PeriodDistribution);
        Assert.Contains(new PeriodSlice("Trésor", 1, 20.0, "#86BB78"), s.PeriodDistribution);
        Assert.Contains(new PeriodSlice("Autre", 1, 33.3, "#C7CDD6"), s.PeriodDistributionCollection);

        // Newest first; own photo, else the catalogue front, else nothing.
        Assert.Equal(new[] { (free, (string?)null), (ch10, "own.jpg"), (f100, "f100-front.jpg") },
            s.RecentAcquisitions.Select(r => (r.CollectionCoinId, r.ThumbnailPath)));
        // The oldest recent acquisition, F100, carries its issue start year and country.
        Assert.Equal((1959, "France"), (s.RecentAcquisitions[2].DateFrom, s.RecentAcquisitions[2].Country));

        var f = s.Featured!;
        // F100 is the featured note; its dates are joined with an en dash and its size is shown as
        // width × height in mm.
        Assert.Equal((F100, "f100-front.jpg", "f100-back.jpg", "1959 – 1964", "172 × 92 mm"),
            (f.Id, f.ObverseImagePath, f.ReverseImagePath, f.DateText, f.DimensionsText));
        Assert.Equal(("100 francs — Banque de France — 1959 – 1964", "France", "F.37"), (f.Subtitle, f.Country, f.Reference));
    }

    [Fact]
    public async Task Empty_collection_falls_back_to_the_catalogue()
    {
        // With no items, every figure falls back to the catalogue. The collection distribution is
        // empty while the catalogue one is not.
        var s = await _d.Get<IDashboardService>().GetStatsAsync();
        Assert.True(s.BasedOnCatalogue);
        Assert.Equal((0, (int?)null, 0.0), (s.CollectionCount, s.PeriodFrom, s.CataloguePercent));
        Assert.Empty(s.PeriodDistributionCollection);
        Assert.NotEmpty(s.PeriodDistribution);
        // An unknown id gives null.
        Assert.Null(await _d.Get<IDashboardService>().GetFeaturedAsync(Guid.NewGuid()));
        // A note without pictures: no images, date from its start alone.
        var t = (await _d.Get<IDashboardService>().GetFeaturedAsync(T100))!;
        Assert.Equal(((string?)null, "1871", (string?)null), (t.ObverseImagePath, t.DateText, t.DimensionsText));
        // A blank start: the end date stands alone.
        using (var db = _d.Get<CatalogDbContext>())
        {
            var t100 = db.BanknoteTypes.Find(T100)!;
            (t100.IssueStartDate, t100.IssueEndDate) = ("", "1875");
            db.SaveChanges();
        }
        Assert.Equal("1875", (await _d.Get<IDashboardService>().GetFeaturedAsync(T100))!.DateText);
    }

    [Fact]
    public async Task Ticker_reports_progress_and_catalogue_facts()
    {
        await SeedItems();
        var t = await _d.Get<ITickerInsightsService>().GetAsync();
        // Kept and duplicate items own a type (F100, IT1); sold and for-sale ones do not.
        Assert.Equal((5, 2), (t.CatalogueTypes, t.OwnedTypes));
        // Each GroupProgress pairs owned and total types; France owns one of its three.
        Assert.Equal(new[] { new GroupProgress("Italie", 1, 1), new GroupProgress("France", 1, 3) }, t.Countries);
        Assert.Equal(new[] { new GroupProgress("Bonaparte", 1, 2) }, t.Series);
        // The only unowned pictured note.
        Assert.Equal(CH10, t.Featured!.Id);
        // T100 is the oldest at 1871, F100 the largest at 172 × 92 mm, and F100 has the most
        // variants, with 2.
        Assert.Equal((T100, 1871), (t.Oldest!.Type.Id, t.Oldest.Year));
        Assert.Equal((F100, 172, 92), (t.Largest!.Type.Id, t.Largest.WidthMm, t.Largest.HeightMm));
        Assert.Equal((F100, 2), (t.MostVariants!.Type.Id, t.MostVariants.Variants));
    }
}
