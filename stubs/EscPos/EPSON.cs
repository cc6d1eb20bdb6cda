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

        // The image (PNG/JPEG/BMP...) is scaled down to maxWidth dots (the printer's width if not positive) and thresholded to black/white.
        public byte[] PrintImage(byte[] image, bool isHiDPI, bool isLegacy = false, int maxWidth = -1, int color = 1)
        {
            var img = StbImageSharp.ImageResult.FromMemory(image, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            var limit = maxWidth > 0 ? maxWidth : PrinterDots;
            if (!isHiDPI) limit /= 2;
            int w = Math.Min(img.Width, limit), h = img.Height * w / img.Width, wb = (w + 7) / 8;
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
            var mode = (byte)(isHiDPI ? 0 : 3);
            if (isLegacy)
                return [GS, (byte)'v', (byte)'0', mode, (byte)wb, (byte)(wb >> 8), (byte)h, (byte)(h >> 8), .. bits];
            var size = 10 + bits.Length;
            var scale = (byte)(isHiDPI ? 1 : 2);
            return [GS, (byte)'(', (byte)'L', (byte)size, (byte)(size >> 8), 48, 112, 48, scale, scale, (byte)(48 + color),
                (byte)w, (byte)(w >> 8), (byte)h, (byte)(h >> 8), .. bits,
                GS, (byte)'(', (byte)'L', 2, 0, 48, 50];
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
