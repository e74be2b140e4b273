/*
 * Checks the catalogue service against the catalogue TestDesk provides, five types in all, whose
 * ids IT1, CH10, F50, F100 and T100 are imported statically. Each test gets its own TestDesk,
 * disposed afterwards, and Svc calls _d.Get on each access. The tests cover counting and paging
 * under filters, country facets, the lists behind the filter boxes, related types, updates, type
 * images and deletion.
 */
using BanknoteDesk.Core;
using BanknoteDesk.Core.Catalogue;
using BanknoteDesk.Core.Entities;
using BanknoteDesk.Core.Images;
using BanknoteDesk.Data;
using BanknoteDesk.Tests.TestSupport;
using Microsoft.EntityFrameworkCore;
using Xunit;
using static BanknoteDesk.Tests.TestSupport.TestDesk;

namespace BanknoteDesk.Tests.Services;

public sealed class CatalogueServiceTests : IDisposable
{
    private readonly TestDesk _d = new();
    private ICatalogueService Svc => _d.Get<ICatalogueService>();
    public void Dispose() => _d.Dispose();

    [Fact]
    public async Task Count_and_pages_follow_denomination_then_title()
    {
        // A blank country and an attribute with an empty value are treated as absent, not as a
        // match on blank, so all five types still count.
        Assert.Equal(5, await Svc.CountAsync());
        // Blank fields filter nothing.
        Assert.Equal(5, await Svc.CountAsync(new CatalogueFilter(Country: " ", Attributes: new Dictionary<string, string> { ["signature"] = "" })));
        var all = await Svc.GetPageAsync(0, 10);
        Assert.Equal(new[] { IT1, CH10, F50, F100, T100 }, all.Select(t => t.Id));
        Assert.NotNull(all[3].Issuer);
        // The first argument is an offset, not a page number. Skipping 3 and taking 2 returns the
        // entries at positions 3 and 4 of the full order above.
        Assert.Equal(new[] { F100, T100 }, (await Svc.GetPageAsync(3, 2)).Select(t => t.Id));
    }

    [Theory]
    [InlineData("category", "Tresor", 1)]
    [InlineData("rarity", "Rare", 2)]
    [InlineData("denomination", "100 francs", 2)]
    [InlineData("country", "France", 3)]
    [InlineData("issuer", "Banque de France", 2)]
    [InlineData("period", "Billets petit format (depuis 1929)", 2)]
    [InlineData("signature", "Gargam", 2)]
    [InlineData("signature+couleur", "Gargam+bleu", 1)]
    [InlineData("signature", "gargam", 0)]
    public async Task Filters_narrow_count_and_page_alike(string kind, string value, int expected)
    {
        // The default arm pairs '+'-separated keys with values. For example, "signature+couleur"
        // with "Gargam+bleu" gives {signature: Gargam, couleur: bleu}, and both pairs must match,
        // giving 1 result against 2 for the signature alone. The lowercase "gargam" row expects 0,
        // so attribute values match case-sensitively.
        var f = kind switch
        {
            "category" => new CatalogueFilter(Category: Enum.Parse<BanknoteCategory>(value)),
            "rarity" => new CatalogueFilter(Rarity: Enum.Parse<RarityLevel>(value)),
            "denomination" => new CatalogueFilter(Denomination: value),
            "country" => new CatalogueFilter(Country: value),
            "issuer" => new CatalogueFilter(Issuer: value),
            "period" => new CatalogueFilter(Period: value),
            _ => new CatalogueFilter(Attributes: kind.Split('+').Zip(value.Split('+')).ToDictionary(p => p.First, p => p.Second)),
        };
        // Count and page must agree, so both apply the same filter.
        Assert.Equal(expected, await Svc.CountAsync(f));
        Assert.Equal(expected, (await Svc.GetPageAsync(0, 10, f)).Count);
    }

    [Fact]
    public async Task Country_facets_ignore_the_country_filter_and_list_active_countries_only()
    {
        // Italie has a matching note but is inactive.
        var facets = await Svc.GetCountryFacetsAsync(new CatalogueFilter(Category: BanknoteCategory.NationalIssue, Country: "France"));
        Assert.Equal(new[] { ("Suisse", 1), ("Espagne", 0), ("France", 0) }, facets.Select(f => (f.Value, f.Count)));
    }

