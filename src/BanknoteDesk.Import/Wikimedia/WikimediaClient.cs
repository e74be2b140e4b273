/*
 * Searches Wikimedia Commons for files matching a query and turns each result page into a
 * WikimediaImage. SearchAsync builds the request URL, parses the JSON reply and reads only the
 * first imageinfo entry of each page. GetString, GetExt and Strip pull out optional fields and
 * reduce HTML metadata values to plain text. The endpoint can be replaced through an environment
 * variable.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace BanknoteDesk.Import.Wikimedia;

public partial class WikimediaClient
{
    private const string ApiBase = "https://commons.wikimedia.org/w/api.php";
    private readonly HttpClient _http;

    public WikimediaClient(HttpClient http) => _http = http;

    public async Task<List<WikimediaImage>> SearchAsync(string query, int limit, CancellationToken ct = default)
    {
        // When BANKNOTEDESK_WIKIMEDIA_API is set it replaces the Commons endpoint. gsrnamespace=6
        // limits the search to File pages, %7C is an escaped pipe joining url and extmetadata, and
        // iiurlwidth=600 requests a thumbnail URL.
        var url = $"{Environment.GetEnvironmentVariable("BANKNOTEDESK_WIKIMEDIA_API") ?? ApiBase}?action=query&generator=search" +
                  $"&gsrsearch={Uri.EscapeDataString(query)}&gsrnamespace=6&gsrlimit={limit}" +
                  "&prop=imageinfo&iiprop=url%7Cextmetadata&iiurlwidth=600&format=json";
        var body = await _http.GetStringAsync(url, ct);
        using var doc = JsonDocument.Parse(body);

        var results = new List<WikimediaImage>();
        // A reply without query or pages, as when nothing matches, gives an empty list rather than
        // an error.
        if (!doc.RootElement.TryGetProperty("query", out var q)) return results;
        if (!q.TryGetProperty("pages", out var pages)) return results;
        foreach (var page in pages.EnumerateObject())
        {
            var p = page.Value;
            var title = GetString(p, "title") ?? "";
            if (!p.TryGetProperty("imageinfo", out var infos)) continue;
            if (infos.GetArrayLength() == 0) continue;
            var info = infos[0];
            // A default JsonElement has ValueKind Undefined, which GetExt treats as absent, so the
            // license, artist and credit fields then become null.
            var ext = info.TryGetProperty("extmetadata", out var em) ? em : default;
            results.Add(new WikimediaImage
            {
                Title = title,
                ImageUrl = GetString(info, "url") ?? "",
                ThumbUrl = GetString(info, "thumburl"),
                DescriptionUrl = GetString(info, "descriptionurl") ?? "",
                LicenseShortName = Strip(GetExt(ext, "LicenseShortName")),
                LicenseUrl = GetExt(ext, "LicenseUrl"),
                Artist = Strip(GetExt(ext, "Artist")),
                CreditLine = Strip(GetExt(ext, "Credit")),
            });
        }
        return results;
    }

    private static string? GetString(JsonElement el, string prop) =>
        el.TryGetProperty(prop, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

    private static string? GetExt(JsonElement extmetadata, string key)
    {
        if (extmetadata.ValueKind != JsonValueKind.Object) return null;
        if (extmetadata.TryGetProperty(key, out var entry) &&
            entry.TryGetProperty("value", out var v) &&
            v.ValueKind == JsonValueKind.String)
            return v.GetString();
        return null;
    }

    private static string? Strip(string? html)
    {
        if (string.IsNullOrWhiteSpace(html)) return null;
        // Tags are removed before entities are decoded, so "<b>A &amp; B</b>" becomes "A & B" and
        // an encoded &lt; is not mistaken for a tag.
        var stripped = TagRegex().Replace(html, "").Trim();
        if (string.IsNullOrWhiteSpace(stripped)) return null;
        return System.Net.WebUtility.HtmlDecode(stripped);
    }

    [GeneratedRegex("<[^>]+>")]
    private static partial Regex TagRegex();
}
