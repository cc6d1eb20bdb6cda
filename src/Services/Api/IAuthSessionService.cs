using LoteriasApp.Models.Api;

namespace LoteriasApp.Services.Api;

/// <summary>
/// Holds the logged-in session, and ClearSessionAsync wipes all of it on logout.
/// </summary>
public interface IAuthSessionService
{
    Task SaveSessionAsync(UserProfile profile); // Guarda el perfil completo tras validar usuario
    Task SaveVendorInfoAsync(int ownerId, string name, string slogan, string currencySymbol);
    Task<string?> GetTokenAsync();       // x-api-key
    Task<string?> GetUserIdAsync();      // idusuario
    Task<int> GetOwnerIdAsync();         // idowner
    Task<int> GetCommissionAsync();      // TSpersonalizada
    Task<int> GetCommissionSupervisorAsync();      // TSpersonalizadaSupervisor
    Task<string?> GetUserNameAsync();    // lastname (nombre del usuario)
    Task<string?> GetVendorNameAsync();  // businessname (nombre de la banca)
    Task<string?> GetSloganAsync();      // flecha ticket
    /// <summary>
    /// This is the only synchronous getter, so it can be read without awaiting.
    /// </summary>
    string GetCurrencySymbol();         // currency symbol
    Task ClearSessionAsync();            // Limpia todo (logout)
    /// <summary>
    /// True only when both the token and the user id are present.
    /// </summary>
    Task<bool> IsLoggedInAsync();        // Verifica si existe token + userId
    /// <summary>
    /// Checks the token's length only, not whether the server accepts it.
    /// </summary>
    Task<bool> IsTokenValidAsync();      // Verifica si el token es válido (longitud adecuada)
}
