/*
 * Value converters for XAML bindings that turn a bound value into a boolean for visibility or
 * enabled state, a money string, or a section button color. MoneyConverter formats through
 * Moneda.Fmt, so it uses whatever currency symbol Moneda currently holds. Only
 * InverseBoolConverter converts back; the others throw NotSupportedException there, so they work
 * only in one-way bindings.
 */
using System.Collections;
using System.Globalization;
using LoteriasApp.Helpers;

namespace LoteriasApp.Converters;

public class InverseBoolConverter : IValueConverter
{
    /// <summary>
    /// Anything that is not boolean true gives true, including null or a non-bool value, which is
    /// why ConvertBack can reuse the same test.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is not true;
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => value is not true;
}

public class IsNotNullOrEmptyConverter : IValueConverter
{
    /// <summary>
    /// A whitespace-only string counts as empty and gives false; any non-null value of another type
    /// gives true.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is string s ? !string.IsNullOrWhiteSpace(s) : value != null;
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

// visible cuando hay loterias: una lista no vacia, un numero mayor que cero o un texto con algo
public class LotteryVisibilityConverter : IValueConverter
{
    /// <summary>
    /// The string case is tested before ICollection, so a string is never counted by length. Only
    /// int is checked for zero, so a long 0 falls to the default and shows.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value switch
    {
        null => false,
        string s => !string.IsNullOrWhiteSpace(s),
        int n => n > 0,
        ICollection c => c.Count > 0,
        _ => true
    };
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

// visible cuando ya se escribio un numero
public class NumberVisibilityConverter : IValueConverter
{
    /// <summary>
    /// Goes by the value's text: "abc" gives false and "a1" gives true. An int 0 gives true because
    /// "0" is a digit.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => (value?.ToString() ?? string.Empty).Any(char.IsDigit);
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

// sin parametro: simbolo y dos decimales; "Pagar {0}": el monto con simbolo dentro del texto; "0", "N0"...: solo el numero con ese formato
public class MoneyConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Null and unparsable strings become 0. Strings are read with the invariant culture, so
        // "12.5" is 12.5, and other types go through Convert.ToDecimal.
        decimal monto = value switch
        {
            null => 0,
            decimal d => d,
            string s => decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var p) ? p : 0,
            _ => System.Convert.ToDecimal(value, CultureInfo.InvariantCulture)
        };
        var formato = parameter as string;
        if (string.IsNullOrEmpty(formato)) return Moneda.Fmt(monto);
        // Any parameter containing "{0" is used as a composite format, so 50 with "Pagar {0}"
        // gives "Pagar $50.00".
        if (formato.Contains("{0")) return string.Format(formato, Moneda.Fmt(monto));
        return monto.ToString(formato, CultureInfo.InvariantCulture);
    }
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

// boton de la seccion que se ve: verde; las otras: gris
public class SeccionColorConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => Color.FromArgb(value is true ? "#388E3C" : "#9E9E9E");
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
