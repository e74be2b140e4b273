/*
 * Tests CatalogTerms, which turns French catalogue wording into English only when its static
 * IsEnglishProvider reports English; otherwise the French input comes back. Because that provider
 * is process-wide, the class runs in the named English collection, whose tests xUnit runs one
 * after another.
 */
using BanknoteDesk.Core;
using BanknoteDesk.Tests.TestSupport;
using Xunit;

namespace BanknoteDesk.Tests.Core;

[Collection(EnglishCollection.Name)]
public class CatalogTermsTests
{
    /// <summary>
    /// Switches English on just for the call and resets the provider in finally, even if the call
    /// throws. The assertions outside this helper run after the reset and expect the French text
    /// back.
    /// </summary>
    private static T InEnglish<T>(Func<T> f)
    {
        CatalogTerms.IsEnglishProvider = () => true;
        try { return f(); }
        finally { CatalogTerms.IsEnglishProvider = null!; }
    }

    [Theory]
    [InlineData(" ÉTATS-UNIS ", "United States")]   // trimmed, case ignored
    [InlineData(" Atlantide", " Atlantide")]        // a miss returns the input untouched
    public void Countries_translate_in_English_only(string fr, string en)
    {
        Assert.Equal(en, InEnglish(() => CatalogTerms.Country(fr)));
        Assert.Equal(fr, CatalogTerms.Country(fr));
    }

    [Fact]
    public void Dictionaries_map_both_ways()
    {
        // Reverse lookups trim and ignore case: " italy " gives the French "Italie".
        Assert.Equal("Italie", CatalogTerms.CountryFromDisplay(" italy ")); // works in French mode too
        Assert.Equal("Papier filigrané", CatalogTerms.MaterialFromDisplay("Watermarked paper"));
        Assert.Equal("Révolution (assignats)", CatalogTerms.PeriodFromDisplay("French Revolution (assignats)"));
        Assert.Equal(("French Treasury", "French Treasury", "TTB (Very Fine)", "Polymer"),
            InEnglish(() => (CatalogTerms.Issuer("Tresor"), CatalogTerms.Issuer("Trésor"), CatalogTerms.Grade("ttb"), CatalogTerms.Material("Polymère"))));
    }

    [Theory]
    [InlineData("démonétisé, remplacé par les mandats territoriaux en 1796", null, "demonetised, replaced by the territorial mandates in 1796")]
    [InlineData("échangeable depuis le 1er mars 1920", null, "échangeable since 1 March 1920")]
    [InlineData("Noir et rouge, signatures en bleu", null, "Black and red, signatures in blue")]
    [InlineData("3e série « Cérès » de février 1857", null, "3rd series “Cérès” de February 1857")]
    [InlineData("12e série", null, "12th series")]
    [InlineData("Dix livres", "Royaume-Uni", "Dix pounds")]
    [InlineData("Dix livres", "France", "Dix livres")]
    public void Text_applies_phrases_longest_first_then_dates(string fr, string? country, string en)
    {
        // In the third-series case, the phrase and month words are translated, "3e" becomes "3rd"
        // and the guillemets become curly quotes, but the lone "de" is left as is. "livres"
        // becomes "pounds" only when the country is Royaume-Uni.
        Assert.Equal(en, InEnglish(() => CatalogTerms.Text(fr, country!)));
        Assert.Equal(fr, CatalogTerms.Text(fr, country!));
    }

    [Theory]
    [InlineData(BanknoteCategory.Tresor, "Trésor", "Treasury", "Trésor")]
    [InlineData(BanknoteCategory.Assignat, "Assignats", "Assignats", "Assignats / mandats")]
    [InlineData(BanknoteCategory.Unknown, "Autre", "Other", "Autres")]
    [InlineData((BanknoteCategory)42, "Autre", "Other", "Autres")]
    public void Category_labels(BanknoteCategory c, string fr, string en, string frPlural)
    {
        // 42 is not a defined category, so it falls back to the same labels as Unknown.
        Assert.Equal((fr, frPlural), (CatalogTerms.Category(c), CatalogTerms.CategoryPlural(c)));
        Assert.Equal(en, InEnglish(() => CatalogTerms.Category(c)));
    }
}
