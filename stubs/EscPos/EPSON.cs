// Stand-in for ESCPOS_NET (Emitters.EPSON, Utilities.ByteSplicer): the ESC/POS command bytes the app sends to an Epson-compatible thermal printer.
using System.Text;

namespace ESCPOS_NET.Emitters
{
    public class EPSON
    {
        const byte ESC = 0x1B, GS = 0x1D, LF = 0x0A;
        const int PrinterDots = 576;
        static readonly Encoding CodePage;

        static EPSON()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            CodePage = Encoding.GetEncoding(437);
        }

        public byte[] Initialize() => [ESC, (byte)'@'];
        public byte[] LeftAlign() => [ESC, (byte)'a', 0];
        public byte[] CenterAlign() => [ESC, (byte)'a', 1];
        public byte[] PrintLine(string line) => [.. CodePage.GetBytes(line ?? ""), LF];
        public byte[] FullCutAfterFeed(int lineCount) => [GS, (byte)'V', 65, (byte)lineCount];

        // The image (PNG/JPEG/BMP...) is scaled down to the printer's width and thresholded to black/white, sent as a
        // legacy raster image (GS v 0) at full density: the app always asks for that (isHiDPI, isLegacy, no maxWidth).
        public byte[] PrintImage(byte[] image, bool isHiDPI, bool isLegacy = false, int maxWidth = -1, int color = 1)
        {
            var img = StbImageSharp.ImageResult.FromMemory(image, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            int w = Math.Min(img.Width, PrinterDots), h = img.Height * w / img.Width, wb = (w + 7) / 8;
            var bits = new byte[wb * h];
            for (var y = 0; y < h; y++)
                for (var x = 0; x < w; x++)
                {
                    var i = ((y * img.Height / h) * img.Width + x * img.Width / w) * 4;
                    var d = img.Data;
                    var lum = (d[i] * 299 + d[i + 1] * 587 + d[i + 2] * 114) / 1000;
                    lum = (lum * d[i + 3] + 255 * (255 - d[i + 3])) / 255;
                    if (lum < 128) bits[y * wb + x / 8] |= (byte)(0x80 >> (x % 8));
                }
            return [GS, (byte)'v', (byte)'0', 0, (byte)wb, (byte)(wb >> 8), (byte)h, (byte)(h >> 8), .. bits];
        }
    }
}

namespace ESCPOS_NET.Utilities
{
    public static class ByteSplicer
    {
        public static byte[] Combine(params byte[][] parts) => parts.SelectMany(p => p).ToArray();
    }
}
