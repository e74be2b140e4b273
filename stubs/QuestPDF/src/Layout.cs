// Stand-in for QuestPDF's layout engine (see Fluent.cs): each element is measured against the space
// left on the page, then drawn with PDFsharp 6. Text wraps at word ends; columns and tables carry on
// on the next page; rows and other elements move to the next page whole. Fonts: DejaVu Sans from
// Debian's fonts-dejavu-core (/usr/share/fonts/truetype/dejavu).
using System.Globalization;
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

internal enum Fit { Full, Partial, Wrap }

/// <summary>Height an element takes in the space offered, and whether all of it fits.</summary>
internal readonly record struct Space(float H, Fit Fit)
{
    public static readonly Space Wrap = new(0, Fit.Wrap);
}

internal readonly record struct Share(float Size, bool Constant)
{
    /// <summary>Constant items take their size; relative items share what is left by weight.</summary>
    public static float[] Widths(IReadOnlyList<Share> items, float w)
    {
        var left = Math.Max(0, w - items.Where(i => i.Constant).Sum(i => i.Size));
        var rel = items.Where(i => !i.Constant).Sum(i => i.Size);
        return items.Select(i => i.Constant ? i.Size : rel > 0 ? left * i.Size / rel : 0).ToArray();
    }
}

/// <summary>What drawing needs: the page's graphics, the default style, page numbers, fonts.</summary>
internal sealed class Ctx
{
    public XGraphics G = null!;
    public TextStyle Style = new();
    public int Page, Total;
    private readonly Dictionary<(float, bool, bool), XFont> _fonts = [];

    static Ctx() => GlobalFontSettings.FontResolver ??= new DejaVuFonts();

    public XFont Font(TextStyle s)
    {
        var key = (s.Size!.Value, s.Bold!.Value, s.Italic!.Value);
        if (!_fonts.TryGetValue(key, out var f))
            _fonts[key] = f = new XFont(DejaVuFonts.Family, key.Item1, (key.Item2 ? XFontStyleEx.Bold : 0) | (key.Item3 ? XFontStyleEx.Italic : 0));
        return f;
    }

    public static XColor Color(string hex)
    {
        var v = uint.Parse(hex.TrimStart('#'), NumberStyles.HexNumber);
        return XColor.FromArgb(hex.Length <= 7 ? v | 0xFF000000 : v);
    }
}

internal sealed class DejaVuFonts : IFontResolver
{
    public const string Family = "DejaVu Sans";
    private const string Dir = "/usr/share/fonts/truetype/dejavu";

    public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic) =>
        new("DejaVuSans" + (bold || italic ? "-" : "") + (bold ? "Bold" : "") + (italic ? "Oblique" : ""));

    public byte[]? GetFont(string faceName) => File.ReadAllBytes(Path.Combine(Dir, faceName + ".ttf"));
}

internal abstract class Element
{
    protected const float Eps = 0.01f;
    public abstract Space Measure(Ctx c, float w, float h);
    /// <summary>Draws in the height that Measure gave; an element drawn in part goes on from there next time.</summary>
    public abstract void Draw(Ctx c, float x, float y, float w, float h);
    /// <summary>Width the content needs, at most w.</summary>
    public virtual float Width(Ctx c, float w) => w;
}

/// <summary>Holds one element (or none); every decorator is a slot, so the fluent calls chain.</summary>
internal class Slot : Element, IContainer
{
    public Element? Child;
    public override Space Measure(Ctx c, float w, float h) => Child?.Measure(c, w, h) ?? new(0, Fit.Full);
    public override void Draw(Ctx c, float x, float y, float w, float h) => Child?.Draw(c, x, y, w, h);
    public override float Width(Ctx c, float w) => Child?.Width(c, w) ?? 0;
}

