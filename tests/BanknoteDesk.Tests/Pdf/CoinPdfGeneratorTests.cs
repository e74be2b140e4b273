/*
 * Renders PDFs with CoinPdfGenerator into a temporary folder that also serves as the generator's
 * static image root. It then reads them back with PdfPig: page text with whitespace removed, and
 * the number of images on a page. The constructor loads an empty string table, so labels come out
 * as their keys. Pictures are PNG files built byte by byte in Png, and the data come from Item and
 * Type.
 */
using System.Buffers.Binary;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using BanknoteDesk.Core;
using BanknoteDesk.Core.Entities;
using BanknoteDesk.Pdf;
using UglyToad.PdfPig;
using Xunit;

namespace BanknoteDesk.Tests.Pdf;

public class CoinPdfGeneratorTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("bd-pdf").FullName;
    private readonly CoinPdfGenerator _pdf = new();

    public CoinPdfGeneratorTests()
    {
        // ImagesRoot is static, so every instance resets it to its own folder before generating;
        // Png writes into that folder and returns names relative to it.
        CoinPdfGenerator.ImagesRoot = _dir; // as the app sets it
        // No string table: the texts read back are the keys, whatever another test loaded.
        DeskSuite.Localization.Localizer.Current.Load(System.Globalization.CultureInfo.GetCultureInfo("fr-FR"), new Dictionary<string, string>());
    }

    public void Dispose() => Directory.Delete(_dir, true);

    [Theory]
    [InlineData("own", 1)]
    [InlineData("catalogue", 2)] // no photo of its own: the type's recto and verso
    [InlineData("none", 0)]
    public async Task CollectionItemSheet_HasFieldsAndPhotos(string photos, int images)
    {
        // "catalogue" gives the type its recto and verso while the item has no media. "own" gives
        // the item one picture over a type with none. "none" leaves both empty.
        var item = Item("Q.1234", 80, 120, Type(photos == "catalogue"));
        item.StorageLocation = new StorageLocation { Name = "Album 2" };
        if (photos == "own") item.Media.Add(new UserMedia { FilePath = Png("mine.png") });
        var path = Path.Combine(_dir, "item.pdf");

        await _pdf.GenerateCollectionItemAsync(item, path);

        using var doc = PdfDocument.Open(path);
        // Flat drops all whitespace, so "Album 2" and "120 €" are matched as "Album2" and "120€"
        // whatever spacing the layout puts in.
        var text = Flat(doc.GetPage(1).Text);
        Assert.Contains(Flat("Cinquante francs Le Verrier"), text);
        Assert.Contains("Q.1234", text);
        Assert.Contains("Album2", text);
        Assert.Contains("120€", text);
        Assert.Equal(images, doc.GetPage(1).GetImages().Count());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task BanknoteTypeSheet_HasFieldsAndPictures(bool pictures)
    {
        var path = Path.Combine(_dir, "type.pdf");

        var type = Type(pictures);
        // With the start blank and the end "1951", the issue line reads as the key PdfIssue
        // followed directly by the end year.
        type.IssueStartDate = ""; // a blank start: the end date stands for the issue
        await _pdf.GenerateBanknoteTypeAsync(type, path);

        using var doc = PdfDocument.Open(path);
        var text = Flat(doc.GetPage(1).Text);
        Assert.Contains(Flat("Cinquante francs Le Verrier"), text);
        Assert.Contains(Flat("Tête de Cérès"), text);
        Assert.Contains("PdfIssue1951", text);
        Assert.Contains("F.17", text);
        Assert.Equal(pictures, text.Contains("PdfImages")); // the attribution line
        Assert.Equal(pictures ? 2 : 0, doc.GetPage(1).GetImages().Count());
    }

    [Fact]
    public async Task Report_HasTotalsAndGroupsByIssuer()
    {
        var tresor = Type(false);
        tresor.Issuer = new Issuer { Name = "Trésor public" };
        // Worked totals: paid 100 + 200 + nothing = 300, and estimated 150 + 250 + 400 = 800, so
        // the gain shown is +500. B-1 and B-2 share the default issuer, and T-1 has the other one.
        var items = new[] { Item("T-1", 100, 150, tresor), Item("B-1", 200, 250, Type(false)), Item("B-2", null, 400, Type(false)) };
        var path = Path.Combine(_dir, "report.pdf");

        await _pdf.GenerateCollectionReportAsync(items, path);

        using var doc = PdfDocument.Open(path);
        var text = Flat(doc.GetPage(1).Text);
        Assert.Contains("300€", text); // a missing price counts as zero
        Assert.Contains("800€", text);
        Assert.Contains("+500€", text);
        // The default issuer's group must come first, so its B-2 appears before T-1 in the page
        // text.
        Assert.True(text.IndexOf("B-2") < text.IndexOf("T-1"), "Banque de France before Trésor public");
    }

    [Fact]
    public async Task Report_OfManyItems_RunsOverPagesWithNumbers()
    {
        var type = Type(false);
        // Ninety rows with zero-padded serials S-001..S-090, so "S-090" matches only the last row,
        // which must sit on the last page.
        var items = Enumerable.Range(1, 90).Select(i => Item($"S-{i:000}", 10, 20, type)).ToList();
        var path = Path.Combine(_dir, "many.pdf");

        await _pdf.GenerateCollectionReportAsync(items, path);

        using var doc = PdfDocument.Open(path);
        var n = doc.NumberOfPages;
        Assert.True(n > 1);
        foreach (var page in doc.GetPages())
        {
            var text = Flat(page.Text);
            Assert.Contains("BANKNOTEDESK", text);
            // Every page carries the product name and "page/total", e.g. "2/3" on the second of
            // three pages once whitespace is removed.
            Assert.Contains($"{page.Number}/{n}", text);
        }
        Assert.Contains("S-090", Flat(doc.GetPage(n).Text));
    }

    /// <summary>
    /// \s also matches non-breaking and other Unicode spaces, which a number format may place
    /// before the currency sign.
    /// </summary>
    private static string Flat(string s) => Regex.Replace(s, @"\s+", "");

    /// <summary>
    /// Each item carries its type both as CatalogItemId and as the CatalogType object itself.
    /// </summary>
    private static CollectionItem Item(string serial, decimal? paid, decimal? estimate, BanknoteType type) => new()
    {
        SerialNumber = serial, GradeCode = "TTB", PurchasePrice = paid, PurchaseCurrency = "EUR",
        EstimatedValue = estimate, CatalogItemId = type.Id, CatalogType = type,
        PersonalNotes = "Achetée à la bourse de Paris, petit pli central.",
    };

    /// <summary>
    /// Every call builds a new type and, when pictures is true, writes recto.png and verso.png
    /// again with the same attribution on both.
    /// </summary>
    private BanknoteType Type(bool pictures) => new()
    {
        Title = "Cinquante francs Le Verrier", DenominationDisplay = "50 francs", DenominationValue = 50,
        IssueStartDate = "1946", IssueEndDate = "1951", WidthMm = 172, HeightMm = 92,
        Country = new Country { NameFr = "France" }, Issuer = new Issuer { Name = "Banque de France" },
        WatermarkDescription = "Tête de Cérès", FrontDescription = "Portrait d'Urbain Le Verrier.",
        BackDescription = "Le Verrier et l'Observatoire de Paris.",
        ReferenceNumbers = [new BanknoteReferenceNumber { ReferenceNumber = "F.17" }],
        Media = pictures
            ? [new MediaAsset { Side = BanknoteSide.Front, FilePath = Png("recto.png"), AttributionText = "Musée" },
               new MediaAsset { Side = BanknoteSide.Back, FilePath = Png("verso.png"), AttributionText = "Musée" }]
            : [],
    };

    /// <summary>Writes a small RGB PNG under the images folder and returns its relative path.</summary>
    private string Png(string name, int w = 120, int h = 64)
    {
        // Each of the h rows starts with filter byte 0 (no filter) followed by w RGB triples. Red
        // rises with x (x * 2, up to 238 at w = 120) and green with y (y * 4, up to 252 at h =
        // 64), so both stay within a byte at the default size.
        var raw = new MemoryStream();
        for (var y = 0; y < h; y++)
        {
            raw.WriteByte(0);
            for (var x = 0; x < w; x++) raw.Write([(byte)(x * 2), (byte)(y * 4), 160]);
        }
        var z = new MemoryStream();
        // leaveOpen true keeps z readable after the using block disposes the zlib stream, which is
        // when its compressed output is flushed.
        using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw.ToArray());
        var png = new MemoryStream();
        // The fixed eight-byte PNG file signature.
        png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
        // A chunk is its data length in big-endian, the four-letter type and the data, then a
        // CRC-32 over type and data but not over the length.
        void Chunk(string type, byte[] data)
        {
            byte[] td = [.. Encoding.ASCII.GetBytes(type), .. data];
            png.Write(Be(data.Length));
            png.Write(td);
            png.Write(Be((int)Crc(td)));
        }
        // IHDR holds width, height, bit depth 8 and colour type 2 (truecolour RGB), then
        // compression, filter and interlace methods 0.
        Chunk("IHDR", [.. Be(w), .. Be(h), 8, 2, 0, 0, 0]);
        Chunk("IDAT", z.ToArray());
        Chunk("IEND", []);
        File.WriteAllBytes(Path.Combine(_dir, name), png.ToArray());
        return name;
    }

    /// <summary>
    /// Writes v as four bytes, most significant first, the byte order PNG uses for lengths, sizes
    /// and CRCs.
    /// </summary>
    private static byte[] Be(int v) { var b = new byte[4]; BinaryPrimitives.WriteInt32BigEndian(b, v); return b; }

    private static uint Crc(byte[] d)
    {
        // Standard CRC-32 computed bit by bit with the reflected polynomial: start at all ones,
        // shift each bit out, and invert at the end.
        var c = ~0u;
        foreach (var b in d)
        {
            c ^= b;
            // 0u - (c & 1) is all ones when the low bit is set and 0 otherwise, so the polynomial
            // is XORed in only for a set bit, without a branch.
            for (var k = 0; k < 8; k++) c = (c >> 1) ^ (0xEDB88320u & (0u - (c & 1)));
        }
        return ~c;
    }
}
