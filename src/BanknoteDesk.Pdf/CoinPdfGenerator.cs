/*
 * Builds A4 PDFs with QuestPDF in three layouts: a sheet for one collection item, a reference
 * sheet for a catalog banknote type, and a paged inventory report with totals. Each public method
 * first works out its display strings, taking item values over catalog values through Coalesce and
 * dates through DateRange. It then describes the header, content and footer inside Document.Create
 * and writes the file with GeneratePdf before returning an already completed task. Image paths
 * from both layouts pass through ResolvePath and ResolvedExists against the static ImagesRoot, and
 * every label and number follows the localizer's current strings and culture.
 */
using BanknoteDesk.Core;
using BanknoteDesk.Core.Entities;
using BanknoteDesk.Core.Pdf;
using DeskSuite.Localization;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System.Globalization;

namespace BanknoteDesk.Pdf;

public class CoinPdfGenerator : ICoinPdfGenerator
{
    /// <summary>
    /// Palette shared by all three layouts: Navy for body text and table headers, Bronze for the
    /// brand line and section titles, Muted for labels, rules and footers.
    /// </summary>
    private const string Navy = "#1B2A4A";
    private const string Bronze = "#B0894F";
    private const string Muted = "#6B7688";

    /// <summary>
    /// All number formatting and the issuer sort follow the localizer's current culture.
    /// </summary>
    private static CultureInfo Culture => Localizer.Current.Culture;
    /// <summary>
    /// Every visible label goes through this lookup, so the sheets follow whatever language the
    /// localizer currently has.
    /// </summary>
    private static string T(string key) => Localizer.Current[key];

    static CoinPdfGenerator()
    {
        // Runs once, before any member of the class is used, so the QuestPDF license is set before
        // the first document is generated.
        QuestPDF.Settings.License = LicenseType.Community;
    }

    /// <summary>
    /// Base folder for relative media paths; while it is null, relative paths are handed on
    /// unchanged and resolve against the process working directory.
    /// </summary>
    public static string? ImagesRoot { get; set; }

    /// <summary>
    /// Blank input gives null, a rooted path comes back as is, and a relative one is joined to
    /// ImagesRoot; for example "notes/a.jpg" under root "/data" becomes "/data/notes/a.jpg".
    /// </summary>
    private static string? ResolvePath(string? p)
    {
        if (string.IsNullOrWhiteSpace(p)) return null;
        if (System.IO.Path.IsPathRooted(p)) return p;
        return ImagesRoot != null ? System.IO.Path.Combine(ImagesRoot, p) : p;
    }

    /// <summary>
    /// True only when the path resolves and a file exists there; the image lists are filtered with
    /// it before any path reaches QuestPDF.
    /// </summary>
    private static bool ResolvedExists(string? p)
    {
        var r = ResolvePath(p);
        return r != null && System.IO.File.Exists(r);
    }