internal sealed class Padding(float l, float t, float r, float b) : Slot
{
    public override Space Measure(Ctx c, float w, float h)
    {
        var m = base.Measure(c, w - l - r, h - t - b);
        return m.Fit == Fit.Wrap || m.H + t + b > h + Eps ? Space.Wrap : m with { H = m.H + t + b };
    }
    public override void Draw(Ctx c, float x, float y, float w, float h) => base.Draw(c, x + l, y + t, w - l - r, h - t - b);
    public override float Width(Ctx c, float w) => base.Width(c, w - l - r) + l + r;
}

internal sealed class Background : Slot
{
    public string Color = "#FFFFFF";
    public override void Draw(Ctx c, float x, float y, float w, float h)
    {
        c.G.DrawRectangle(new XSolidBrush(Ctx.Color(Color)), x, y, w, h);
        base.Draw(c, x, y, w, h);
    }
}

internal sealed class Border : Slot
{
    public float Thickness;
    public string Color = "#000000";
    public override void Draw(Ctx c, float x, float y, float w, float h)
    {
        base.Draw(c, x, y, w, h);
        c.G.DrawRectangle(new XPen(Ctx.Color(Color), Thickness), x, y, w, h);
    }
}

internal sealed class FixedHeight : Slot
{
    public float H;
    public override Space Measure(Ctx c, float w, float h) => H <= h + Eps ? new(H, Fit.Full) : Space.Wrap;
    public override void Draw(Ctx c, float x, float y, float w, float h) => base.Draw(c, x, y, w, H);
}

internal sealed class AlignRight : Slot
{
    public override void Draw(Ctx c, float x, float y, float w, float h)
    {
        var cw = Math.Min(w, base.Width(c, w));
        base.Draw(c, x + w - cw, y, cw, h);
    }
}

internal sealed class Line : Element
{
    public float T;
    public string Color = "#000000";
    public override Space Measure(Ctx c, float w, float h) => T <= h + Eps ? new(T, Fit.Full) : Space.Wrap;
    public override void Draw(Ctx c, float x, float y, float w, float h) =>
        c.G.DrawRectangle(new XSolidBrush(Ctx.Color(Color)), x, y, w, T);
}

/// <summary>A picture scaled to fit its area, proportions kept, centred.</summary>
internal sealed class ImageEl(XImage img) : Element
{
    public override Space Measure(Ctx c, float w, float h) =>
        new(Math.Max(0, Math.Min(h, w * img.PixelHeight / img.PixelWidth)), Fit.Full);

    public override void Draw(Ctx c, float x, float y, float w, float h)
    {
        var s = Math.Min(w / img.PixelWidth, h / img.PixelHeight);
        float dw = s * img.PixelWidth, dh = s * img.PixelHeight;
        c.G.DrawImage(img, x + (w - dw) / 2, y + (h - dh) / 2, dw, dh);
    }
}

internal sealed class Column : Element
{
    public readonly List<Slot> Items = [];
    public float Spacing;
    private int _next; // first item not yet drawn to its end

    public override Space Measure(Ctx c, float w, float h)
    {
        float used = 0;
        for (var i = _next; i < Items.Count; i++)
        {
            var gap = i > _next ? Spacing : 0;
            var m = Items[i].Measure(c, w, h - used - gap);
            if (m.Fit == Fit.Wrap) return i == _next ? Space.Wrap : new(used, Fit.Partial);
            used += gap + m.H;
            if (m.Fit == Fit.Partial) return new(used, Fit.Partial);
        }
        return new(used, Fit.Full);
    }

    public override void Draw(Ctx c, float x, float y, float w, float h)
    {
        float used = 0;
        for (var first = _next; _next < Items.Count; _next++)
        {
            var gap = _next > first ? Spacing : 0;
            var m = Items[_next].Measure(c, w, h - used - gap);
            if (m.Fit == Fit.Wrap) return;
            Items[_next].Draw(c, x, y + used + gap, w, m.H);
            used += gap + m.H;
            if (m.Fit == Fit.Partial) return;
        }
        _next = 0; // drawn to the end: ready to be drawn again (header, footer, second pass)
    }
}

