// Stand-in for itext7 (kernel: PdfWriter, PdfDocument, PageSize, colors, form XObjects), handing on to PDFsharp.
using PdfSharp.Drawing;

namespace iText.Kernel.Pdf
{
    public class PdfWriter : IDisposable
    {
        internal readonly Stream Stream;
        public PdfWriter(Stream stream) => Stream = stream;
        /// <summary>
        /// Only flushes and leaves the stream open, unlike iText, whose writer closes the stream by
        /// default.
        /// </summary>
        public void Dispose() => Stream.Flush();
    }

    public class PdfDocument : IDisposable
    {
        internal readonly PdfSharp.Pdf.PdfDocument Pdf = new();
        readonly PdfWriter writer;
        bool closed;
        public PdfDocument(PdfWriter writer) => this.writer = writer;

        internal void Close()
        {
            if (closed) return;
            closed = true;
            // Gives an empty document one blank page, whereas iText throws on closing a document
            // with no pages.
            if (Pdf.PageCount == 0) Pdf.AddPage();
            Pdf.Save(writer.Stream, false);
        }

        public void Dispose() => Close();
    }
}

namespace iText.Kernel.Pdf.Xobject
{
    public class PdfFormXObject
    {
        internal readonly bool[][] Modules;
        internal readonly iText.Kernel.Colors.Color Color;
        internal PdfFormXObject(bool[][] modules, iText.Kernel.Colors.Color color) { Modules = modules; Color = color; }
    }
}

namespace iText.Kernel.Geom
{
    public class Rectangle
    {
        internal float X, Y, W, H;
        public Rectangle(float x, float y, float width, float height) { X = x; Y = y; W = width; H = height; }
        public float GetHeight() => H;
        public Rectangle SetHeight(float height) { H = height; return this; }
    }

    public class PageSize : Rectangle
    {
        public static readonly PageSize A4 = new(595, 842);
        public static readonly PageSize LETTER = new(612, 792);
        public PageSize(float width, float height) : base(0, 0, width, height) { }
    }
}

namespace iText.Kernel.Colors
{
    public class Color
    {
        internal readonly XColor X;
        internal Color(int r, int g, int b) => X = XColor.FromArgb(r, g, b);
    }

    public static class ColorConstants
    {
        public static readonly Color BLACK = new(0, 0, 0);
        public static readonly Color LIGHT_GRAY = new(192, 192, 192);
    }
}