    [Fact]
    public async Task Lists_for_the_filter_boxes()
    {
        // Denominations are sorted as plain strings, so "100 francs" comes before "50 francs".
        Assert.Equal(new[] { "1 lira", "10 francs", "100 francs", "50 francs" }, await Svc.GetDenominationsAsync());
        Assert.Equal("Billets grand format (avant 1929)", (await Svc.GetPeriodsAsync())[0]);
        // France gets both filterable keys, while an unknown country still gets couleur.
        Assert.Equal(new[] { "couleur", "signature" }, (await Svc.GetFilterableAttributeDefinitionsAsync("France")).Select(d => d.Key));
        Assert.Equal(new[] { "couleur" }, (await Svc.GetFilterableAttributeDefinitionsAsync("Nowhere")).Select(d => d.Key));
        Assert.Equal(new[] { "bleu", "jaune" }, await Svc.GetAttributeValuesAsync("couleur"));
    }

    [Theory]
    [InlineData("Banque de France", "100 francs Bonaparte", 2)] // a named issuer wins over the category
    [InlineData(null, "10 francs Le Corbusier|1 lira", 2)]        // else the category, pictured notes first
    public async Task Related_types_exclude_the_note_and_share_the_group_rule(string? issuer, string titles, int group)
    {
        // F50 itself is never among its related types; the group count is checked with the same
        // category and issuer.
        var related = await Svc.GetRelatedTypesAsync(F50, BanknoteCategory.NationalIssue, issuer);
        Assert.Equal(titles, string.Join("|", related.Select(t => t.Title)));
        Assert.Equal(group, await Svc.CountGroupAsync(BanknoteCategory.NationalIssue, issuer));
    }

    [Fact]
    public async Task Update_copies_the_fields_and_ignores_unknown_ids()
    {
        var t = (await Svc.GetByIdAsync(F50))!;
        Assert.Single(t.Variants);
        t.Title = "50 francs Henri IV (révisé)";
        // Clearing Variants on the loaded object is not carried through: after the update and a
        // reload, the one variant is still there.
        t.Variants.Clear();
        await Svc.UpdateTypeAsync(t);
        // A new entity with no stored id matches nothing and must be ignored without error.
        await Svc.UpdateTypeAsync(new BanknoteType { Title = "ghost" });
        var again = (await Svc.GetByIdAsync(F50))!;
        Assert.Equal("50 francs Henri IV (révisé)", again.Title);
        Assert.Single(again.Variants);
        // The update stamps UpdatedAt later than the creation time.
        Assert.True(again.UpdatedAt > t.CreatedAt);
        Assert.Null(await Svc.GetByIdAsync(Guid.NewGuid()));
    }

    [Fact]
    public async Task Type_image_replaces_the_side_and_is_not_published()
    {
        // The new front replaces the existing front media, so the count stays at 2, and the new
        // row has publication turned off.
        await Svc.SetTypeImageAsync(F100, BanknoteSide.Front, new StoredImage("mine.jpg", "abc"));
        var media = (await Svc.GetByIdAsync(F100))!.Media;
        Assert.Equal(2, media.Count);
        var front = Assert.Single(media, m => m.Side == BanknoteSide.Front);
        Assert.Equal(("mine.jpg", false), (front.FilePath, front.PublicationAllowed));
    }

    [Fact]
    public async Task Delete_removes_the_note_and_its_dependent_rows()
    {
        await Svc.DeleteTypeAsync(F100);
        // Deleting an unknown id does nothing. The count drops only from 5 to 4, and no media row
        // still points at F100.
        await Svc.DeleteTypeAsync(Guid.NewGuid());
        Assert.Equal(4, await Svc.CountAsync());
        using var db = _d.Get<CatalogDbContext>();
        Assert.False(await db.MediaAssets.AnyAsync(m => m.BanknoteTypeId == F100));
    }
}