/// <summary>
/// A row here moves to the next page whole: if any item does not fully fit, the whole row gives
/// Wrap, and a row taller than an empty page stops generation. QuestPDF's row instead lets its
/// items carry on across pages.
/// </summary>
internal sealed class Row : Element
{
    public readonly List<(Share Share, Slot Slot)> Items = [];
    private float[] Widths(float w) => Share.Widths(Items.Select(i => i.Share).ToList(), w);

    public override Space Measure(Ctx c, float w, float h)
    {
        var ws = Widths(w);
        float max = 0;
        for (var i = 0; i < Items.Count; i++)
        {
            var m = Items[i].Slot.Measure(c, ws[i], h);
            if (m.Fit != Fit.Full) return Space.Wrap;
            max = Math.Max(max, m.H);
        }
        return new(max, Fit.Full);
    }

    public override void Draw(Ctx c, float x, float y, float w, float h)
    {
        var ws = Widths(w);
        for (var i = 0; i < Items.Count; x += ws[i++]) Items[i].Slot.Draw(c, x, y, ws[i], h);
    }
}

/// <summary>Cells fill the columns row by row; the header repeats on every page the table reaches.</summary>
internal sealed class Table : Element
{
    /// <summary>
    /// Each body row is measured with unlimited height, so a row is never split: it goes whole to
    /// the next page, and a row taller than the space under the header on an empty page stops
    /// generation. QuestPDF's table can continue a cell on the next page. Cells here take exactly
    /// one slot each, filling the columns in order.
    /// </summary>
    public readonly List<Share> Columns = [];
    public readonly List<Slot> Header = [], Cells = [];
    private int _next; // first body row not yet drawn

    private int Rows(List<Slot> cells) => (cells.Count + Columns.Count - 1) / Columns.Count;

    private static float RowHeight(Ctx c, List<Slot> cells, int row, float[] ws)
    {
        float max = 0;
        for (int k = 0, i = row * ws.Length; k < ws.Length && i < cells.Count; k++, i++)
            max = Math.Max(max, cells[i].Measure(c, ws[k], float.MaxValue).H);
        return max;
    }

    /// <summary>End of the body rows from _next that fit in h under the header, and the height used.</summary>
    private (int End, float Used) Fill(Ctx c, float[] ws, float h)
    {
        float used = 0;
        for (var r = 0; r < Rows(Header); r++) used += RowHeight(c, Header, r, ws);
        var end = _next;
        for (float rh; end < Rows(Cells) && used + (rh = RowHeight(c, Cells, end, ws)) <= h + Eps; end++) used += rh;
        return (end, used);
    }

    public override Space Measure(Ctx c, float w, float h)
    {
        var (end, used) = Fill(c, Share.Widths(Columns, w), h);
        if (used > h + Eps || end == _next && _next < Rows(Cells)) return Space.Wrap;
        return new(used, end == Rows(Cells) ? Fit.Full : Fit.Partial);
    }

    public override void Draw(Ctx c, float x, float y, float w, float h)
    {
        var ws = Share.Widths(Columns, w);
        var (end, _) = Fill(c, ws, h);
        for (var r = 0; r < Rows(Header); r++) y += DrawRow(c, Header, r, ws, x, y);
        for (; _next < end; _next++) y += DrawRow(c, Cells, _next, ws, x, y);
        if (_next == Rows(Cells)) _next = 0;
    }

    private static float DrawRow(Ctx c, List<Slot> cells, int row, float[] ws, float x, float y)
    {
        var rh = RowHeight(c, cells, row, ws);
        for (int k = 0, i = row * ws.Length; k < ws.Length && i < cells.Count; x += ws[k++], i++)
            cells[i].Draw(c, x, y, ws[k], rh);
        return rh;
    }
}

internal enum SpanKind { Text, Page, Total }

