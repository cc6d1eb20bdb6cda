namespace LoteriasApp.Services;

using SQLite;
using LoteriasApp.Models;

/// <summary>
/// Servicio que maneja la inicialización de la app.
/// </summary>
public static class StartupService
{
    /// <summary>
    /// Inicializa todo lo necesario al arrancar la app:
    /// - Inicializa la base de datos via DatabaseService.
    /// - Crea el registro de Settings por defecto si no existe.
    /// </summary>
    public static async Task InitAppAsync()
    {
        // Inicializar la BD de datos via DatabaseService.
        await DatabaseService.InitializeAsync();

        // Must run after InitializeAsync so the Settings table exists.
        var conn = DatabaseService.GetConnection();
        var settings = await conn.Table<Settings>().FirstOrDefaultAsync();
        // Only the first row is read, so a single Settings row is assumed. Defaults are inserted
        // only when none exists, which keeps later edits.
        if (settings == null)
        {
            settings = new Settings
            {
                LastSyncDate = DateTime.MinValue,
                LicenseIsActive = true,
                TicketHeader = "ZenraNix",
                TicketFooter = "Gracias por preferirnos!",
                PrinterName = string.Empty,
            };
            await conn.InsertAsync(settings);
        }
    }
}
