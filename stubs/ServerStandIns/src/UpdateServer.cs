// Stand-in for the update server behind AppInfo.UpdateEndpoint (set BANKNOTEDESK_UPDATE_ENDPOINT to
// http://127.0.0.1:<port>/updates/manifest.json). It serves a release manifest built, at every request,
// from the files of the folder it is given, named <package>-<version>.<ext>:
//   BanknoteDesk-0.2.4.exe             the program's installer (the release itself)
//   <BasePackageId>-2025.6.1.sqlite    a catalogue package (ProductConfig.BasePackageId)
//   <file>.txt                         optional notes for <file>
// GET /updates/manifest.json: the newest BanknoteDesk file as version, downloadUrl, sha256, releaseNotes,
//   and the newest file of each other package in "packages" (packageId, version, downloadUrl, sha256,
//   releaseNotes). Versions come from the names, SHA-256 from the contents.
// GET /updates/files/{name}: the file itself.
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace ServerStandIns;

public static class UpdateServer
{
    private static readonly Regex FileName = new(@"^(.+?)-(\d+(?:\.\d+)+)\.([A-Za-z][\w.]*)$");

    private record Package(string PackageId, string Version, string DownloadUrl, string Sha256, string? ReleaseNotes);

    public static void Map(WebApplication app, string folder)
    {
        app.MapGet("/updates/manifest.json", (HttpRequest request) =>
        {
            var newest = (Directory.Exists(folder) ? Directory.GetFiles(folder) : [])
                .Where(f => !f.EndsWith(".txt"))
                .Select(f => (File: f, Match: FileName.Match(Path.GetFileName(f))))
                .Where(x => x.Match.Success)
                .GroupBy(x => x.Match.Groups[1].Value)
                .Select(g => g.MaxBy(x => Version.Parse(x.Match.Groups[2].Value)))
                .Select(x => new Package(x.Match.Groups[1].Value, x.Match.Groups[2].Value,
                    $"{request.Scheme}://{request.Host}/updates/files/{Uri.EscapeDataString(Path.GetFileName(x.File))}",
                    Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(x.File))),
                    File.Exists(x.File + ".txt") ? File.ReadAllText(x.File + ".txt").Trim() : null))
                .ToList();
            var release = newest.FirstOrDefault(p => p.PackageId == "BanknoteDesk");
            return Results.Json(new
            {
                version = release?.Version,
                downloadUrl = release?.DownloadUrl,
                sha256 = release?.Sha256,
                releaseNotes = release?.ReleaseNotes,
                packages = newest.Where(p => p != release),
            });
        });
        app.MapGet("/updates/files/{name}", (string name) =>
        {
            var path = Path.GetFullPath(Path.Combine(folder, Path.GetFileName(name)));
            return File.Exists(path) ? Results.File(path, "application/octet-stream") : Results.NotFound();
        });
    }
}
