/*
 * Cuts a rectangle, given as fractions of the photo, out of a picture and writes it as a temporary
 * PNG.
 */
using BanknoteDesk.Core.Images;
using SkiaSharp;

namespace BanknoteDesk.Infrastructure;

public sealed class ImageCropper : IImageCropper
{
    /// <summary>Null when the picture cannot be read or the rectangle holds no pixel.</summary>
    public string CropToTemp(string sourcePath, double relX, double relY, double relW, double relH)
    {
        using var bmp = SkiaImages.Load(sourcePath);
        if (bmp is null) return null!;
        // Fractions are clamped to 0..1 and rounded; for example 0.25 of an 800-pixel width gives
        // 200.
        int Px(double rel, int size) => (int)Math.Round(Math.Clamp(rel, 0, 1) * size);
        var rect = new SKRectI(Px(relX, bmp.Width), Px(relY, bmp.Height),
            Px(relX + relW, bmp.Width), Px(relY + relH, bmp.Height));
        // A rectangle that collapses to zero width or height, as when the whole frame lies off the
        // photo, yields null.
        if (rect.Width < 1 || rect.Height < 1) return null!;
        using var image = SKImage.FromBitmap(bmp);
        using var sub = image.Subset(rect);
        return sub is null ? null! : SkiaImages.SaveTempPng(sub, "crop");
    }
}
