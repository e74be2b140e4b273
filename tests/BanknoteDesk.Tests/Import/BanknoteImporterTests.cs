/*
 * Tests BanknoteImporter, which turns staging CSV rows into catalogue entities and a report of
 * what was read, kept, rejected, duplicated or excluded. It also checks that ids are the same
 * across runs, the parsing or inference of categories and issuer types, and the Wikimedia licence
 * whitelist.
 */
using BanknoteDesk.Core;
using BanknoteDesk.Import.Staging;
using BanknoteDesk.Import.Wikimedia;
using Xunit;

namespace BanknoteDesk.Tests.Import;

public class BanknoteImporterTests
{
    /// <summary>
    /// The fixture's five type rows are " F-100 ", kept after trimming, and "f-100", a duplicate
    /// once case is ignored. Then come a blank code, which is rejected, and ESS, an essay excluded
    /// by its category. Last is T-5, kept despite its missing title.
    /// </summary>
    private static ImportResult Run() => new BanknoteImporter().Import(
        new[]
        {
            new BanknoteTypeRow { CatalogCode = " F-100 ", Title = "100 francs", Country = "France", Issuer = "Banque de France",
                DenominationValue = "100,5", WidthMm = "85.5", PickNumber = "P1", PrimaryReferenceName = "pick", PrimaryReferenceNumber = "P1" },
            new BanknoteTypeRow { CatalogCode = "f-100", Title = "again" },
            new BanknoteTypeRow { CatalogCode = " ", Title = "no code" },
            new BanknoteTypeRow { CatalogCode = "ESS", Country = "Suisse", BanknoteCategory = "EssaySpecimen" },
            new BanknoteTypeRow { CatalogCode = "T-5", Country = "france", Issuer = "Trésor public" },
        },
        // The last two variants have no code, name nor year: each still gets its own id.
        new[] { new BanknoteVariantRow { CatalogCode = "F-100", VariantCode = "A" }, new BanknoteVariantRow { CatalogCode = "ESS", VariantCode = "A" },
            new BanknoteVariantRow { CatalogCode = "F-100" }, new BanknoteVariantRow { CatalogCode = "F-100" } },
        new[]
        {
            new BanknoteMediaRow { CatalogCode = "F-100", File = "dir/f100.jpg", PublicationAllowed = "TRUE" },
            new BanknoteMediaRow { CatalogCode = "F-100", Side = "Back", File = "f100b.jpg", PublicationAllowed = "1" },
            new BanknoteMediaRow { CatalogCode = "F-100", Side = "Back" },
        },
        new[] { new BanknoteAttributeRow { CatalogCode = "F-100", VariantCode = "a", Key = "signature", Value = "Gargam" }, new BanknoteAttributeRow { CatalogCode = "NOPE", Key = "k" } },
        new[] { new AttributeDefinitionRow { Key = "signature", Country = "Belgique", IsFilterable = "oui", IsVisible = "no" }, new AttributeDefinitionRow { Key = "SIGNATURE", Country = "belgique" } });

