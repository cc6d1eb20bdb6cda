/*
 * Holds the app-wide currency symbol and formats amounts with it; the symbol stays "$" until
 * AplicarGuardada reads the saved one.
 */
using System.Globalization;

namespace LoteriasApp.Helpers;

public static class Moneda
{
    public static string Simbolo { get; private set; } = "$";

    // el simbolo que AuthSessionService guardo para la banca ("vendor_currency")
    public static void AplicarGuardada()
    {
        var guardado = Preferences.Get("vendor_currency", "$");
        Simbolo = string.IsNullOrWhiteSpace(guardado) ? "$" : guardado;
    }

    /// <summary>
    /// The sign goes before the symbol: -5 gives "-$5.00" and 1234.56 gives "$1,234.56".
    /// </summary>
    public static string Fmt(decimal monto, int decimales = 2)
        => (monto < 0 ? "-" : "") + Simbolo + Math.Abs(monto).ToString("N" + decimales, CultureInfo.InvariantCulture);
}
