// Stand-in for itext7 (layout: Document, Paragraph, Table, Cell, Image, AreaBreak, DocumentRenderer), handing on to PDFsharp.
using iText.Kernel.Colors;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Layout.Element;
using iText.Layout.Layout;
using iText.Layout.Properties;
using iText.Layout.Renderer;
using PdfSharp.Drawing;
using PdfSharp.Fonts;

namespace iText.Layout
{
    public class Document : IDisposable
    {
        internal readonly PdfDocument Pdf;
        internal readonly PageSize Size;
        internal float[] Margins = [36, 36, 36, 36];
        readonly DocumentRenderer renderer;
        bool closed;

        public Document(PdfDocument pdfDoc, PageSize pageSize)
        {
            Pdf = pdfDoc;
            Size = pageSize;
            renderer = new DocumentRenderer(this);
        }

        public void SetMargins(float top, float right, float bottom, float left) => Margins = [top, right, bottom, left];

        public Document Add(IBlockElement element)
        {
            ((Block)element).Layout(renderer);
            return this;
        }

        public Document Add(AreaBreak areaBreak)
        {
            renderer.NextArea();
            return this;
        }

        public void Close()
        {
            if (closed) return;
            closed = true;
            renderer.Finish();
            Pdf.Close();
        }

        public void Dispose() => Close();
    }

    internal class DejaVuFonts : IFontResolver
    {
        /// <summary>
        /// All text is set in DejaVu Sans, loaded from font files under /usr/share/fonts, while
        /// iText falls back to Helvetica when no font is set.
        /// </summary>
        internal static XFont Get(float size, bool bold, bool italic)
        {
            lock (typeof(DejaVuFonts))
                GlobalFontSettings.FontResolver ??= new DejaVuFonts();
            return new XFont("DejaVu Sans", size, (bold ? XFontStyleEx.Bold : 0) | (italic ? XFontStyleEx.Italic : 0));
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) =>
            new("DejaVuSans" + (bold || italic ? "-" : "") + (bold ? "Bold" : "") + (italic ? "Oblique" : ""));

        public byte[] GetFont(string faceName) => File.ReadAllBytes(
            Directory.EnumerateFiles("/usr/share/fonts", faceName + ".ttf", SearchOption.AllDirectories).First());
    }
}

namespace iText.Layout.Layout
{
    public class LayoutArea
    {
        readonly Rectangle bbox;
        public LayoutArea(int pageNumber, Rectangle bBox) => bbox = bBox;
        public Rectangle GetBBox() => bbox;
    }

    public class LayoutResult
    {
    }
}

namespace iText.Layout.Renderer
{
    public class DocumentRenderer
    {
        readonly Document doc;
        LayoutArea? area;
        XGraphics? g;
        bool fresh;

        public DocumentRenderer(Document document) => doc = document;

        protected virtual LayoutArea UpdateCurrentArea(LayoutResult overflowResult)
        {
            g?.Dispose();
            var page = doc.Pdf.Pdf.AddPage();
            page.Width = XUnit.FromPoint(doc.Size.W);
            page.Height = XUnit.FromPoint(doc.Size.H);
            g = XGraphics.FromPdfPage(page);
            var m = doc.Margins;
            return new LayoutArea(doc.Pdf.Pdf.PageCount, new Rectangle(m[3], m[2], doc.Size.W - m[1] - m[3], doc.Size.H - m[0] - m[2]));
        }

        internal void NextArea(LayoutResult? overflow = null)
        {
            area = UpdateCurrentArea(overflow ?? new LayoutResult());
            fresh = true;
        }

        internal Rectangle Box { get { if (area == null) NextArea(); return area!.GetBBox(); } }
        internal XGraphics G { get { _ = Box; return g!; } }

        // Takes height h from the top of the area, moving to a new one if it does not fit; returns the top-left corner (PDFsharp coordinates) and the width.
        internal (double x, double y, double w) Take(float h, bool canMove = true)
        {
            var b = Box;
            if (canMove && h > b.H && !fresh) { NextArea(); b = Box; }
            if (canMove) fresh = false;
            var top = doc.Size.H - (b.Y + b.H);
            b.H = Math.Max(0, b.H - h);
            return (b.X, top, b.W);
        }

