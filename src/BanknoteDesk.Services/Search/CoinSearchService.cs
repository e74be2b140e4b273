/*
 * Searches banknote types in steps. A full-text query first returns ranked ids for the requested
 * page. On the first page only, an English prefix-matching pass may add more ids. The matching
 * types are then loaded with country, issuer and media, put back in id order and passed to the
 * editorial override service before they are returned.
 */
using System.Text;
using BanknoteDesk.Core;
using BanknoteDesk.Core.Catalogue;
using BanknoteDesk.Core.Entities;
using BanknoteDesk.Core.Search;
using BanknoteDesk.Data;
using Microsoft.EntityFrameworkCore;

namespace BanknoteDesk.Services.Search;

public class CoinSearchService : ISearchService
{
    private readonly CatalogDbContext _db;
    private readonly IEditorialOverrideService _overrides;

    public CoinSearchService(CatalogDbContext db, IEditorialOverrideService overrides)
    {
        _db = db;
        _overrides = overrides;
    }

    public async Task<IReadOnlyList<BanknoteType>> SearchBanknoteTypesAsync(
        string query, int limit = 50, int offset = 0, CancellationToken ct = default)
    {
        var fts = FtsQueryBuilder.Build(query);
        // A null result from FtsQueryBuilder.Build ends the search with an empty list, and no SQL
        // runs.
        if (fts is null) return Array.Empty<BanknoteType>();

        // Rows are ordered by the FTS rank column, with limit and offset bound as parameters. Each
        // id comes back as text under the Value alias, which SqlQueryRaw<string> reads.
        var ids = await _db.Database
            .SqlQueryRaw<string>(
                "SELECT BanknoteTypeId AS Value FROM BanknoteTypeSearch WHERE BanknoteTypeSearch MATCH {0} ORDER BY rank LIMIT {1} OFFSET {2}",
                fts, limit, offset)
            .ToListAsync(ct);

        var guids = ids.Select(Guid.Parse).ToList();
        // En anglais, les termes absents des métadonnées source relèvent des
        // libellés localisés : passage d'appoint par début de mot,
        // positions FTS en tête, et seulement pour la première page — la pagination
        // FTS reste intacte et sans saut.
        if (CatalogTerms.English && offset == 0 && guids.Count < limit)
        {
            // seen keeps a type already found by the full-text query from being added twice.
            // Fallback matches are appended after the full-text hits and stop once limit is
            // reached.
            var seen = guids.ToHashSet();
            foreach (var g in await SearchEnglishAsync(query, ct))
                if (guids.Count < limit && seen.Add(g)) guids.Add(g);
        }
        if (guids.Count == 0) return Array.Empty<BanknoteType>();

        var types = await _db.BanknoteTypes.AsNoTracking()
            .Include(t => t.Country).Include(t => t.Issuer).Include(t => t.Media)
            .Where(t => guids.Contains(t.Id)).ToListAsync(ct);

        // Maps each id to its position so the unordered database result can be sorted back into
        // search order. For example, guids [B, A] and loaded types [A, B] give [B, A].
        var rank = new Dictionary<Guid, int>();
        for (int i = 0; i < guids.Count; i++) rank[guids[i]] = i;
        var ordered = types.OrderBy(t => rank.TryGetValue(t.Id, out var p) ? p : int.MaxValue).ToList();
        await _overrides.ApplyAsync(ordered, ct);
        return ordered;
    }

    /// <summary>
    /// Loads every banknote type into memory, sorted by denomination value and then by title. It
    /// keeps a type when each query word is the start of at least one word in that type's
    /// normalized localized labels.
    /// </summary>
    private async Task<IReadOnlyList<Guid>> SearchEnglishAsync(string query, CancellationToken ct)
    {
        var terms = Normalize(query).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (terms.Length == 0) return Array.Empty<Guid>();

        // Pastilles complètes, titre compris ; chaque mot de la requête doit
        // correspondre au début d'un mot d'au moins une pastille.
        var types = await _db.BanknoteTypes.AsNoTracking()
            .Include(t => t.Country).Include(t => t.Issuer).Include(t => t.HistoricalPeriod)
            .OrderBy(t => t.DenominationValue).ThenBy(t => t.Title).ToListAsync(ct);

        var matched = new List<Guid>();
        foreach (var t in types)
        {
            var haystack = Normalize(string.Join(' ',
                t.TitleLocalized, t.CountryLocalized, t.IssuerLocalized, t.DenominationLocalized,
                t.SeriesLocalized, t.TypeNameLocalized, t.PeriodLocalized, t.CategoryLabel, t.PrimarySubject));
            var words = haystack.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Ordinal prefix test on normalized text: the query word ore matches oregon but not
            // more.
            if (terms.All(term => words.Any(w => w.StartsWith(term, StringComparison.Ordinal))))
                matched.Add(t.Id);
        }
        return matched;
    }

    /// <summary>Minuscules, accents retirés : « l'or » sert aussi de début de « l'orang-outan ».</summary>
    internal static string Normalize(string text)
    {
        // FormD splits an accented letter into its base letter plus a combining mark. The mark is
        // skipped, and any other character that is not a letter or digit becomes a space, so Été-1
        // becomes ete 1.
        var sb = new StringBuilder(text.Length);
        foreach (var c in text.Normalize(NormalizationForm.FormD))
        {
            if (char.GetUnicodeCategory(c) == System.Globalization.UnicodeCategory.NonSpacingMark) continue;
            sb.Append(char.IsLetterOrDigit(c) ? char.ToLowerInvariant(c) : ' ');
        }
        return sb.ToString();
    }
}
