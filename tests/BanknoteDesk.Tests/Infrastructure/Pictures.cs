/*
 * Draws test pictures and writes them as PNG files: a filled rectangle inset by a margin fraction,
 * an accent panel and a white disc on a plain ground. A unique temporary folder holds them, and
 * Read decodes results back.
 */
using SkiaSharp;

namespace BanknoteDesk.Tests.Infrastructure;

/// <summary>Pictures made for the tests: a "banknote" (coloured panels and a disc) on a plain ground.</summary>
internal static class Pictures
{
    public static string TempDir()
    {
        // The "N" format gives the GUID as 32 hex digits without hyphens, so each call makes a
        // fresh folder.
        var dir = Path.Combine(Path.GetTempPath(), "bd-infra-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static string Note(string path, SKColor ink, SKColor accent, int w = 400, int h = 200,
        SKColor? ground = null, float margin = 0)
    {
        using var bmp = new SKBitmap(w, h);
        using (var c = new SKCanvas(bmp))
        using (var p = new SKPaint { IsAntialias = true })
        {
            c.Clear(ground ?? SKColors.White);
            // Example on the default 400 × 200 with margin 0: the rectangle is the whole picture,
            // the accent panel runs x 20..140 and y 20..180, and the disc is centred at (280, 100)
            // with radius 60.
            var r = new SKRect(margin * w, margin * h, w - margin * w, h - margin * h);
            p.Color = ink; c.DrawRect(r, p);
            p.Color = accent; c.DrawRect(r.Left + r.Width * 0.05f, r.Top + r.Height * 0.1f, r.Width * 0.3f, r.Height * 0.8f, p);
            p.Color = SKColors.White; c.DrawCircle(r.Left + r.Width * 0.7f, r.MidY, r.Height * 0.3f, p);
        }
        using var data = SKImage.FromBitmap(bmp).Encode(SKEncodedImageFormat.Png, 100);
        File.WriteAllBytes(path, data.ToArray());
        return path;
    }

    /// <summary>
    /// SKBitmap.Decode returns null for a file it cannot decode.
    /// </summary>
    public static SKBitmap Read(string path) => SKBitmap.Decode(path);
}
