// Stand-in for QuestPDF (the fluent PDF layout library), which is not to be had here: the public
// types and members that BanknoteDesk's CoinPdfGenerator calls, written from those calls. The
// descriptors build a tree of elements (Layout.cs) that is laid out and drawn with PDFsharp.
using QuestPDF.Elements;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF
{
    public static class Settings
    {
        /// <summary>Must be set before a document is generated, as in the library.</summary>
        public static LicenseType? License { get; set; }
    }
}

namespace QuestPDF.Infrastructure
{
    public enum LicenseType { Community, Professional, Enterprise }

    /// <summary>A slot that takes one element.</summary>
    public interface IContainer { }

    public interface IDocumentContainer
    {
        void Page(Action<Fluent.PageDescriptor> handler);
    }

    /// <summary>Text style; unset values come from the page default, then from the library default.</summary>
    public sealed record TextStyle
    {
        internal float? Size { get; init; }
        internal string? Color { get; init; }
        internal bool? Bold { get; init; }
        internal bool? Italic { get; init; }
        internal float? Spacing { get; init; }

        internal TextStyle Over(TextStyle d) => new()
        {
            Size = Size ?? d.Size ?? 12, Color = Color ?? d.Color ?? "#000000", Bold = Bold ?? d.Bold ?? false,
            Italic = Italic ?? d.Italic ?? false, Spacing = Spacing ?? d.Spacing ?? 0
        };
    }
}

namespace QuestPDF.Helpers
{
    /// <summary>Page size in points.</summary>
    public sealed record PageSize(float Width, float Height);

    public static class PageSizes
    {
        public static PageSize A4 => new(595.28f, 841.89f);
    }
}

namespace QuestPDF.Fluent
{
    public sealed class Document : IDocumentContainer
    {
        private readonly List<PageDescriptor> _pages = [];

        public static Document Create(Action<IDocumentContainer> handler)
        {
            var d = new Document();
            handler(d);
            return d;
        }

        void IDocumentContainer.Page(Action<PageDescriptor> handler)
        {
            var p = new PageDescriptor();
            handler(p);
            _pages.Add(p);
        }

        /// <summary>Lays the pages out twice: the first pass counts the pages for TotalPages.</summary>
        public void GeneratePdf(string filePath)
        {
            if (Settings.License is null)
                throw new InvalidOperationException("QuestPDF: set QuestPDF.Settings.License before generating a document.");
            var total = 0;
            for (var pass = 0; pass < 2; pass++)
            {
                using var pdf = new PdfSharp.Pdf.PdfDocument();
                var c = new Ctx { Total = total };
                foreach (var p in _pages) p.Render(pdf, c);
                total = c.Page;
                if (pass == 1) pdf.Save(filePath);
            }
        }
    }

    public sealed class PageDescriptor
    {
        private readonly Slot _header = new(), _content = new(), _footer = new();
        private float _margin;
        private PageSize _size = PageSizes.A4;
        private TextStyle _style = new();

        public void Margin(float value) => _margin = value;
        public void Size(PageSize size) => _size = size;
        public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => _style = handler(new TextStyle());
        public IContainer Header() => _header;
        public IContainer Content() => _content;
        public IContainer Footer() => _footer;

        /// <summary>Adds pages until the content is drawn to its end; header and footer go on each.</summary>
        internal void Render(PdfSharp.Pdf.PdfDocument pdf, Ctx c)
        {
            c.Style = _style;
            float w = _size.Width - 2 * _margin, big = _size.Height;
            while (true)
            {
                var page = pdf.AddPage();
                page.Width = PdfSharp.Drawing.XUnit.FromPoint(_size.Width);
                page.Height = PdfSharp.Drawing.XUnit.FromPoint(_size.Height);
                using var g = PdfSharp.Drawing.XGraphics.FromPdfPage(page);
                c.G = g;
                c.Page++;
                var hh = _header.Measure(c, w, big).H;
                var fh = _footer.Measure(c, w, big).H;
                _header.Draw(c, _margin, _margin, w, hh);
                _footer.Draw(c, _margin, _size.Height - _margin - fh, w, fh);
                var m = _content.Measure(c, w, _size.Height - 2 * _margin - hh - fh);
                if (m.Fit == Fit.Wrap)
                    throw new InvalidOperationException("QuestPDF: an element does not fit on an empty page.");
                _content.Draw(c, _margin, _margin + hh, w, m.H);
                if (m.Fit == Fit.Full) return;
            }
        }
    }

    public sealed class ColumnDescriptor
    {
        internal readonly Column El = new();
        public void Spacing(float value) => El.Spacing = value;
        public IContainer Item() { var s = new Slot(); El.Items.Add(s); return s; }
    }

    public sealed class RowDescriptor
    {
        internal readonly Row El = new();
        public IContainer RelativeItem(float size = 1) => Add(size, false);
        public IContainer ConstantItem(float size) => Add(size, true);
        private Slot Add(float size, bool constant) { var s = new Slot(); El.Items.Add((new(size, constant), s)); return s; }
    }

    public sealed class TableDescriptor
    {
        internal readonly Table El = new();
        public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(new(El.Columns));
        public void Header(Action<TableCellDescriptor> handler) => handler(new(El.Header));
        public IContainer Cell() { var s = new Slot(); El.Cells.Add(s); return s; }
    }

