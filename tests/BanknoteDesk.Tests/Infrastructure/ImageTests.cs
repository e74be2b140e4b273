/*
 * Exercises the image helpers against pictures drawn by Pictures. The tests cover cropping by
 * fractions of the picture, clearing a uniform ground around a subject, and ranking reference
 * pictures against a photo. They also cover the null or empty result each helper gives for a
 * missing or undecodable file. Every instance draws into its own temporary folder. The matching
 * test also points the static ImagePathResolver.ImagesRoot at that folder before passing paths
 * relative to it.
 */
using Xunit;
using BanknoteDesk.Core.Recognition;
using BanknoteDesk.Infrastructure;
using SkiaSharp;

namespace BanknoteDesk.Tests.Infrastructure;

public class ImageTests
{
    private readonly string _dir = Pictures.TempDir();

    /// <summary>
    /// Worked cases on the 200 × 100 picture. (0.25, 0.5, 0.5, 0.5) covers pixels 50..150 by
    /// 50..100, so 100 × 50. (0.5, 0.5, 1, 1) asks for 200 × 100 from (100, 50) and keeps the 100 ×
    /// 50 that lies inside. (-0.2, 0, 0.5, 1) spans -40..60 and keeps 0..60, so 60 × 100.
    /// </summary>
    [Theory]
    [InlineData(0.25, 0.5, 0.5, 0.5, 100, 50)]
    [InlineData(0.5, 0.5, 1.0, 1.0, 100, 50)]   // clamped at the right and bottom edges
    [InlineData(-0.2, 0.0, 0.5, 1.0, 60, 100)]  // clamped at the left edge
    public void Crop_TakesTheRelativeRectangleClampedToThePicture(double x, double y, double w, double h, int ew, int eh)
    {
        var src = Pictures.Note(Path.Combine(_dir, "n.png"), SKColors.DarkGreen, SKColors.Orange, 200, 100);
        using var crop = Pictures.Read(new ImageCropper().CropToTemp(src, x, y, w, h));
        Assert.Equal((ew, eh), (crop.Width, crop.Height));
    }

    [Fact]
    public void BackgroundRemoval_ClearsTheBorderAndKeepsTheSubject()
    {
        // With margin 0.15 on 400 × 200 the note covers 60..340 by 30..170. (2, 2) and (399, 100)
        // are ground and (200, 100) is the dark panel. (280, 100) lies in the white disc centred
        // at x 256 with radius 42, so light pixels inside the note must stay opaque.
        var src = Pictures.Note(Path.Combine(_dir, "photo.png"), SKColors.DarkGreen, SKColors.Orange,
            ground: new SKColor(225, 220, 200), margin: 0.15f);
        var outPath = new ImageBackgroundRemover().RemoveBackgroundToTemp(src);
        using var bmp = Pictures.Read(outPath);
        Assert.Equal((400, 200), (bmp.Width, bmp.Height));
        Assert.Equal(0, bmp.GetPixel(2, 2).Alpha);
        Assert.Equal(0, bmp.GetPixel(399, 100).Alpha);
        Assert.Equal(255, bmp.GetPixel(200, 100).Alpha);
        Assert.Equal(255, bmp.GetPixel(280, 100).Alpha); // the white disc inside the note stays
    }

    [Fact]
    public void TwoSidedMatch_RanksTheSamePictureFirst_WithOnePhotoMissing()
    {
        ImagePathResolver.ImagesRoot = _dir;
        Directory.CreateDirectory(Path.Combine(_dir, "reference"));
        // The broken entry names a text file with a picture extension and sits second in the list,
        // so the ranking has to pass over it and still return two matches.
        var (a, b, c, broken) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
        Pictures.Note(Path.Combine(_dir, "reference", "a.png"), SKColors.DarkGreen, SKColors.Orange);
        Pictures.Note(Path.Combine(_dir, "reference", "b.png"), SKColors.Navy, SKColors.Gold);
        Pictures.Note(Path.Combine(_dir, "reference", "c.png"), SKColors.Maroon, SKColors.LightBlue);
        File.WriteAllText(Path.Combine(_dir, "reference", "x.png"), "not a picture");
        // The photo repeats the colours of a.png at 300 × 150, so the match has to hold across a
        // change of scale.
        var photo = Pictures.Note(Path.Combine(_dir, "photo.png"), SKColors.DarkGreen, SKColors.Orange, 300, 150);
        CoinSidedEntry Entry(Guid id, string file) => new(id, [$"reference/{file}"], []);

        // The second photo is passed as null!; with topN 2 only the best two readable pictures
        // come back, and the first must be strictly more similar than the next.
        var matches = new CoinRecognitionService().MatchTwoSided(photo, null!,
            [Entry(b, "b.png"), Entry(broken, "x.png"), Entry(a, "a.png"), Entry(c, "c.png")], topN: 2);

        Assert.Equal(2, matches.Count);
        Assert.Equal(a, matches[0].CoinTypeId);
        Assert.True(matches[0].Similarity > matches[1].Similarity);
    }

    [Theory]
    [InlineData("missing.png")]
    [InlineData("text.png")]
    public void UnreadablePicture_GivesNullOrNoMatch(string file)
    {
        var path = Path.Combine(_dir, file);
        // The text file is written in both cases, so "missing.png" names no file while "text.png"
        // holds text; every helper must give null, and Match an empty list, for either one.
        File.WriteAllText(Path.Combine(_dir, "text.png"), "not a picture");
        Assert.Null(new ImageCropper().CropToTemp(path, 0, 0, 1, 1));
        Assert.Null(new ImageBackgroundRemover().RemoveBackgroundToTemp(path));
        Assert.Empty(new CoinRecognitionService().Match(path, [new CoinImageEntry(Guid.NewGuid(), path)]));
    }

    [Fact]
    public void BackgroundRemoval_OfAPlainPicture_GivesNull()
    {
        // White panels and a white disc on a white ground leave no subject to separate, and the
        // remover answers null instead of a picture.
        var plain = Pictures.Note(Path.Combine(_dir, "plain.png"), SKColors.White, SKColors.White);
        Assert.Null(new ImageBackgroundRemover().RemoveBackgroundToTemp(plain));
    }
}
