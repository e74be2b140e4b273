namespace BanknoteDesk.Services.Search;

/// <summary>
/// Turns a user query into FTS5 MATCH text for the BanknoteTypeSearch table: every word is
/// normalized like CoinSearchService.Normalize, quoted as a prefix term, and all are required.
/// </summary>
public static class FtsQueryBuilder
{
    /// <summary>Null when nothing searchable is left.</summary>
    public static string? Build(string? query)
    {
        var terms = CoinSearchService.Normalize(query ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return terms.Length == 0 ? null : string.Join(' ', terms.Select(t => $"\"{t}\"*"));
    }
}