    public sealed class TableColumnsDefinitionDescriptor
    {
        private readonly List<Share> _columns;
        internal TableColumnsDefinitionDescriptor(List<Share> columns) => _columns = columns;
        public void RelativeColumn(float size = 1) => _columns.Add(new(size, false));
        public void ConstantColumn(float size) => _columns.Add(new(size, true));
    }

    public sealed class TableCellDescriptor
    {
        private readonly List<Slot> _cells;
        internal TableCellDescriptor(List<Slot> cells) => _cells = cells;
        public IContainer Cell() { var s = new Slot(); _cells.Add(s); return s; }
    }

    public sealed class TextDescriptor
    {
        internal readonly TextEl El = new();
        public TextSpanDescriptor Span(string? text) => Add(new Span { Text = text ?? "" });
        public TextSpanDescriptor CurrentPageNumber() => Add(new Span { Kind = SpanKind.Page });
        public TextSpanDescriptor TotalPages() => Add(new Span { Kind = SpanKind.Total });
        private TextSpanDescriptor Add(Span s) { El.Spans.Add(s); return new(s); }
    }

    public sealed class TextSpanDescriptor
    {
        private readonly Span _s;
        internal TextSpanDescriptor(Span s) => _s = s;
        private TextSpanDescriptor With(Func<TextStyle, TextStyle> f) { _s.Style = f(_s.Style); return this; }
        public TextSpanDescriptor FontSize(float value) => With(s => s with { Size = value });
        public TextSpanDescriptor FontColor(string color) => With(s => s with { Color = color });
        public TextSpanDescriptor Bold() => With(s => s with { Bold = true });
        public TextSpanDescriptor Italic() => With(s => s with { Italic = true });
        /// <summary>Extra space after each letter, as a fraction of the font size.</summary>
        public TextSpanDescriptor LetterSpacing(float value) => With(s => s with { Spacing = value });
    }

    /// <summary>
    /// Pictures here are always scaled to fit their area, so FitArea changes nothing; in QuestPDF
    /// an image is scaled to the width of its container unless FitArea or another scaling call is
    /// made.
    /// </summary>
    public sealed class ImageDescriptor
    {
        internal ImageDescriptor() { }
        /// <summary>Scales the picture to fit the area, keeping its proportions (the only mode here).</summary>
        public ImageDescriptor FitArea() => this;
    }

    public sealed class LineDescriptor
    {
        private readonly Line _line;
        internal LineDescriptor(Line line) => _line = line;
        public LineDescriptor LineColor(string color) { _line.Color = color; return this; }
    }

    public static class TextStyleExtensions
    {
        public static TextStyle FontSize(this TextStyle s, float value) => s with { Size = value };
        public static TextStyle FontColor(this TextStyle s, string color) => s with { Color = color };
    }

    public static class ElementExtensions
    {
        private static T Put<T>(IContainer c, T e) where T : Element { ((Slot)c).Child = e; return e; }

        public static void Column(this IContainer c, Action<ColumnDescriptor> handler)
        { var d = new ColumnDescriptor(); handler(d); Put(c, d.El); }

        public static void Row(this IContainer c, Action<RowDescriptor> handler)
        { var d = new RowDescriptor(); handler(d); Put(c, d.El); }

        public static void Table(this IContainer c, Action<TableDescriptor> handler)
        { var d = new TableDescriptor(); handler(d); Put(c, d.El); }

        public static TextSpanDescriptor Text(this IContainer c, string? text)
        { var d = new TextDescriptor(); Put(c, d.El); return d.Span(text); }

        public static void Text(this IContainer c, Action<TextDescriptor> handler)
        { var d = new TextDescriptor(); handler(d); Put(c, d.El); }

        public static IContainer Padding(this IContainer c, float v) => Put(c, new Padding(v, v, v, v));
        public static IContainer PaddingTop(this IContainer c, float v) => Put(c, new Padding(0, v, 0, 0));
        public static IContainer PaddingVertical(this IContainer c, float v) => Put(c, new Padding(0, v, 0, v));
        public static IContainer PaddingHorizontal(this IContainer c, float v) => Put(c, new Padding(v, 0, v, 0));
        public static IContainer Background(this IContainer c, string color) => Put(c, new Background { Color = color });
        /// <summary>
        /// Border hands back the Border element itself, which is what lets a following BorderColor
        /// cast the container; in this stub, BorderColor on any container not made by Border throws
        /// an invalid cast, while the library's BorderColor can be called on any container.
        /// </summary>
        public static IContainer Border(this IContainer c, float width) => Put(c, new Border { Thickness = width });
        /// <summary>Colours the border made just before (Border(w).BorderColor(c)).</summary>
        public static IContainer BorderColor(this IContainer c, string color) { ((Border)c).Color = color; return c; }
        public static IContainer Height(this IContainer c, float value) => Put(c, new FixedHeight { H = value });
        public static IContainer AlignRight(this IContainer c) => Put(c, new AlignRight());
        public static LineDescriptor LineHorizontal(this IContainer c, float thickness) => new(Put(c, new Line { T = thickness }));
        public static ImageDescriptor Image(this IContainer c, string filePath)
        { Put(c, new ImageEl(PdfSharp.Drawing.XImage.FromFile(filePath))); return new(); }
    }
}
