using BanknoteDesk.Core;
using BanknoteDesk.Core.Search;
using BanknoteDesk.Services.Search;
using BanknoteDesk.Tests.TestSupport;
using Xunit;
using static BanknoteDesk.Tests.TestSupport.TestDesk;

namespace BanknoteDesk.Tests.Services;

[Collection(EnglishCollection.Name)]
public sealed class SearchServiceTests : IDisposable
{
    private readonly TestDesk _d = new();
    public void Dispose() => _d.Dispose();

    private async Task<Guid[]> Search(string q, int limit = 50, int offset = 0)
        => (await _d.Get<ISearchService>().SearchBanknoteTypesAsync(q, limit, offset)).Select(t => t.Id).ToArray();

    [Fact]
    public async Task Hits_come_back_in_rank_order()
    {
        // F100 names Bonaparte in title, series and subject; F50 only in its series.
        Assert.Equal(new[] { F100, F50 }, await Search("Bonaparte"));
    }

    [Theory]
    [InlineData("tresor", "1")]        // accents folded
    [InlineData("Bon", "1,2,3")]       // prefix terms
    [InlineData("bon tré", "1")]       // every term required
    [InlineData("gargam", "2,3")]      // searchable attribute
    [InlineData("jaune", "")]          // attribute not searchable
    [InlineData("switzerland", "4")]   // English country name is indexed
    [InlineData(" '-! ", "")]          // nothing searchable left
    public async Task Terms_match_the_index(string q, string ids)
        => Assert.Equal(ids, string.Join(",", (await Search(q)).Select(g => int.Parse(g.ToString()[^4..])).Order()));

    [Theory]
    [InlineData("l'Orang-Outan", "\"l\"* \"orang\"* \"outan\"*")]
    [InlineData("Éléphant  2", "\"elephant\"* \"2\"*")]
    [InlineData(" ?! ", null)]
    public void Query_builder_makes_required_prefix_terms(string q, string? fts)
        => Assert.Equal(fts, FtsQueryBuilder.Build(q));

    [Fact]
    public async Task English_fallback_fills_the_first_page_after_fts_hits()
    {
        try
        {
            Assert.Empty(await Search("swiss"));
            Assert.Equal(new[] { CH10 }, await Search("national"));
            CatalogTerms.IsEnglishProvider = () => true;
            // "Swiss National Bank" is only the English label of the issuer.
            Assert.Equal(new[] { CH10 }, await Search("swiss"));
            // CH10 is an FTS hit (nationale); IT1 joins by its English category label, after it
            // although it sorts first by denomination.
            Assert.Equal(new[] { CH10, IT1 }, await Search("national"));
            Assert.Equal(new[] { CH10 }, await Search("national", limit: 1));
            Assert.Empty(await Search("national", offset: 1));
        }
        finally { CatalogTerms.IsEnglishProvider = null!; }
    }
}
