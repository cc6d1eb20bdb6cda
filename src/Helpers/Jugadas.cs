/*
 * Splits a played number into dash-joined pairs for the play modes that are played in pairs.
 */
namespace LoteriasApp.Helpers;

public static class Jugadas
{
    // Pale (2), Tripleta (3), Mariage (7) y Super Pale (8) se juegan en pares: "12-34"
    private static readonly int[] ModosEnPares = { 2, 3, 7, 8 };

    /// <summary>
    /// Dashes and spaces are dropped first, so "12 34" in mode 2 gives "12-34". "123" and "12" stay
    /// as typed because of odd length or fewer than four digits.
    /// </summary>
    public static string FormatoNumero(string numero, int modeId)
    {
        var limpio = (numero ?? string.Empty).Replace("-", "").Replace(" ", "");
        if (!ModosEnPares.Contains(modeId) || limpio.Length < 4 || limpio.Length % 2 != 0)
            return limpio;
        return string.Join("-", Enumerable.Range(0, limpio.Length / 2).Select(i => limpio.Substring(i * 2, 2)));
    }
}