        internal void Finish()
        {
            _ = Box;
            g?.Dispose();
        }
    }
}

namespace iText.Layout.Properties
{
    public enum TextAlignment { LEFT, CENTER, RIGHT }
    public enum HorizontalAlignment { LEFT, CENTER }
    public enum AreaBreakType { NEXT_PAGE }

    public class UnitValue
    {
        internal readonly float Percent;
        UnitValue(float percent) => Percent = percent;
        public static UnitValue CreatePercentValue(float value) => new(value);
    }
}

namespace iText.Layout.Element
{
    public interface IBlockElement { }

    public abstract class Block : IBlockElement
    {
        internal float? size;
        internal bool? bold, italic;
        internal TextAlignment? align;
        internal Block? parent;
        internal float Size => size ?? parent?.Size ?? 12;
        internal bool Bold => bold ?? parent?.Bold ?? false;
        internal bool Italic => italic ?? parent?.Italic ?? false;
        internal TextAlignment Align => align ?? parent?.Align ?? TextAlignment.LEFT;
        internal XFont Font => DejaVuFonts.Get(Size, Bold, Italic);
        internal abstract void Layout(DocumentRenderer r);
    }

    public abstract class BlockElement<T> : Block where T : BlockElement<T>
    {
        public T SetFontSize(float fontSize) { size = fontSize; return (T)this; }
        /// <summary>
        /// Bold and italic select the DejaVu bold and oblique faces here, whereas iText simulates
        /// them by stroking and skewing the regular glyphs.
        /// </summary>
        public T SimulateBold() { bold = true; return (T)this; }
        public T SimulateItalic() { italic = true; return (T)this; }
        public T SetTextAlignment(TextAlignment? alignment) { align = alignment; return (T)this; }
    }

    public class Paragraph : BlockElement<Paragraph>
    {
        readonly string text;
        float marginTop = 4, marginBottom = 4;
        public Paragraph(string text) => this.text = text ?? "";

        public Paragraph SetMarginTop(float value) { marginTop = value; return this; }

        float LineHeight => Size * 1.2f;

        List<string> Lines(XGraphics g, double width)
        {
            var font = Font;
            var lines = new List<string>();
            foreach (var raw in text.Replace("\r", "").Split('\n'))
            {
                var line = "";
                foreach (var word in raw.Split(' '))
                {
                    var next = line.Length == 0 ? word : line + " " + word;
                    if (g.MeasureString(next, font).Width <= width) { line = next; continue; }
                    if (line.Length > 0) lines.Add(line);
                    line = word;
                    while (line.Length > 1 && g.MeasureString(line, font).Width > width)
                    {
                        var n = line.Length - 1;
                        while (n > 1 && g.MeasureString(line[..n], font).Width > width) n--;
                        lines.Add(line[..n]);
                        line = line[n..];
                    }
                }
                lines.Add(line);
            }
            return text.Length == 0 ? [] : lines;
        }

        void DrawLine(XGraphics g, string line, double x, double y, double w)
        {
            var lw = g.MeasureString(line, Font).Width;
            var dx = Align switch { TextAlignment.CENTER => (w - lw) / 2, TextAlignment.RIGHT => w - lw, _ => 0 };
            g.DrawString(line, Font, XBrushes.Black, x + dx, y, XStringFormats.TopLeft);
        }

        internal float Height(XGraphics g, double w) => marginTop + marginBottom + Lines(g, w).Count * LineHeight;

        internal void Paint(XGraphics g, double x, double y, double w)
        {
            y += marginTop;
            foreach (var line in Lines(g, w)) { DrawLine(g, line, x, y, w); y += LineHeight; }
        }

        internal override void Layout(DocumentRenderer r)
        {
            r.Take(marginTop, false);
            foreach (var line in Lines(r.G, r.Box.W))
            {
                var (x, y, w) = r.Take(LineHeight);
                DrawLine(r.G, line, x, y, w);
            }
            r.Take(marginBottom, false);
        }
    }