    /// <summary>
    /// The item's own fields win whenever they are not blank; the linked catalog type, which may be
    /// null, fills the gaps.
    /// </summary>
    public Task GenerateCollectionItemAsync(CollectionItem item, string targetPath, CancellationToken ct = default)
    {
        var t = item.CatalogType;

        var denomination = Coalesce(item.Denomination, t?.DenominationLocalized);
        var issuer = Coalesce(item.Authority, t?.IssuerLocalized);
        var material = CatalogTerms.Material(Coalesce(item.Material, t?.Material));
        var description = Coalesce(item.Description, t?.FrontDescription);
        // Dimensions appear only when both measures are known; a width of 150 and a height of 75
        // give "150 × 75 mm".
        var dimensions = t?.WidthMm is { } w && t.HeightMm is { } h ? $"{w} × {h} mm" : null;
        // A printed date stored on the item takes precedence over the catalog's issue range.
        var dateStr = !string.IsNullOrWhiteSpace(item.PrintedDate)
            ? item.PrintedDate
            : DateRange(t?.IssueStartDate, t?.IssueEndDate);

        // Authority is tried before the type's title, and the generic specimen label is used when
        // both are blank.
        var title = Coalesce(item.Authority, t?.TitleLocalized) ?? T("PdfSpecimen");
        // Blank parts are dropped before joining, so "100 francs", a blank issuer and "1950" give
        // "100 francs — 1950"; if every part is blank the result is empty and the subtitle line is
        // skipped.
        var subtitle = string.Join(" — ", new[] { denomination, issuer, dateStr }
            .Where(s => !string.IsNullOrWhiteSpace(s)));

        // The banknote's own pictures first; otherwise fall back to the catalog
        // type's reference photos.
        var imagePaths = item.Media
            .Where(i => ResolvedExists(i.FilePath))
            .OrderBy(i => i.SortOrder)
            .Select(i => ResolvePath(i.FilePath)!)
            .Take(2)
            .ToList();
        // At most two of the item's own pictures are used, and only files that exist are kept.
        // When none exist, the catalog's recto/verso pick is used instead, which can hold one or
        // two images, or none for a null type.
        if (imagePaths.Count == 0)
            imagePaths = CatalogRectoVerso(t).Select(i => ResolvePath(i.FilePath)!).ToList();

        // The layout is only described inside the lambda; GeneratePdf renders it and writes the
        // file synchronously before the method returns.
        Document.Create(doc =>
        {
            doc.Page(page =>
            {
                page.Margin(40);
                page.Size(PageSizes.A4);
                page.DefaultTextStyle(x => x.FontSize(11).FontColor(Navy));

                page.Header().Column(col =>
                {
                    col.Item().Text("BANKNOTEDESK").FontSize(13).Bold().FontColor(Bronze).LetterSpacing(0.2f);
                    col.Item().Text(T("PdfCollectionSheet")).FontSize(9).FontColor(Muted);
                    col.Item().PaddingTop(6).LineHorizontal(1).LineColor(Bronze);
                });

                page.Content().PaddingVertical(16).Column(col =>
                {
                    col.Spacing(14);

                    // Photos, when there are any
                    ImageRow(col, imagePaths, 180);

                    // Heading
                    col.Item().Column(c =>
                    {
                        c.Item().Text(title).FontSize(22).Bold();
                        if (!string.IsNullOrWhiteSpace(subtitle))
                            c.Item().Text(subtitle).FontSize(12).FontColor(Muted);
                    });

                    // Identification and cataloguing
                    col.Item().Column(c =>
                    {
                        // Info skips blank values, so the block lists only the fields that are
                        // known, with no empty rows.
                        c.Spacing(4);
                        Info(c, T("PdfDenomination"), denomination);
                        Info(c, T("PdfIssuer"), issuer);
                        Info(c, T("PdfCountry"), t?.CountryLocalized);
                        Info(c, T("PdfMaterial"), material);
                        Info(c, T("PdfPrintDate"), dateStr);
                        Info(c, T("PdfDimensions"), dimensions);
                        Info(c, T("PdfWatermark"), t?.WatermarkDescription);
                        Info(c, T("PdfSerialNumber"), item.SerialNumber);
                        Info(c, T("PdfAlphabet"), item.Alphabet);
                        Info(c, T("PdfGrade"), CatalogTerms.Grade(item.GradeCode));
                        // Shows the grading company, or the certificate number only when the
                        // company is blank; the two are never printed together.
                        Info(c, T("PdfCertification"), Coalesce(item.GradingCompany, item.CertificateNumber));
                        Info(c, T("PdfStorage"), item.StorageLocation?.Name);
                        // The paid price is followed by the currency exactly as stored, while the
                        // estimate on the next row is always suffixed with the euro sign.
                        Info(c, T("PdfPricePaid"), item.PurchasePrice is { } p
                            ? $"{p.ToString(Culture)} {item.PurchaseCurrency}"
                            : null);
                        Info(c, T("PdfEstimatedValueIndicative"), item.EstimatedValue is { } ev
                            ? $"{ev.ToString(Culture)} €" : null);
                        // Only the first catalog reference number is shown.
                        Info(c, T("PdfReference"), t?.ReferenceNumbers.FirstOrDefault()?.ReferenceNumber);
                    });

                    // Descriptions
                    if (!string.IsNullOrWhiteSpace(description))
                    {
                        col.Item().Column(c =>
                        {
                            c.Item().PaddingTop(6).Text(T("PdfDescription")).FontSize(13).Bold().FontColor(Bronze);
                            c.Item().Text(description);
                            // The back description sits inside the description section, so it is
                            // printed only when a front or item description exists.
                            if (!string.IsNullOrWhiteSpace(t?.BackDescription))
                                c.Item().PaddingTop(2).Text(T("PdfBackLabel") + t!.BackDescription).FontColor(Muted);
                        });
                    }

                    // Personal notes
                    if (!string.IsNullOrWhiteSpace(item.PersonalNotes))
                    {
                        col.Item().Column(c =>
                        {
                            c.Item().PaddingTop(6).Text(T("PdfNotes")).FontSize(13).Bold().FontColor(Bronze);
                            c.Item().Text(item.PersonalNotes!);
                        });
                    }
                });

                page.Footer().Column(col =>
                {
                    col.Item().PaddingTop(6).LineHorizontal(0.5f).LineColor(Muted);
                    col.Item().PaddingTop(4).Text(T("PdfExportedFrom")).FontSize(8).FontColor(Muted);
                });
            });
        }).GeneratePdf(targetPath);

        return Task.CompletedTask;
    }