internal sealed class Span
{
    public string Text = "";
    public SpanKind Kind;
    public TextStyle Style = new();
}

internal sealed class TextEl : Element
{
    public readonly List<Span> Spans = [];
    private static readonly Regex Tokens = new(@"\n|\S+[^\S\n]*|[^\S\n]+");

    private sealed record Run(string S, XFont F, TextStyle St, float W);
    private sealed class TLine { public readonly List<Run> Runs = []; public float X, W, H, Asc; }
    private (Ctx C, float W, int Page, List<TLine> Lines)? _last; // measured, then drawn at the same width

    private static float Measure(Ctx c, string s, XFont f, TextStyle st) =>
        (float)c.G.MeasureString(s, f).Width + s.Length * st.Spacing!.Value * st.Size!.Value;

    private static TLine Grow(TLine l, XFont f)
    {
        l.H = Math.Max(l.H, (float)f.GetHeight());
        l.Asc = Math.Max(l.Asc, (float)(f.Size * f.Metrics.Ascent / f.Metrics.UnitsPerEm));
        return l;
    }

    /// <summary>Breaks the spans into lines no wider than w, at word ends (a longer word is cut).</summary>
    private List<TLine> Layout(Ctx c, float w)
    {
        if (_last is { } done && done.C == c && done.W == w && done.Page == c.Page) return done.Lines;
        var lines = new List<TLine> { new() };
        foreach (var sp in Spans)
        {
            var st = sp.Style.Over(c.Style);
            var f = c.Font(st);
            var line = Grow(lines[^1], f);
            var text = sp.Kind switch { SpanKind.Page => $"{c.Page}", SpanKind.Total => $"{c.Total}", _ => sp.Text };
            foreach (Match m in Tokens.Matches(text))
            {
                var tok = m.Value;
                if (tok == "\n") { lines.Add(line = Grow(new(), f)); continue; }
                if (line.Runs.Count > 0 && line.X + Measure(c, tok.TrimEnd(), f, st) > w + Eps)
                {
                    if (tok.Trim().Length == 0) continue; // spaces at a break vanish
                    lines.Add(line = Grow(new(), f));
                }
                while (line.Runs.Count == 0 && tok.TrimEnd().Length > 1 && Measure(c, tok.TrimEnd(), f, st) > w + Eps)
                {
                    var k = tok.Length - 1;
                    while (k > 1 && Measure(c, tok[..k], f, st) > w + Eps) k--;
                    Add(c, line, tok[..k], f, st);
                    lines.Add(line = Grow(new(), f));
                    tok = tok[k..];
                }
                Add(c, line, tok, f, st);
            }
        }
        _last = (c, w, c.Page, lines);
        return lines;
    }

    private static void Add(Ctx c, TLine l, string s, XFont f, TextStyle st)
    {
        var full = Measure(c, s, f, st);
        l.Runs.Add(new(s, f, st, full));
        l.W = l.X + Measure(c, s.TrimEnd(), f, st);
        l.X += full;
    }

    public override Space Measure(Ctx c, float w, float h)
    {
        var need = Layout(c, w).Sum(l => l.H);
        return need <= h + Eps ? new(need, Fit.Full) : Space.Wrap;
    }

    public override float Width(Ctx c, float w) => Layout(c, w).Max(l => l.W);

    public override void Draw(Ctx c, float x, float y, float w, float h)
    {
        foreach (var l in Layout(c, w))
        {
            var lx = x;
            foreach (var r in l.Runs)
            {
                var brush = new XSolidBrush(Ctx.Color(r.St.Color!));
                // With letter spacing each letter is placed on its own.
                foreach (var s in r.St.Spacing == 0 ? [r.S] : r.S.Select(ch => ch.ToString()))
                {
                    c.G.DrawString(s, r.F, brush, lx, y + l.Asc, XStringFormats.BaseLineLeft);
                    lx += Measure(c, s, r.F, r.St);
                }
            }
            y += l.H;
        }
    }
}
