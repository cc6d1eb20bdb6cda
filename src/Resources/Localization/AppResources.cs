namespace LoteriasApp.Resources.Localization;

/// <summary>
/// Gestor de localización centralizado.
/// Lee/escribe a Preferences y dispara CultureChanged para que los suscriptores se refresquen.
/// </summary>
public static class AppResources
{
    public static event Action<string>? CultureChanged;

    /// <summary>
    /// Cambia la localización de toda la app. Guarda en Preferences y notifica a los suscriptores.
    /// </summary>
    public static void SetCulture(string? cultureName)
    {
        // Null or blank names leave preferences untouched and raise no event.
        if (string.IsNullOrWhiteSpace(cultureName))
            return;
        
        Preferences.Default.Set("app_locale", cultureName);
        // A fresh tick count makes this key change even when the same locale is set again.
        Preferences.Default.Set("app_locale_changed", DateTime.UtcNow.Ticks.ToString());
        CultureChanged?.Invoke(cultureName);
    }
}
