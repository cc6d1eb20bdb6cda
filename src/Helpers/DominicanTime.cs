using System.Globalization;

namespace LoteriasApp;

// Hora de Republica Dominicana: UTC-4 todo el año (no hay horario de verano).
public static class DominicanTime
{
    public static DateTime Now => DateTime.SpecifyKind(DateTime.UtcNow.AddHours(-4), DateTimeKind.Unspecified);

    public static DateTime Today => Now.Date;

    // Lee una hora del dia ("14:30", "2:30 PM", "14:30:00").
    public static bool TryParseHour(string? text, out TimeSpan hour)
    {
        hour = default;
        if (string.IsNullOrWhiteSpace(text)) return false;
        if (TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out hour) && hour < TimeSpan.FromDays(1)) return true;
        if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out var dt)) return false;
        hour = dt.TimeOfDay;
        return true;
    }

    // La hora como se muestra en la app ("2:30 PM"); si no se entiende queda igual.
    public static string ApplyOffset(string time) =>
        TryParseHour(time, out var h) ? DateTime.MinValue.Add(h).ToString("h:mm tt", CultureInfo.InvariantCulture) : time;
}