    [Fact]
    public void Import_counts_every_outcome_and_reports_orphans()
    {
        var r = Run();
        var rep = r.Report;
        // The tuple reads 5 rows read, 2 imported (F-100 and T-5), 1 rejected, 1 duplicate and 1
        // excluded.
        Assert.Equal((5, 2, 1, 1, 1), (rep.RecordsRead, rep.RecordsImported, rep.RecordsRejected, rep.Duplicates, rep.Excluded));
        // ESS was excluded, so its variant has no parent.
        Assert.Contains(("ESS", "variante : catalog_code parent introuvable"), rep.Anomalies);
        Assert.Contains(("NOPE", "attribut : catalog_code parent introuvable"), rep.Anomalies);
        Assert.Contains(("F-100", "média : fichier manquant"), rep.Anomalies);
        Assert.Contains(("T-5", "title manquant"), rep.Anomalies);

        var f = r.Types.Single(t => t.CatalogCode == "F-100");
        // "100,5" parses with a decimal comma to 100.5. "85.5" gives no WidthMm, which holds whole
        // numbers only.
        Assert.Equal((100.5m, (int?)null, "100 francs"), (f.DenominationValue, f.WidthMm, f.Title));
        Assert.Equal("P1", Assert.Single(f.ReferenceNumbers).ReferenceNumber);
        // The attribute names variant "a" yet links to variant "A": variant codes match without
        // regard to case.
        Assert.Equal(f.Variants[0].Id, Assert.Single(f.Attributes).VariantId);
        // The folder in "dir/f100.jpg" is dropped under reference/. "TRUE" gives an approved,
        // publishable image, while "1" leaves it unpublished and a candidate. The row with no file
        // adds no media.
        Assert.Equal(new[] { ("reference/f100.jpg", true, MediaRightsStatus.Approved), ("reference/f100b.jpg", false, MediaRightsStatus.Candidate) },
            f.Media.Select(m => (m.FilePath, m.PublicationAllowed, m.RightsStatus)));
        var t5 = r.Types.Single(t => t.CatalogCode == "T-5");
        // "Trésor public" gives the Tresor category and the Treasury issuer type, and "france"
        // shares France's country.
        Assert.Equal((BanknoteCategory.Tresor, IssuerType.Treasury, f.CountryId), (t5.BanknoteCategory, t5.Issuer!.IssuerType, t5.CountryId));

        // Countries with notes first; one named only by a definition is inactive. The excluded row
        // creates no country.
        Assert.Equal(new[] { ("France", true, 0), ("Belgique", false, 1) },
            r.Countries.OrderBy(c => c.SortOrder).Select(c => (c.NameFr, c.IsActive, c.SortOrder)));
        var def = Assert.Single(r.AttributeDefinitions);
        // The two definitions differ only in case and merge into one, keeping the first one's
        // flags: "oui" is true and "no" is false.
        Assert.Equal((true, false, false), (def.IsFilterable, def.IsSearchable, def.IsVisible));
    }

    [Fact]
    public void Ids_are_stable_across_imports()
    {
        // Ids are compared in order across two separate runs and must also be distinct, including
        // those of the two variants without code, name or year.
        var a = Run().Types.SelectMany(t => t.Media.Select(m => m.Id).Append(t.Id).Concat(t.Variants.Select(v => v.Id)));
        var b = Run().Types.SelectMany(t => t.Media.Select(m => m.Id).Append(t.Id).Concat(t.Variants.Select(v => v.Id)));
        Assert.Equal(a, b);
        Assert.Equal(a.Count(), a.Distinct().Count());
    }

    [Theory]
    [InlineData("Tresor", "Banque de France", BanknoteCategory.Tresor)]       // explicit name wins
    [InlineData("3", null, BanknoteCategory.Assignat)]                          // defined number
    [InlineData("99", "Banque de France", BanknoteCategory.BanqueDeFrance)]    // undefined number: inferred
    [InlineData(null, "Assignat de la République", BanknoteCategory.Assignat)]
    [InlineData(null, "Banque de l'Algérie", BanknoteCategory.Unknown)]
    public void Category_is_parsed_else_inferred_from_the_issuer(string? raw, string? issuer, BanknoteCategory expected)
    {
        var r = new BanknoteImporter().Import(new[] { new BanknoteTypeRow { CatalogCode = "X", BanknoteCategory = raw, Issuer = issuer } });
        Assert.Equal(expected, Assert.Single(r.Types).BanknoteCategory);
    }

    [Theory]
    [InlineData("Trésor de la République", IssuerType.Treasury)]
    [InlineData("République française", IssuerType.Revolutionary)]
    [InlineData("Banque d'État", IssuerType.State)]
    [InlineData("Crédit lyonnais", IssuerType.Bank)]
    public void Issuer_type_is_inferred_in_keyword_order(string issuer, IssuerType expected)
        => Assert.Equal(expected, new BanknoteImporter().Import(new[] { new BanknoteTypeRow { CatalogCode = "X", Issuer = issuer } }).Issuers[0].IssuerType);

    [Theory]
    [InlineData("CC BY 4.0", true)]
    [InlineData("CC0 1.0", true)]
    [InlineData("Public domain in the US", true)]
    [InlineData("pd", true)]
    [InlineData("PD-old", false)]
    [InlineData("CC BY-SA 4.0", false)]
    [InlineData("CC BY-NC 2.0", false)]
    [InlineData("GFDL", false)]
    [InlineData(null, false)]
    public void Wikimedia_licences_are_whitelisted(string? licence, bool allowed)
        => Assert.Equal(allowed, LicenseWhitelist.IsAllowed(licence));
}
