/*
 * Loads every collection item through the collection service and builds the CSV in memory: one
 * header row, then one row per item. It then writes the text to the target path as UTF-8 with a
 * byte-order mark. The header and row arrays are kept aligned by position only.
 */
using System.Globalization;
using System.Text;
using BanknoteDesk.Core.Collection;
using BanknoteDesk.Core.Entities;
using BanknoteDesk.Core.Export;

namespace BanknoteDesk.Services.Export;

public class CsvExportService : IExportService
{
    private readonly ICollectionService _collection;

    public CsvExportService(ICollectionService collection)
    {
        _collection = collection;
    }

    public async Task ExportCollectionCsvAsync(string targetPath, CancellationToken ct = default)
    {
        var items = await _collection.GetAllAsync(ct);

        var sb = new StringBuilder();
        sb.AppendLine(string.Join(",", new[]
        {
            "Titre", "Denomination", "Emetteur", "Categorie", "Serie", "Alphabet",
            "Etat", "Certification", "Quantite", "PrixPaye", "Devise", "DateAchat",
            "ValeurEstimee", "Vendeur", "Favori", "Notes"
        }));

        foreach (var m in items)
        {
            // CatalogType may be null, and its four columns are then exported as empty fields.
            var t = m.CatalogType;
            sb.AppendLine(string.Join(",", new[]
            {
                Csv(t?.Title), Csv(t?.DenominationDisplay), Csv(t?.Issuer?.Name), Csv(t?.BanknoteCategory.ToString()),
                Csv(m.SerialNumber), Csv(m.Alphabet), Csv(m.GradeCode), Csv(m.GradingCompany),
                m.Quantity.ToString(CultureInfo.InvariantCulture), Num(m.PurchasePrice), Csv(m.PurchaseCurrency),
                m.PurchaseDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "",
                Num(m.EstimatedValue), Csv(m.Seller), m.IsFavorite ? "oui" : "non", Csv(m.PersonalNotes)
            }));
        }

        // Passing true to UTF8Encoding makes the file start with a byte-order mark.
        await File.WriteAllTextAsync(targetPath, sb.ToString(), new UTF8Encoding(true), ct);
    }

    /// <summary>
    /// Quotes every non-empty value and doubles any inner quotes, so a"b becomes "a""b". Null or
    /// empty input yields an unquoted empty field.
    /// </summary>
    private static string Csv(string? value)
    {
        if (string.IsNullOrEmpty(value)) return "";
        var escaped = value.Replace("\"", "\"\"");
        return $"\"{escaped}\"";
    }

    /// <summary>
    /// Invariant culture gives a dot decimal separator, as in 12.50. An unquoted number therefore
    /// never carries a comma that would split the field.
    /// </summary>
    private static string Num(decimal? v) => v?.ToString(CultureInfo.InvariantCulture) ?? "";
}
