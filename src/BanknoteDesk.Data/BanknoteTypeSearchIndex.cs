/*
 * Recreates the full-text index from the catalogue on each call. It reads the searchable attribute
 * keys and every type with its country, issuer and attributes, then inserts one row per type
 * inside a single transaction.
 */
using BanknoteDesk.Core.Entities;
using Microsoft.EntityFrameworkCore;

namespace BanknoteDesk.Data;

/// <summary>
/// Builds the FTS5 table BanknoteTypeSearch that CoinSearchService queries (BanknoteTypeId, rank):
/// one row per type with its title, denomination, issuer, country, series, type name, subject
/// and searchable attribute values. Accents are folded by the tokenizer.
/// </summary>
public static class BanknoteTypeSearchIndex
{
    public static void Rebuild(CatalogDbContext db)
    {
        // Dropping first makes every rebuild start from an empty table, so removed or renamed
        // types leave no stale rows.
        db.Database.ExecuteSqlRaw("DROP TABLE IF EXISTS BanknoteTypeSearch;");
        db.Database.ExecuteSqlRaw(
            "CREATE VIRTUAL TABLE BanknoteTypeSearch USING fts5(BanknoteTypeId UNINDEXED, Title, Denomination, " +
            "Issuer, Country, Series, TypeName, Subject, Attributes, tokenize = 'unicode61 remove_diacritics 2');");

        // Keys are compared case-insensitively, so an attribute keyed "Signature" still matches a
        // definition keyed "signature".
        var searchable = db.AttributeDefinitions.AsNoTracking()
            .Where(d => d.IsSearchable).Select(d => d.Key).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var types = db.BanknoteTypes.AsNoTracking()
            .Include(t => t.Country).Include(t => t.Issuer).Include(t => t.Attributes).ToList();

        // Wrapping all inserts in one transaction makes them commit together; in SQLite this is
        // also far faster than one implicit transaction per insert.
        using var tx = db.Database.BeginTransaction();
        foreach (var t in types)
        {
            // Only non-blank values of searchable keys are kept, joined by spaces into one text
            // column.
            var attributes = string.Join(' ', t.Attributes
                .Where(a => searchable.Contains(a.Key) && !string.IsNullOrWhiteSpace(a.Value)).Select(a => a.Value));
            // EF Core turns the {0}..{8} placeholders into parameters; null fields become "" and
            // the id is stored as upper-case text.
            db.Database.ExecuteSqlRaw(
                "INSERT INTO BanknoteTypeSearch (BanknoteTypeId, Title, Denomination, Issuer, Country, Series, TypeName, Subject, Attributes) " +
                "VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8});",
                t.Id.ToString().ToUpperInvariant(), t.Title, t.DenominationDisplay ?? "", t.Issuer?.Name ?? "",
                JoinNames(t.Country), t.SeriesName ?? "", t.TypeName ?? "", t.PrimarySubject ?? "", attributes);
        }
        tx.Commit();
    }

    /// <summary>
    /// For example "Suisse" and "Switzerland" give "Suisse Switzerland"; a null English name gives
    /// just "Suisse" after the trim.
    /// </summary>
    private static string JoinNames(Country? c) => c is null ? "" : $"{c.NameFr} {c.NameEn}".Trim();
}
