// Stand-in for itext7 (io.image, barcodes: ImageDataFactory, BarcodeQRCode), handing on to PDFsharp and QRCoder.
using iText.Kernel.Colors;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Xobject;
using PdfSharp.Drawing;

namespace iText.IO.Image
{
    public class ImageData
    {
        internal readonly XImage X;

        internal ImageData(byte[] bytes)
        {
            try { X = XImage.FromStream(new MemoryStream(bytes)); }
            catch (InvalidOperationException) { X = XImage.FromStream(new MemoryStream(ToBmp(bytes))); }
        }

        // Formats PDFsharp does not import (e.g. grey or 1-bit PNG) are decoded and handed on as a 24-bit BMP over white.
        static byte[] ToBmp(byte[] bytes)
        {
            var img = StbImageSharp.ImageResult.FromMemory(bytes, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            int w = img.Width, h = img.Height, stride = (w * 3 + 3) & ~3;
            var ms = new MemoryStream();
            var b = new BinaryWriter(ms);
            b.Write((byte)'B'); b.Write((byte)'M'); b.Write(54 + stride * h); b.Write(0); b.Write(54);
            b.Write(40); b.Write(w); b.Write(h); b.Write((short)1); b.Write((short)24); b.Write(0); b.Write(stride * h);
            b.Write(2835); b.Write(2835); b.Write(0); b.Write(0);
            for (var y = h - 1; y >= 0; y--)
            {
                for (var x = 0; x < w; x++)
                {
                    var i = (y * w + x) * 4;
                    var a = img.Data[i + 3];
                    for (var c = 2; c >= 0; c--) b.Write((byte)((img.Data[i + c] * a + 255 * (255 - a)) / 255));
                }
                for (var p = w * 3; p < stride; p++) b.Write((byte)0);
            }
            return ms.ToArray();
        }
    }

    public static class ImageDataFactory
    {
        public static ImageData Create(byte[] bytes) => new(bytes);
    }
}

namespace iText.Barcodes
{
    public class BarcodeQRCode
    {
        readonly string content;
        public BarcodeQRCode(string content) => this.content = content;

        /// <summary>
        /// The document argument is ignored and nothing is added to it: the QR modules are only
        /// kept as a grid and drawn as rectangles when an Image lays them out, unlike iText, which
        /// builds the form XObject in the document.
        /// </summary>
        public PdfFormXObject CreateFormXObject(Color foreground, PdfDocument document)
        {
            using var gen = new QRCoder.QRCodeGenerator();
            var data = gen.CreateQrCode(content, QRCoder.QRCodeGenerator.ECCLevel.M);
            var rows = data.ModuleMatrix.Select(r => r.Cast<bool>().ToArray()).ToArray();
            return new PdfFormXObject(rows, foreground);
        }
    }
}
