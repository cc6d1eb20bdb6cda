/*
 * Calls three account endpoints on the "ZenraNixApi" named client and turns every outcome into a
 * result object rather than throwing. Each method posts its model as UTF-8 JSON and deserializes
 * the reply case-insensitively on success. The two UserProfile methods report problems through
 * objErrorModel. They use the server's own error model on 400, a status message for other
 * statuses, and fixed messages for connection failures and other exceptions. ValidateVendorAsync
 * reports only exceptions, through msg.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using LoteriasApp.Models.Api;

namespace LoteriasApp.Services.Api;

public class LoginApiService : ILoginApiService
{
    private readonly IHttpClientFactory _httpClientFactory;

    public LoginApiService(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// A non-null objErrorModel on the returned profile marks failure; on success the profile is
    /// whatever the server sent.
    /// </summary>
    public async Task<UserProfile> ValidateUserAsync(LoginModel login)
    {
        var userProfile = new UserProfile();

        try
        {
            var httpClient = _httpClientFactory.CreateClient("ZenraNixApi");
            var jsonContent = new StringContent(
                JsonSerializer.Serialize(login),
                Encoding.UTF8,
                "application/json");

            var response = await httpClient.PostAsync("api/account/CreateToken", jsonContent);
            var resultString = await response.Content.ReadAsStringAsync();

            // On success the deserialized profile replaces the placeholder. A JSON null body
            // becomes an error profile, but a body without a user passes through unchanged, unlike
            // in ValidateUserDataAsync.
            if (response.IsSuccessStatusCode)
            {
                userProfile = JsonSerializer.Deserialize<UserProfile>(resultString, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });

                // Verify deserialization was successful
                if (userProfile == null)
                {
                    userProfile = new UserProfile
                    {
                        objErrorModel = new ErrorModel { msg = "Respuesta invalida del servidor" }
                    };
                }
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                // A 400 body that is not valid JSON throws JsonException, which the general catch
                // turns into an "Error: ..." message.
                userProfile.objErrorModel = JsonSerializer.Deserialize<ErrorModel>(resultString, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
            }
            else
            {
                // Any other status, such as 500, gives a message built from the enum name, for
                // example "Error del servidor: InternalServerError".
                userProfile.objErrorModel = new ErrorModel { msg = $"Error del servidor: {response.StatusCode}" };
            }
        }
        catch (HttpRequestException)
        {
            userProfile.objErrorModel = new ErrorModel { msg = "No se pudo conectar con el servidor. Verifique su conexion a internet." };
        }
        catch (TaskCanceledException)
        {
            // HttpClient timeouts surface as TaskCanceledException; this clause sits before the
            // general one because the type derives from Exception.
            userProfile.objErrorModel = new ErrorModel { msg = "La solicitud tardo demasiado. Intente de nuevo." };
        }
        catch (Exception ex)
        {
            userProfile.objErrorModel = new ErrorModel { msg = $"Error: {ex.Message}" };
        }

        return userProfile;
    }

    public async Task<VendorValidationResponse> ValidateVendorAsync(DeviceData device)
    {
        var result = new VendorValidationResponse();

        try
        {
            var httpClient = _httpClientFactory.CreateClient("ZenraNixApi");
            var jsonContent = new StringContent(
                JsonSerializer.Serialize(device),
                Encoding.UTF8,
                "application/json");

            // The body is read only on success; any other status returns the empty default
            // response with msg still null.
            var response = await httpClient.PostAsync("api/account/GetCodeInformation", jsonContent);

            if (response.IsSuccessStatusCode)
            {
                var resultString = await response.Content.ReadAsStringAsync();
                result = JsonSerializer.Deserialize<VendorValidationResponse>(resultString, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                }) ?? new VendorValidationResponse();
            }
        }
        catch (HttpRequestException)
        {
            result.msg = "No se pudo conectar con el servidor.";
        }
        catch (Exception ex)
        {
            result.msg = $"Error: {ex.Message}";
        }

        return result;
    }

    public async Task<UserProfile> ValidateUserDataAsync(LoginModelNew login)
    {
        var userProfile = new UserProfile();

        try
        {
            var httpClient = _httpClientFactory.CreateClient("ZenraNixApi");
            var jsonContent = new StringContent(
                JsonSerializer.Serialize(login),
                Encoding.UTF8,
                "application/json");

            var response = await httpClient.PostAsync("api/account/UserRequestConnection", jsonContent);
            var resultString = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                userProfile = JsonSerializer.Deserialize<UserProfile>(resultString, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });

                // Unlike ValidateUserAsync, a success reply with no user, or a null body, is
                // reported as "Usuario no encontrado".
                if (userProfile?.user == null)
                {
                    userProfile = new UserProfile
                    {
                        objErrorModel = new ErrorModel { msg = "Usuario no encontrado" }
                    };
                }
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                // A 400 body is handled as in ValidateUserAsync; a timeout here has no dedicated
                // message and falls to the general catch.
                userProfile.objErrorModel = JsonSerializer.Deserialize<ErrorModel>(resultString, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
            }
            else
            {
                userProfile.objErrorModel = new ErrorModel { msg = $"Error del servidor: {response.StatusCode}" };
            }
        }
        catch (HttpRequestException)
        {
            userProfile.objErrorModel = new ErrorModel { msg = "No se pudo conectar con el servidor." };
        }
        catch (Exception ex)
        {
            userProfile.objErrorModel = new ErrorModel { msg = $"Error: {ex.Message}" };
        }

        return userProfile;
    }
}
