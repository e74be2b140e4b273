/*
 * Console entry point with two modes. With "wikimedia" as the first argument, it searches Commons
 * and prints the licence details of each image. Otherwise it builds the reference database from a
 * data folder into dist under the project directory and prints counts and the anomaly report path.
 * Expected I/O, data and HTTP failures print their message and return 1; a usage error returns 2.
 */
using System.Reflection;
using BanknoteDesk.Import.Wikimedia;

namespace BanknoteDesk.DataBuilder;

/// <summary>
/// dotnet run --project tools/BanknoteDesk.DataBuilder [data folder]
///   builds dist/banknotedesk-reference.sqlite and dist/images/reference/ from data/ (or the folder given).
/// dotnet run --project tools/BanknoteDesk.DataBuilder -- wikimedia "query" [limit]
///   lists Commons images with their licence (API address from BANKNOTEDESK_WIKIMEDIA_API).
/// </summary>
public static class Program
{
    public static async Task<int> Main(string[] args)
    {
        try
        {
            if (args.Length > 0 && args[0] == "wikimedia")
            {
                // A missing query returns exit code 2, which is kept apart from the build and
                // network failures that return 1.
                if (args.Length < 2) { Console.Error.WriteLine("usage: wikimedia \"<query>\" [limit]"); return 2; }
                // The limit falls back to 10 when it is absent or is not an integer.
                await SearchWikimediaAsync(args[1], args.Length > 2 && int.TryParse(args[2], out var n) ? n : 10);
                return 0;
            }
            // ProjectDir comes from assembly metadata; if it is absent, First throws
            // InvalidOperationException, which the catch below does not handle.
            var toolDir = typeof(Program).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .First(a => a.Key == "ProjectDir").Value!;
            // A relative folder argument is resolved against the current directory; with no
            // argument, the data folder under the project is used.
            var data = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(toolDir, "data");
            var dist = Path.Combine(toolDir, "dist");
            Directory.CreateDirectory(dist);
            var result = ReferenceBuilder.Build(data, dist);
            Console.WriteLine(result.Report.ToSummary());
            Console.WriteLine($"Types {result.Types.Count}, variants {result.Types.Sum(t => t.Variants.Count)}, " +
                $"media {result.Types.Sum(t => t.Media.Count)}, attributes {result.Types.Sum(t => t.Attributes.Count)}, " +
                $"attribute definitions {result.AttributeDefinitions.Count}");
            Console.WriteLine($"Anomalies {result.Report.Anomalies.Count}: {Path.Combine(dist, ReferenceBuilder.AnomaliesName)}");
            Console.WriteLine($"Written: {Path.Combine(dist, ReferenceBuilder.DatabaseName)}");
            return 0;
        }
        catch (Exception e) when (e is IOException or InvalidDataException or HttpRequestException)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
    }

    private static async Task SearchWikimediaAsync(string query, int limit)
    {
        using var http = new HttpClient();
        // Wikimedia asks every client to name itself.
        http.DefaultRequestHeaders.UserAgent.ParseAdd("BanknoteDesk-DataBuilder/1.0");
        var images = await new WikimediaClient(http).SearchAsync(query, limit);
        if (images.Count == 0) Console.WriteLine("No image found.");
        foreach (var image in images)
        {
            Console.WriteLine(image.Title);
            Console.WriteLine($"  image:   {image.ImageUrl}");
            // A missing licence name prints as "(none)", followed by the licence URL.
            Console.WriteLine($"  licence: {image.LicenseShortName ?? "(none)"} {image.LicenseUrl}");
            Console.WriteLine($"  artist:  {image.Artist}");
            Console.WriteLine($"  credit:  {image.CreditLine}");
            Console.WriteLine($"  allowed: {(image.IsCommercialWhitelisted ? "yes" : "no")}, " +
                $"attribution {(image.RequiresAttribution ? "required" : "not required")}");
        }
    }
}
