using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using BanknoteDesk.Core;
using BanknoteDesk.Core.Update;

namespace BanknoteDesk.Infrastructure.Updater;

/// <summary>Reads the release manifest and downloads the files it names, checking their SHA-256.</summary>
internal static class UpdateClient
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromMinutes(10) };

    /// <summary>The manifest address: BANKNOTEDESK_UPDATE_ENDPOINT, else AppInfo.UpdateEndpoint.</summary>
    public static string Endpoint =>
        Environment.GetEnvironmentVariable("BANKNOTEDESK_UPDATE_ENDPOINT") is { Length: > 0 } e ? e : AppInfo.UpdateEndpoint;

    public static async Task<UpdateManifest> ReadManifestAsync(CancellationToken ct) =>
        await Http.GetFromJsonAsync<UpdateManifest>(Endpoint, JsonSerializerOptions.Web, ct)
        ?? throw new InvalidDataException("The update manifest is empty.");

    /// <summary>True when candidate is a version above current (any valid version is above a missing one).</summary>
    public static bool IsNewer(string? candidate, string? current) =>
        Parse(candidate) is { } c && (Parse(current) is not { } cur || c > cur);

    private static Version? Parse(string? v) => Version.TryParse(v?.Trim().TrimStart('v'), out var r) ? r : null;

    /// <summary>
    /// Downloads url (relative ones against the manifest address) to path, reporting progress from 0 to 1.
    /// False, with no file left behind, when the download fails or its SHA-256 differs.
    /// </summary>
    public static async Task<bool> DownloadVerifiedAsync(string url, string sha256, string path, IProgress<double>? progress, CancellationToken ct)
    {
        var ok = false;
        try
        {
            using var resp = await Http.GetAsync(new Uri(new Uri(Endpoint), url), HttpCompletionOption.ResponseHeadersRead, ct);
            resp.EnsureSuccessStatusCode();
            var total = resp.Content.Headers.ContentLength ?? 0;
            using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            await using (var src = await resp.Content.ReadAsStreamAsync(ct))
            await using (var dst = File.Create(path))
            {
                var buf = new byte[81920];
                long done = 0;
                for (int n; (n = await src.ReadAsync(buf, ct)) > 0;)
                {
                    await dst.WriteAsync(buf.AsMemory(0, n), ct);
                    hash.AppendData(buf, 0, n);
                    done += n;
                    if (total > 0) progress?.Report((double)done / total);
                }
            }
            ok = string.Equals(Convert.ToHexString(hash.GetHashAndReset()), sha256.Trim(), StringComparison.OrdinalIgnoreCase);
            return ok;
        }
        catch (Exception) when (!ct.IsCancellationRequested) { return false; }
        finally { if (!ok && File.Exists(path)) File.Delete(path); }
    }
}
