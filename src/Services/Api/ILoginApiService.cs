using LoteriasApp.Models.Api;

namespace LoteriasApp.Services.Api;

/// <summary>
/// Every method returns a nullable result, so callers must handle null before reading the profile
/// or vendor data.
/// </summary>
public interface ILoginApiService
{
    /// <summary>
    /// Valida las credenciales del usuario
    /// </summary>
    Task<UserProfile?> ValidateUserAsync(LoginModel login);
    
    /// <summary>
    /// Valida los datos del dispositivo y obtiene información del vendedor
    /// </summary>
    Task<VendorValidationResponse?> ValidateVendorAsync(DeviceData device);
    
    /// <summary>
    /// Valida los datos del usuario usando la nueva API
    /// </summary>
    Task<UserProfile?> ValidateUserDataAsync(LoginModelNew login);
}
