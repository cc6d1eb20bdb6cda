using QRCoder;

namespace LoteriasApp.Services;

/// <summary>
/// Construye el ticket para las térmicas de recibo 80mm con ESCPOS_NET.
/// El QR se manda como imagen, con el contenido también impreso en texto debajo.
/// </summary>
public class TicketEscPos : ITicketEscPos
{
    /// <summary>
    /// The emitter only builds byte arrays. Nothing is sent to a printer from this class.
    /// </summary>
    private readonly ESCPOS_NET.Emitters.EPSON _epson = new();

    /// <summary>Líneas en blanco al final antes de cortar.</summary>
    private const int LineasAntesDeCortar = 4;

    /// <summary>
    /// Ancho en letras del ticket de 80mm. Hay que partir a mano las líneas más largas:
    /// con corte a palabra si entra, y cortando a la fuerza si una sola palabra ya no cabe.
    /// </summary>
    private const int AnchoEnLetras = 32;

    /// <summary>
    /// Returns one byte array in this order: init, optional logo, text, optional QR, blank feed,
    /// cut. A broken logo or QR image leaves that part out and the rest still prints.
    /// </summary>
    public byte[] Construir(string textoDelTicket, string? qr = null, byte[] logo = null)
    {
        var partes = new List<byte[]>
        {
            _epson.Initialize(),
            _epson.CenterAlign(),
        };

        if (logo != null && logo.Length > 0)
        {
            try
            {
                partes.Add(_epson.PrintImage(logo, true, true, -1, 1));
            }
            catch
            {
                // Si la imagen no sirve el ticket sale igual sin logo.
            }
        }

        // Goes back to left after the centered logo so the text rows line up.
        partes.Add(_epson.LeftAlign());

        // CR is dropped so CRLF text does not leave stray characters. Accents are replaced before
        // wrapping, and Limpiar keeps the length, so widths are measured on the text that prints.
        foreach (var linea in (textoDelTicket ?? string.Empty).Replace("\r", string.Empty).Split('\n'))
        {
            foreach (var r in Ajustar(Limpiar(linea)))
                partes.Add(_epson.PrintLine(r));
        }

        if (!string.IsNullOrWhiteSpace(qr))
        {
            // Centered for the QR, with one blank line separating it from the text.
            partes.Add(_epson.CenterAlign());
            partes.Add(_epson.PrintLine(string.Empty));

            var dibujo = DibujarQr(qr);
            if (dibujo != null)
            {
                try
                {
                    partes.Add(_epson.PrintImage(dibujo, true, true, -1, 1));
                }
                catch
                {
                    // Si la imagen no sale igual queda el url en texto abajo.
                }
            }

            // The QR content always prints as text, even when the image failed or was not made.
            partes.Add(_epson.PrintLine(qr));
        }

        for (var i = 0; i < LineasAntesDeCortar; i++)
            partes.Add(_epson.PrintLine(string.Empty));
        // The blank lines come before the cut so the last text line clears the cutter.
        partes.Add(_epson.FullCutAfterFeed(1));

        return ESCPOS_NET.Utilities.ByteSplicer.Combine(partes.ToArray());
    }

    /// <summary>
    /// Corta el ticket en líneas que entren en el ancho de la térmica.
    /// Primero por palabra, y si una sola palabra no entra se corta por pedazos de
    /// <see cref="AnchoEnLetras"/> letras.
    /// </summary>
    private static IEnumerable<string> Ajustar(string linea)
    {
        // Null gives one empty line, so blank lines in the ticket still feed paper.
        if (linea == null || linea.Length <= AnchoEnLetras)
        {
            yield return linea ?? string.Empty;
            yield break;
        }

        var palabras = linea.Split(' ');
        var actual = new System.Text.StringBuilder();

        foreach (var palabra in palabras)
        {
            if (palabra.Length > AnchoEnLetras)
            {
                // Una palabra que no cabe sola: primero lo que se llevaba, y después
                // la palabra partida en pedazos.
                if (actual.Length > 0)
                {
                    yield return actual.ToString();
                    actual.Clear();
                }

                // A word that is too long is cut into pieces. Example: a 70-letter word gives 32,
                // 32 and 6.
                for (var i = 0; i < palabra.Length; i += AnchoEnLetras)
                    yield return palabra.Substring(i, Math.Min(AnchoEnLetras, palabra.Length - i));
                continue;
            }

            if (actual.Length == 0)
            {
                actual.Append(palabra);
                continue;
            }

            // The +1 counts the joining space. Example: 28 letters plus a 3-letter word makes 32,
            // which still fits.
            if (actual.Length + 1 + palabra.Length <= AnchoEnLetras)
            {
                actual.Append(' ').Append(palabra);
            }
            else
            {
                yield return actual.ToString();
                actual.Clear();
                actual.Append(palabra);
            }
        }

        if (actual.Length > 0)
            yield return actual.ToString();
    }

    /// <summary>
    /// Pinta el QR a un PNG. Si esto falla el ticket sale sin QR en vez de no salir.
    /// </summary>
    private static byte[]? DibujarQr(string contenido)
    {
        try
        {
            using var gen = new QRCodeGenerator();
            var data = gen.CreateQrCode(contenido, QRCodeGenerator.ECCLevel.Q);

            // Se calcula para que el QR quede de unos 190 puntos de ancho.
            var modulos = data.ModuleMatrix.Count;
            // The floor of 2 pixels per module wins over the 192 target. Examples: 25 modules
            // gives 7 px, about 175 dots. Above 96 modules it is always 2 px, so the code comes
            // out wider than 192.
            var pixelesPorModulo = Math.Max(2, 192 / Math.Max(1, modulos));

            return new PngByteQRCode(data).GetGraphic(pixelesPorModulo, true);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Swaps accented vowels and ñ for plain letters one for one, so the text length never changes.
    /// Every other character passes through as is.
    /// </summary>
    private static string Limpiar(string texto)
    {
        if (string.IsNullOrEmpty(texto)) return string.Empty;

        var sb = new System.Text.StringBuilder(texto.Length);
        foreach (var c in texto)
        {
            switch (c)
            {
                case 'à': case 'á': case 'â': case 'ä': sb.Append('a'); continue;
                case 'è': case 'é': case 'ê': case 'ë': sb.Append('e'); continue;
                case 'ì': case 'í': case 'î': case 'ï': sb.Append('i'); continue;
                case 'ò': case 'ó': case 'ô': case 'ö': sb.Append('o'); continue;
                case 'ù': case 'ú': case 'û': case 'ü': sb.Append('u'); continue;
                case 'À': case 'Á': case 'Â': case 'Ä': sb.Append('A'); continue;
                case 'È': case 'É': case 'Ê': case 'Ë': sb.Append('E'); continue;
                case 'Ì': case 'Í': case 'Î': case 'Ï': sb.Append('I'); continue;
                case 'Ò': case 'Ó': case 'Ô': case 'Ö': sb.Append('O'); continue;
                case 'Ù': case 'Ú': case 'Û': case 'Ü': sb.Append('U'); continue;
                case 'ñ': sb.Append('n'); continue;
                case 'Ñ': sb.Append('N'); continue;
                default: sb.Append(c); continue;
            }
        }
        return sb.ToString();
    }
}
