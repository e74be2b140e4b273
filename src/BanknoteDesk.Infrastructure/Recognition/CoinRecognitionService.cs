using System.Collections.Concurrent;
using BanknoteDesk.Core.Recognition;
using SkiaSharp;

namespace BanknoteDesk.Infrastructure;

/// <summary>
/// Ranks catalogue entries by how alike their pictures look: each picture is reduced to a small
/// grey thumbnail (layout) and a colour histogram; Similarity runs from 0 to 1, higher is closer.
/// </summary>
public sealed class CoinRecognitionService : ICoinRecognitionService
{
    private const int Size = 32;
    private sealed record Descriptor(float[] Shape, float[] Colours);
    // Catalogue pictures are described once per file version, not on every search.
    private readonly ConcurrentDictionary<string, (DateTime Stamp, Descriptor? Descriptor)> _cache = new();

    public IReadOnlyList<CoinMatch> Match(string queryImagePath, IEnumerable<CoinImageEntry> catalogue, int topN = 5)
    {
        var query = Describe(queryImagePath);
        if (query is null) return [];
        return Rank(catalogue.Select(e => (e.CoinTypeId, Best(query, [e.ImagePath]))), topN);
    }

    /// <summary>Either photo may be null when only one side was imported.</summary>
    public IReadOnlyList<CoinMatch> MatchTwoSided(string? obverseImagePath, string? reverseImagePath,
        IEnumerable<CoinSidedEntry> catalogue, int topN = 5)
    {
        Descriptor? obverse = Describe(obverseImagePath), reverse = Describe(reverseImagePath);
        if (obverse is null && reverse is null) return [];
        return Rank(catalogue.Select(e =>
        {
            // A side without a photo or without a readable catalogue picture does not count.
            var sides = new[] { obverse is null ? null : Best(obverse, e.ObversePaths),
                                reverse is null ? null : Best(reverse, e.ReversePaths) }
                .Where(s => s.HasValue).Select(s => s!.Value).ToList();
            return (e.CoinTypeId, sides.Count == 0 ? (double?)null : sides.Average());
        }), topN);
    }

    private static List<CoinMatch> Rank(IEnumerable<(Guid Id, double? Score)> scores, int topN) =>
        scores.Where(s => s.Score.HasValue).GroupBy(s => s.Id)
            .Select(g => new CoinMatch(g.Key, g.Max(s => s.Score!.Value)))
            .OrderByDescending(m => m.Similarity).Take(Math.Max(0, topN)).ToList();

    private double? Best(Descriptor query, IEnumerable<string> paths)
    {
        double? best = null;
        foreach (var path in paths)
            if (Describe(ImagePathResolver.Resolve(path)) is { } d)
                best = Math.Max(best ?? 0, Similarity(query, d));
        return best;
    }

    private static double Similarity(Descriptor a, Descriptor b)
    {
        double cosine = 0, overlap = 0;
        for (var i = 0; i < a.Shape.Length; i++) cosine += a.Shape[i] * b.Shape[i];
        for (var i = 0; i < a.Colours.Length; i++) overlap += Math.Min(a.Colours[i], b.Colours[i]);
        return 0.5 * (1 + cosine) / 2 + 0.5 * overlap;
    }

    private Descriptor? Describe(string? path)
    {
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return null;
        var stamp = File.GetLastWriteTimeUtc(path);
        if (_cache.TryGetValue(path, out var hit) && hit.Stamp == stamp) return hit.Descriptor;
        using var bmp = SkiaImages.Load(path);
        var descriptor = bmp is null ? null : Compute(bmp);
        _cache[path] = (stamp, descriptor);
        return descriptor;
    }

    private static Descriptor Compute(SKBitmap bmp)
    {
        using var thumb = new SKBitmap(new SKImageInfo(Size, Size, SKColorType.Bgra8888, SKAlphaType.Premul));
        using (var canvas = new SKCanvas(thumb))
        using (var paint = new SKPaint { FilterQuality = SKFilterQuality.High })
        {
            // A removed background (transparent) is laid on white, like a scan.
            canvas.Clear(SKColors.White);
            canvas.DrawBitmap(bmp, new SKRect(0, 0, Size, Size), paint);
        }
        var px = thumb.Pixels;
        // Grey levels minus their mean, scaled to length 1: the dot product is the correlation.
        var shape = px.Select(c => 0.299f * c.Red + 0.587f * c.Green + 0.114f * c.Blue).ToArray();
        var mean = shape.Average();
        for (var i = 0; i < shape.Length; i++) shape[i] -= mean;
        var norm = MathF.Sqrt(shape.Sum(v => v * v));
        if (norm > 0) for (var i = 0; i < shape.Length; i++) shape[i] /= norm;
        var colours = new float[64];
        foreach (var c in px) colours[(c.Red >> 6) * 16 + (c.Green >> 6) * 4 + (c.Blue >> 6)] += 1f / px.Length;
        return new Descriptor(shape, colours);
    }
}
