/*
 * Shared SkiaSharp helpers for the image services: decode a file into an editable bitmap and write
 * an image to a temporary PNG.
 */
using SkiaSharp;

namespace BanknoteDesk.Infrastructure;

internal static class SkiaImages
{
    /// <summary>Decodes a picture as unpremultiplied BGRA; null when the file cannot be read.</summary>
    public static SKBitmap? Load(string? path)
    {
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return null;
        try
        {
            using var codec = SKCodec.Create(path);
            if (codec is null) return null;
            // Forcing unpremultiplied BGRA lets callers set alpha on a pixel without its colour
            // channels being scaled.
            var info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul);
            return SKBitmap.Decode(codec, info);
        }
        catch { return null; }
    }

    public static string SaveTempPng(SKImage image, string prefix)
    {
        // Temporary results share a BanknoteDesk folder in the system temp directory.
        var dir = Path.Combine(Path.GetTempPath(), "BanknoteDesk");
        Directory.CreateDirectory(dir);
        // The prefix, such as "crop" or "detour", plus a GUID keeps every output name unique.
        var path = Path.Combine(dir, $"{prefix}-{Guid.NewGuid():N}.png");
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        using (var fs = File.Create(path)) data.SaveTo(fs);
        return path;
    }
}
