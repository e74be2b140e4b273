using BanknoteDesk.Core.Images;
using SkiaSharp;

namespace BanknoteDesk.Infrastructure;

/// <summary>
/// The background colour is read at the border of the picture; every pixel joined to the border
/// through pixels close to that colour becomes transparent (flood fill from the edges).
/// </summary>
public sealed class ImageBackgroundRemover : IImageBackgroundRemover
{
    /// <summary>Null when the picture cannot be read or no subject stands out of the background.</summary>
    public string RemoveBackgroundToTemp(string sourcePath)
    {
        using var bmp = SkiaImages.Load(sourcePath);
        if (bmp is null) return null!;
        int w = bmp.Width, h = bmp.Height;
        var px = bmp.Pixels;
        var border = new List<int>();
        for (var x = 0; x < w; x++) { border.Add(x); border.Add((h - 1) * w + x); }
        for (var y = 1; y < h - 1; y++) { border.Add(y * w); border.Add(y * w + w - 1); }

        byte Median(Func<SKColor, byte> channel)
        {
            var v = border.Select(i => channel(px[i])).Order().ToList();
            return v[v.Count / 2];
        }
        var bg = new SKColor(Median(c => c.Red), Median(c => c.Green), Median(c => c.Blue));
        double Dist(SKColor c) => c.Alpha == 0 ? 0 : Math.Sqrt(Math.Pow(c.Red - bg.Red, 2)
            + Math.Pow(c.Green - bg.Green, 2) + Math.Pow(c.Blue - bg.Blue, 2));
        // The tolerance follows the spread of the border (noise, shading), within fixed bounds.
        var spread = border.Select(i => Dist(px[i])).Order().ToList();
        var tolerance = Math.Clamp(spread[(int)(spread.Count * 0.9)] * 1.5 + 24, 32, 96);

        var clear = new bool[w * h];
        var queue = new Queue<int>();
        foreach (var i in border)
            if (!clear[i] && Dist(px[i]) <= tolerance) { clear[i] = true; queue.Enqueue(i); }
        while (queue.TryDequeue(out var i))
        {
            int x = i % w, y = i / w;
            foreach (var (nx, ny) in new[] { (x - 1, y), (x + 1, y), (x, y - 1), (x, y + 1) })
            {
                if (nx < 0 || ny < 0 || nx >= w || ny >= h) continue;
                var n = ny * w + nx;
                if (!clear[n] && Dist(px[n]) <= tolerance) { clear[n] = true; queue.Enqueue(n); }
            }
        }

        var cleared = clear.Count(c => c);
        if (cleared == 0 || cleared == clear.Length) return null!;
        for (var i = 0; i < px.Length; i++)
            if (clear[i]) px[i] = px[i].WithAlpha(0);
        bmp.Pixels = px;
        using var image = SKImage.FromBitmap(bmp);
        return SkiaImages.SaveTempPng(image, "detour");
    }
}
