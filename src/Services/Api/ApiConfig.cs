/*
 * Holds compile-time constants for the API base address and the app's display name and version.
 */
namespace LoteriasApp.Services.Api
{
    // ============================
    // Configuración Base
    // ============================
    public static class ApiConfig
    {
        public const string BaseUrl = "https://lotto.drarerio.net/";

        public const string AppName = "LottoKing App";

        public const string AppVersion = "2.0.0";
    }
}
