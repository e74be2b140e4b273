/*
 * Tests ReferenceBuilder, which turns the CSV fixtures in DataBuilder/data into a reference SQLite
 * catalogue, an anomalies file and copied images in a temporary output folder. It checks the
 * counts, the full-text search table and the CSV reader's quoting and column checks.
 */
using Xunit;
using BanknoteDesk.Data;
using BanknoteDesk.DataBuilder;
using Microsoft.EntityFrameworkCore;

namespace BanknoteDesk.Tests.DataBuilder;

public class ReferenceBuilderTests : IDisposable
{
    /// <summary>
    /// The fixture folder is read from beside the test binaries, so it must be copied to the output
    /// directory.
    /// </summary>
    private static readonly string Data = Path.Combine(AppContext.BaseDirectory, "DataBuilder", "data");
    private readonly string _dist = Directory.CreateTempSubdirectory("bd-databuilder-").FullName;

    public void Dispose() => Directory.Delete(_dist, recursive: true);

    /// <summary>
    /// Pooling is off, so disposing the context closes the database file and Dispose can delete the
    /// folder.
    /// </summary>
    private CatalogDbContext Open() => new(new DbContextOptionsBuilder<CatalogDbContext>()
        .UseSqlite($"Data Source={Path.Combine(_dist, ReferenceBuilder.DatabaseName)};Pooling=False").Options);

    [Fact]
    public void Build_WritesCatalogueImagesAndAnomalies()
    {
        var report = ReferenceBuilder.Build(Data, _dist).Report;

        // Missing code, duplicate, essay, orphan variant, orphan media, missing media file.
        Assert.Equal(6, report.Anomalies.Count);
        Assert.Contains(("T-A", "média : fichier introuvable images/missing.png"), report.Anomalies);
        // The anomalies file holds one line more than the six anomalies in the report.
        Assert.Equal(7, File.ReadAllLines(Path.Combine(_dist, ReferenceBuilder.AnomaliesName)).Length);
        // Only the image that exists is copied; missing.png yields an anomaly instead.
        Assert.Equal(new[] { "a.png" }, Directory.GetFiles(Path.Combine(_dist, "images", "reference")).Select(Path.GetFileName));

        using var db = Open();
        Assert.Equal((2, 1, 2, 1, 1), (db.BanknoteTypes.Count(), db.BanknoteVariants.Count(), db.MediaAssets.Count(),
            db.BanknoteAttributes.Count(), db.AttributeDefinitions.Count()));
        Assert.Equal("Billet Merson, grand \"format\"", db.BanknoteTypes.Single(t => t.CatalogCode == "T-A").Title);
    }

    [Theory]
    [InlineData("merson", "T-A")]
    [InlineData("Denomination : 20", "T-B")]
    [InlineData("marine", "T-B")] // searchable attribute value
    public void SearchTable_FindsTypeByTitleDenominationOrAttribute(string match, string code)
    {
        ReferenceBuilder.Build(Data, _dist);
        using var db = Open();
        // MATCH runs a full-text query. "Denomination : 20" uses the column-filter syntax to
        // search the Denomination column for 20. The id comes back as text and is parsed to a Guid
        // below.
        var id = Assert.Single(db.Database.SqlQueryRaw<string>(
            "SELECT BanknoteTypeId AS Value FROM BanknoteTypeSearch WHERE BanknoteTypeSearch MATCH {0}", match).ToList());
        var guid = Guid.Parse(id);
        Assert.Equal(code, db.BanknoteTypes.Single(t => t.Id == guid).CatalogCode);
    }

    [Fact]
    public void Csv_ParsesQuotedCommasQuotesAndLineBreaks()
    {
        // The quoted field keeps its comma, its doubled quotes as single quotes and its CRLF. The
        // blank line is record 2, so "B," is record 3, whose trailing comma gives an empty last
        // field.
        var records = Csv.Parse("code,note\r\nA,\"x, \"\"y\"\"\r\nz\"\r\n\r\nB,\n");
        Assert.Equal(new[] { "A", "x, \"y\"\r\nz" }, records[1]);
        Assert.Equal(new[] { "B", "" }, records[3]);
    }

    [Fact]
    public void Csv_RejectsUnknownColumn()
    {
        var file = Path.Combine(_dist, "types.csv");
        File.WriteAllText(file, "catalog_code,colour\nA,red\n");
        // A header that maps to no property of the row type, here colour, makes the read throw.
        Assert.Throws<InvalidDataException>(() => Csv.Read<BanknoteDesk.Import.Staging.BanknoteTypeRow>(file));
    }
}