    public class Cell : BlockElement<Cell>
    {
        internal readonly List<Paragraph> Content = [];
        internal Color? Background;
        const float Pad = 2;

        public Cell Add(Paragraph element) { element.parent = this; Content.Add(element); return this; }
        public Cell SetBackgroundColor(Color color) { Background = color; return this; }

        internal float Height(XGraphics g, double w) => 2 * Pad + Content.Sum(p => p.Height(g, w - 2 * Pad));

        internal void Paint(XGraphics g, double x, double y, double w, double h)
        {
            var rect = new XRect(x, y, w, h);
            if (Background != null) g.DrawRectangle(new XSolidBrush(Background.X), rect);
            g.DrawRectangle(new XPen(XColors.Black, 0.5), rect);
            y += Pad;
            foreach (var p in Content) { p.Paint(g, x + Pad, y, w - 2 * Pad); y += p.Height(g, w - 2 * Pad); }
        }

        internal override void Layout(DocumentRenderer r) => throw new InvalidOperationException("A cell goes in a table.");
    }

    public class Table : BlockElement<Table>
    {
        readonly int columns;
        readonly List<Cell> cells = [];
        float percent = 100;
        public Table(int numColumns) => columns = numColumns;

        public Table SetWidth(UnitValue width) { percent = width.Percent; return this; }
        /// <summary>
        /// Empty body: the columns stay equal shares of the table width whatever the layout mode.
        /// </summary>
        public Table SetFixedLayout() => this;
        public Table AddCell(Cell cell) { cell.parent = this; cells.Add(cell); return this; }

        internal override void Layout(DocumentRenderer r)
        {
            var cw = r.Box.W * percent / 100 / columns;
            for (var i = 0; i < cells.Count; i += columns)
            {
                var row = cells.Skip(i).Take(columns).ToList();
                var h = row.Max(c => c.Height(r.G, cw));
                // A row is placed whole. If it is taller than the space left, it moves to a fresh
                // page, and a row taller than a page runs past the bottom margin, whereas iText
                // splits rows across pages.
                var (x, y, _) = r.Take(h);
                for (var c = 0; c < row.Count; c++) row[c].Paint(r.G, x + c * cw, y, cw, h);
            }
        }
    }

    public class Image : BlockElement<Image>
    {
        readonly iText.IO.Image.ImageData? data;
        readonly iText.Kernel.Pdf.Xobject.PdfFormXObject? form;
        float? width, height;
        HorizontalAlignment hAlign = HorizontalAlignment.LEFT;

        public Image(iText.IO.Image.ImageData img) => data = img;
        public Image(iText.Kernel.Pdf.Xobject.PdfFormXObject xObject) => form = xObject;

        public Image SetWidth(float value) { width = value; return this; }
        public Image SetHeight(float value) { height = value; return this; }
        public Image SetHorizontalAlignment(HorizontalAlignment? alignment) { hAlign = alignment ?? HorizontalAlignment.LEFT; return this; }

        internal override void Layout(DocumentRenderer r)
        {
            double nw = data?.X.PointWidth ?? form!.Modules.Length, nh = data?.X.PointHeight ?? form!.Modules.Length;
            double w = width ?? (height.HasValue ? nw * height.Value / nh : nw);
            double h = height ?? nh * w / nw;
            var (x, y, aw) = r.Take((float)h);
            x += hAlign switch { HorizontalAlignment.CENTER => (aw - w) / 2, _ => 0 };
            if (data != null) { r.G.DrawImage(data.X, x, y, w, h); return; }
            var m = form!.Modules;
            double mw = w / m.Length, mh = h / m.Length;
            var brush = new XSolidBrush(form.Color.X);
            for (var row = 0; row < m.Length; row++)
                for (var c = 0; c < m[row].Length; c++)
                {
                    if (!m[row][c]) continue;
                    var start = c;
                    while (c + 1 < m[row].Length && m[row][c + 1]) c++;
                    r.G.DrawRectangle(brush, x + start * mw, y + row * mh, (c - start + 1) * mw, mh);
                }
        }
    }

    public class AreaBreak
    {
        public AreaBreak(AreaBreakType areaBreakType) { }
    }
}