    public Task GenerateBanknoteTypeAsync(BanknoteType t, string targetPath, CancellationToken ct = default)
    {
        // Tests the raw Title length but prints the localized title, so Title must be non-null
        // here.
        var title = t.Title.Length > 0 ? t.TitleLocalized : T("PdfBanknoteType");
        var subtitle = string.Join(" — ", new[] { t.DenominationLocalized, t.IssuerLocalized,
                                                  DateRange(t.IssueStartDate, t.IssueEndDate) }
            .Where(s => !string.IsNullOrWhiteSpace(s)));
        var images = CatalogRectoVerso(t);

        Document.Create(doc =>
        {
            doc.Page(page =>
            {
                page.Margin(40);
                page.Size(PageSizes.A4);
                page.DefaultTextStyle(x => x.FontSize(11).FontColor(Navy));

                page.Header().Column(col =>
                {
                    col.Item().Text("BANKNOTEDESK").FontSize(13).Bold().FontColor(Bronze).LetterSpacing(0.2f);
                    col.Item().Text(T("PdfReferenceSheet")).FontSize(9).FontColor(Muted);
                    col.Item().PaddingTop(6).LineHorizontal(1).LineColor(Bronze);
                });

                page.Content().PaddingVertical(16).Column(col =>
                {
                    col.Spacing(14);
                    // Uses the same recto/verso pick as the item fallback, at a height of 200
                    // rather than 180.
                    ImageRow(col, images.Select(i => ResolvePath(i.FilePath)!).ToList(), 200);

                    col.Item().Column(c =>
                    {
                        c.Item().Text(title).FontSize(22).Bold();
                        if (!string.IsNullOrWhiteSpace(subtitle)) c.Item().Text(subtitle).FontSize(12).FontColor(Muted);
                    });

                    col.Item().Column(c =>
                    {
                        c.Spacing(4);
                        Info(c, T("PdfDenomination"), t.DenominationLocalized);
                        Info(c, T("PdfIssuer"), t.IssuerLocalized);
                        Info(c, T("PdfCategory"), t.CategoryLabel);
                        Info(c, T("PdfIssue"), DateRange(t.IssueStartDate, t.IssueEndDate));
                        Info(c, T("PdfDimensions"), t.WidthMm is { } w && t.HeightMm is { } h ? $"{w} × {h} mm" : null);
                        Info(c, T("PdfWatermark"), t.WatermarkDescription);
                        Info(c, T("PdfReference"), t.ReferenceNumbers.FirstOrDefault()?.ReferenceNumber);
                    });

                    // The section appears if either side has text, and each side present gets its
                    // own front or back label.
                    if (!string.IsNullOrWhiteSpace(t.FrontDescription) || !string.IsNullOrWhiteSpace(t.BackDescription))
                    {
                        col.Item().Column(c =>
                        {
                            c.Item().PaddingTop(6).Text(T("PdfDescription")).FontSize(13).Bold().FontColor(Bronze);
                            if (!string.IsNullOrWhiteSpace(t.FrontDescription))
                                c.Item().Text(T("PdfFrontLabel") + t.FrontDescription);
                            if (!string.IsNullOrWhiteSpace(t.BackDescription))
                                c.Item().Text(T("PdfBackLabel") + t.BackDescription);
                        });
                    }

                    // Attribution of illustrations when a recto/verso image carries one
                    var attributions = images.Select(i => i.AttributionText)
                        .Where(a => !string.IsNullOrWhiteSpace(a)).Distinct().ToList();
                    // Credits come only from the images actually shown; Distinct keeps a credit
                    // shared by recto and verso from being printed twice, and the joined text is
                    // placed into the "PdfImages" format string.
                    if (attributions.Count > 0)
                    {
                        col.Item().Text(DeskSuite.Localization.Localizer.Current.Format(
                            "PdfImages", string.Join(" ; ", attributions))).FontSize(8).FontColor(Muted);
                    }
                });

                page.Footer().Column(col =>
                {
                    col.Item().PaddingTop(6).LineHorizontal(0.5f).LineColor(Muted);
                    col.Item().PaddingTop(4).Text(T("PdfExportedFrom")).FontSize(8).FontColor(Muted);
                });
            });
        }).GeneratePdf(targetPath);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Rows are sorted case-insensitively by issuer under the current culture, with items lacking a
    /// catalog type sorted under the key "~", then by denomination value, where a missing type
    /// counts as 0.
    /// </summary>
    public Task GenerateCollectionReportAsync(IReadOnlyList<CollectionItem> items, string targetPath, CancellationToken ct = default)
    {
        // Grouped by issuer then denomination — a list ordered by acquisition
        // date means nothing to someone reading their own catalogue.
        var ordered = items
            .OrderBy(c => c.CatalogType?.IssuerLocalized ?? "~", StringComparer.Create(Culture, true))
            .ThenBy(c => c.CatalogType?.DenominationValue ?? 0)
            .ToList();

        // Missing prices and estimates count as zero in the totals; purchases 120 and none with
        // estimates 200 and 50 give totals 120 and 250 and a gap of 130.
        decimal totalPurchase = items.Sum(c => c.PurchasePrice ?? 0);
        decimal totalEstimated = items.Sum(c => c.EstimatedValue ?? 0);
        decimal ecart = totalEstimated - totalPurchase;

        Document.Create(doc =>
        {
            doc.Page(page =>
            {
                page.Margin(40);
                page.Size(PageSizes.A4);
                page.DefaultTextStyle(x => x.FontSize(10).FontColor(Navy));

                page.Header().Column(col =>
                {
                    col.Item().Text("BANKNOTEDESK").FontSize(13).Bold().FontColor(Bronze).LetterSpacing(0.2f);
                    col.Item().Text(T("PdfCollectionReport")).FontSize(9).FontColor(Muted);
                    col.Item().PaddingTop(6).LineHorizontal(1).LineColor(Bronze);
                });

                page.Content().PaddingVertical(14).Column(col =>
                {
                    col.Spacing(14);

                    // Summary figures
                    col.Item().Row(row =>
                    {
                        Metric(row, T("PdfBanknotesInCollection"), items.Count.ToString("N0", Culture));
                        Metric(row, T("PdfAcquisitionCost"), Money(totalPurchase));
                        Metric(row, T("PdfEstimatedValue"), Money(totalEstimated));
                        // Only zero or a positive gap gets an explicit "+"; a negative one already
                        // carries its minus from the number format, so +130 prints as "+130 €" and
                        // -40 as "-40 €".
                        Metric(row, T("PdfEstimatedGap"), (ecart >= 0 ? "+" : "") + Money(ecart));
                    });

                    // Detailed inventory
                    col.Item().PaddingTop(4).Text(T("PdfInventory")).FontSize(13).Bold().FontColor(Bronze);
                    // The header rows are declared through Header, so QuestPDF repeats them when
                    // the table flows onto further pages.
                    col.Item().Table(table =>
                    {
                        table.ColumnsDefinition(c =>
                        {
                            // The fixed columns take 42 + 62 + 62 = 166 points, and the rest of
                            // the width is shared 3:3:2:2 among the four relative columns.
                            c.RelativeColumn(3); // Denomination
                            c.RelativeColumn(3); // Émetteur
                            c.RelativeColumn(2); // No série
                            c.RelativeColumn(2); // Date
                            c.ConstantColumn(42); // Tenue
                            c.ConstantColumn(62); // Payé
                            c.ConstantColumn(62); // Estimé
                        });

                        table.Header(h =>
                        {
                            HeaderCell(h.Cell(), T("PdfDenomination"));
                            HeaderCell(h.Cell(), T("PdfIssuer"));
                            HeaderCell(h.Cell(), T("PdfSerialShort"));
                            HeaderCell(h.Cell(), T("PdfDate"));
                            HeaderCell(h.Cell(), T("PdfGrade"));
                            HeaderCell(h.Cell(), T("PdfPricePaid"));
                            HeaderCell(h.Cell(), T("PdfEstimatedShort"));
                        });

                        // Row backgrounds alternate white and cream, starting with white.
                        var stripe = false;
                        foreach (var c in ordered)
                        {
                            var t = c.CatalogType;
                            var bg = stripe ? "#F5F2EB" : "#FFFFFF";
                            stripe = !stripe;

                            var date = !string.IsNullOrWhiteSpace(c.PrintedDate)
                                ? c.PrintedDate
                                : DateRange(t?.IssueStartDate, t?.IssueEndDate);

                            // Cells fill the grid left to right, so these seven calls must match
                            // the seven column definitions and the header order; one call too many
                            // or too few shifts every later cell.
                            BodyCell(table, bg, t?.DenominationLocalized);
                            BodyCell(table, bg, t?.IssuerLocalized);
                            BodyCell(table, bg, c.SerialNumber);
                            BodyCell(table, bg, date);
                            // The raw grade code is shown here, while the item sheet maps it
                            // through CatalogTerms.Grade.
                            BodyCell(table, bg, c.GradeCode);
                            BodyCell(table, bg, c.PurchasePrice is { } a ? Money(a) : null);
                            BodyCell(table, bg, c.EstimatedValue is { } b ? Money(b) : null);
                        }
                    });

                    col.Item().PaddingTop(2).Text(T("PdfEstimatedFootnote"))
                        .FontSize(8).Italic().FontColor(Muted);
                });

                // The footer holds the export notice on the left and "page / total" on the right.
                page.Footer().Row(row =>
                {
                    row.RelativeItem().Text(T("PdfExportedFrom")).FontSize(8).FontColor(Muted);
                    row.ConstantItem(120).AlignRight().Text(txt =>
                    {
                        txt.CurrentPageNumber().FontSize(8).FontColor(Muted);
                        txt.Span(" / ").FontSize(8).FontColor(Muted);
                        txt.TotalPages().FontSize(8).FontColor(Muted);
                    });
                });
            });
        }).GeneratePdf(targetPath);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Rounds to whole units with the culture's group separators; in an English culture 1234.6
    /// gives "1,235 €".
    /// </summary>
    private static string Money(decimal v) => v.ToString("N0", Culture) + " €";

    /// <summary>
    /// Each box takes an equal share of the row and is followed by a 10-point spacer, so a gap also
    /// trails the last box.
    /// </summary>
    private static void Metric(RowDescriptor row, string label, string value)
    {
        row.RelativeItem().Border(1).BorderColor("#E4DECF").Padding(8).Column(c =>
        {
            c.Item().Text(label).FontSize(8).FontColor(Muted);
            c.Item().Text(value).FontSize(14).Bold();
        });
        row.ConstantItem(10);
    }

    private static void HeaderCell(IContainer container, string text)
    {
        container.Background(Navy).Padding(5)
            .Text(text).FontSize(8).Bold().FontColor("#FFFFFF");
    }

    /// <summary>
    /// Blank values print as an em dash, so every cell is still emitted and the rows stay aligned.
    /// </summary>
    private static void BodyCell(QuestPDF.Fluent.TableDescriptor table, string bg, string? value)
    {
        table.Cell().Background(bg).PaddingVertical(4).PaddingHorizontal(5)
            .Text(string.IsNullOrWhiteSpace(value) ? "—" : value).FontSize(8);
    }

    /// <summary>
    /// Blank values add nothing at all; labels sit in a fixed 170-point column, and the value takes
    /// the rest of the row.
    /// </summary>
    private static void Info(ColumnDescriptor col, string label, string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return;
        col.Item().Row(row =>
        {
            row.ConstantItem(170).Text(label).FontColor(Muted);
            row.RelativeItem().Text(value);
        });
    }

    /// <summary>Prefers the first value unless it is blank.</summary>
    private static string? Coalesce(string? a, string? b) =>
        !string.IsNullOrWhiteSpace(a) ? a : b;

    /// <summary>
    /// For one side, an existing image cleared for publication is preferred, then any existing
    /// image of that side.
    /// </summary>
    private static MediaAsset? PickSide(BanknoteType t, BanknoteSide side) =>
        t.Media.FirstOrDefault(i => i.Side == side && i.PublicationAllowed && ResolvedExists(i.FilePath))
        ?? t.Media.FirstOrDefault(i => i.Side == side && ResolvedExists(i.FilePath));

    /// <summary>One recto + one verso, falling back to the first available image.</summary>
    private static List<MediaAsset> CatalogRectoVerso(BanknoteType? t)
    {
        var result = new List<MediaAsset>();
        if (t == null) return result;
        var recto = PickSide(t, BanknoteSide.Front);
        if (recto != null) result.Add(recto);
        var verso = PickSide(t, BanknoteSide.Back);
        if (verso != null) result.Add(verso);
        // The fallback runs only when neither side was found, and it keeps the same preference: a
        // publishable existing image first, then any existing one.
        if (result.Count == 0)
        {
            var any = t.Media.FirstOrDefault(i => i.PublicationAllowed && ResolvedExists(i.FilePath))
                      ?? t.Media.FirstOrDefault(i => ResolvedExists(i.FilePath));
            if (any != null) result.Add(any);
        }
        return result;
    }

    /// <summary>
    /// An empty list adds no row. Otherwise each image gets an equal share of the width with
    /// 12-point gaps between them, and FitArea scales it to fit the box of the given height.
    /// </summary>
    private static void ImageRow(ColumnDescriptor col, IReadOnlyList<string> paths, float height)
    {
        if (paths.Count == 0) return;
        col.Item().Row(row =>
        {
            for (int i = 0; i < paths.Count; i++)
            {
                if (i > 0) row.ConstantItem(12);
                row.RelativeItem().Height(height).Image(paths[i]).FitArea();
            }
        });
    }

    /// <summary>
    /// "1950" and "1950" give "1950"; "1950" and "1960" give "1950 – 1960"; a lone "1960" gives
    /// "1960"; two blanks give an empty string, which callers treat as absent.
    /// </summary>
    private static string DateRange(string? from, string? to)
    {
        if (string.IsNullOrWhiteSpace(from) && string.IsNullOrWhiteSpace(to)) return "";
        if (!string.IsNullOrWhiteSpace(from) && !string.IsNullOrWhiteSpace(to))
            return from == to ? from! : $"{from} – {to}";
        return (string.IsNullOrWhiteSpace(from) ? to : from)!;
    }
}
