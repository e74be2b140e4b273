using BanknoteDesk.Data;
using BanknoteDesk.Import.Staging;
using Microsoft.EntityFrameworkCore;

namespace BanknoteDesk.DataBuilder;

/// <summary>
/// Builds the reference catalogue from the staging CSV files of a folder: runs BanknoteImporter,
/// writes a new SQLite file with CatalogDbContext, fills BanknoteTypeSearch and copies the media
/// files into images/reference/ beside it.
/// </summary>
public static class ReferenceBuilder
{
    public const string DatabaseName = "banknotedesk-reference.sqlite";
    public const string AnomaliesName = "banknotedesk-reference-anomalies.csv";

    public static ImportResult Build(string dataFolder, string distFolder)
    {
        var media = ReadOptional<BanknoteMediaRow>(dataFolder, "media.csv");
        var result = new BanknoteImporter().Import(
            Csv.Read<BanknoteTypeRow>(Path.Combine(dataFolder, "types.csv")),
            ReadOptional<BanknoteVariantRow>(dataFolder, "variants.csv"),
            media,
            ReadOptional<BanknoteAttributeRow>(dataFolder, "attributes.csv"),
            ReadOptional<AttributeDefinitionRow>(dataFolder, "attribute_definitions.csv"));

        // Media rows store "reference/<file>": the file named by the row is copied under that name.
        var images = Path.Combine(distFolder, "images", "reference");
        if (Directory.Exists(images)) Directory.Delete(images, recursive: true);
        Directory.CreateDirectory(images);
        var codes = result.Types.Select(t => t.CatalogCode).ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var row in media ?? new())
        {
            if (string.IsNullOrWhiteSpace(row.File) || !codes.Contains(row.CatalogCode?.Trim() ?? "")) continue;
            var source = Path.Combine(dataFolder, row.File.Trim());
            if (File.Exists(source)) File.Copy(source, Path.Combine(images, Path.GetFileName(source)), overwrite: true);
            else result.Report.AddAnomaly(row.CatalogCode!.Trim(), "média : fichier introuvable " + row.File.Trim());
        }

        var dbPath = Path.Combine(distFolder, DatabaseName);
        foreach (var suffix in new[] { "", "-wal", "-shm" }) File.Delete(dbPath + suffix);
        var options = new DbContextOptionsBuilder<CatalogDbContext>()
            .UseSqlite($"Data Source={dbPath};Pooling=False").Options;
        using (var db = new CatalogDbContext(options))
        {
            db.Database.EnsureCreated();
            // Types bring their variants, media, attributes and reference numbers with them.
            db.AddRange(new IEnumerable<object>[] { result.Countries, result.Issuers, result.Currencies, result.Periods,
                result.References, result.Sources, result.SourceLinks, result.AttributeDefinitions, result.Types }.SelectMany(x => x));
            db.SaveChanges();
            BanknoteTypeSearchIndex.Rebuild(db);
        }
        File.WriteAllText(Path.Combine(distFolder, AnomaliesName), result.Report.ToAnomaliesCsv());
        return result;
    }

    private static List<T>? ReadOptional<T>(string folder, string name) where T : new() =>
        File.Exists(Path.Combine(folder, name)) ? Csv.Read<T>(Path.Combine(folder, name)) : null;
}
