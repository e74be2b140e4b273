// Stand-in for the Wikimedia Commons API (https://commons.wikimedia.org/w/api.php), as WikimediaClient
// calls it: GET /w/api.php?action=query&generator=search&gsrsearch=...&gsrlimit=...&prop=imageinfo
// &iiprop=url|extmetadata&iiurlwidth=...&format=json. Searches a small local list of file pages
// (every search word must appear in the title or description) and answers in the API's JSON shape:
// query.pages keyed by page id, imageinfo[0] with url, thumburl, descriptionurl and extmetadata values
// (which may hold HTML); no match gives a reply without "query", as the API does.
using System.Text.Json.Nodes;

namespace ServerStandIns;

public static class WikimediaApi
{
    private record FileEntry(int PageId, string Name, string Path, string Description, string License, string? LicenseUrl, string Artist, string Credit);

    private static readonly FileEntry[] Files =
    {
        new(90001, "Billet 50 francs Saint-Exupéry recto.jpg", "3/3a", "Billet de 50 francs Saint-Exupéry, Banque de France, recto",
            "CC BY-SA 4.0", "https://creativecommons.org/licenses/by-sa/4.0", "<a href=\"//commons.wikimedia.org/wiki/User:Numis\">Numis</a>",
            "<span class=\"int-own-work\" lang=\"fr\">Travail personnel</span>"),
        new(90002, "Billet 50 francs Saint-Exupéry verso.jpg", "3/3b", "Billet de 50 francs Saint-Exupéry, Banque de France, verso",
            "CC BY 4.0", "https://creativecommons.org/licenses/by/4.0", "<a href=\"//commons.wikimedia.org/wiki/User:Numis\">Numis</a>",
            "Own work &amp; scan"),
        new(90003, "Assignat de 400 livres 1792.jpg", "a/a4", "Assignat de quatre cents livres du 21 novembre 1792",
            "Public domain", null, "<span lang=\"fr\">Convention nationale</span>", "Scan of an original note"),
        new(90004, "Banque de France 100 francs Delacroix.png", "d/d1", "Billet de 100 francs Delacroix, Banque de France",
            "CC0", "https://creativecommons.org/publicdomain/zero/1.0", "Unknown", "<i>Scan</i>"),
        new(90005, "Billet 20 francs Pêcheur 1942.jpg", "2/20", "Billet de 20 francs Pêcheur, Banque de France",
            "CC BY-NC 2.0", null, "<b>Collector</b>", "Flickr"),
        new(90006, "Mandat territorial 100 francs an IV.jpg", "m/m1", "Mandat territorial de cent francs, loi du 28 ventôse an IV",
            "PD-old", null, "République française", "<a href=\"https://example.org\">Archive scan</a>"),
    };

    public static void Map(WebApplication app)
    {
        app.MapGet("/w/api.php", (HttpRequest request) =>
        {
            var q = request.Query;
            // Any other action or generator gets an error here, whereas the real API also serves
            // other query modules and generators.
            if (q["action"] != "query" || q["generator"] != "search")
                return Reply(new JsonObject { ["error"] = new JsonObject { ["code"] = "badvalue", ["info"] = "Only action=query with generator=search is stood in." } });
            var words = q["gsrsearch"].ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var limit = Math.Clamp(int.TryParse(q["gsrlimit"], out var l) ? l : 10, 1, 500);
            var width = int.TryParse(q["iiurlwidth"], out var w) ? w : 0;
            var found = Files.Where(f => words.Length > 0 && words.All(word =>
                    (f.Name + " " + f.Description).Contains(word, StringComparison.OrdinalIgnoreCase)))
                .Take(limit).ToList();

            var reply = new JsonObject { ["batchcomplete"] = "" };
            if (found.Count == 0) return Reply(reply);
            var pages = new JsonObject();
            for (int i = 0; i < found.Count; i++)
                pages[found[i].PageId.ToString()] = Page(found[i], i + 1, width);
            reply["query"] = new JsonObject { ["pages"] = pages };
            return Reply(reply);
        });
    }

    private static JsonObject Page(FileEntry f, int index, int width)
    {
        var file = f.Name.Replace(' ', '_');
        var info = new JsonObject
        {
            ["url"] = $"https://upload.wikimedia.org/wikipedia/commons/{f.Path}/{Uri.EscapeDataString(file)}",
            ["descriptionurl"] = $"https://commons.wikimedia.org/wiki/File:{Uri.EscapeDataString(file)}",
        };
        // Only thumburl is added for a width, while the real API also returns thumbwidth and
        // thumbheight beside it.
        if (width > 0)
            info["thumburl"] = $"https://upload.wikimedia.org/wikipedia/commons/thumb/{f.Path}/{Uri.EscapeDataString(file)}/{width}px-{Uri.EscapeDataString(file)}";
        var ext = new JsonObject
        {
            ["ObjectName"] = Value(System.IO.Path.GetFileNameWithoutExtension(f.Name)),
            ["ImageDescription"] = Value(f.Description),
            ["LicenseShortName"] = Value(f.License),
            ["Artist"] = Value(f.Artist),
            ["Credit"] = Value(f.Credit),
        };
        if (f.LicenseUrl is not null) ext["LicenseUrl"] = Value(f.LicenseUrl);
        info["extmetadata"] = ext;
        return new JsonObject
        {
            ["pageid"] = f.PageId, ["ns"] = 6, ["title"] = "File:" + f.Name, ["index"] = index,
            ["imagerepository"] = "local", ["imageinfo"] = new JsonArray(info),
        };
    }

    private static JsonObject Value(string v) => new() { ["value"] = v, ["source"] = "commons-desc-page" };

    private static IResult Reply(JsonObject body) => Results.Content(body.ToJsonString(), "application/json; charset=utf-8");
}
