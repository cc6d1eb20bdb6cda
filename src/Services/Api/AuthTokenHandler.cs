using System.Net;
using System.Net.Http.Headers;
using LoteriasApp.Views;

namespace LoteriasApp.Services.Api;

/// <summary>
/// Attaches the saved bearer token to every request. On a 401 it clears the session and returns to
/// the login page.
/// </summary>
public class AuthTokenHandler : DelegatingHandler
{
    private readonly IMessageService _messageService;

    // Solo se avisa una vez por sesion si secure storage no responde.
    private static bool _avisoStorageDado = false;

    public AuthTokenHandler(IMessageService messageService)
    {
        _messageService = messageService;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        try
        {
            var token = await SecureStorage.GetAsync("auth_token");
            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
        }
        catch (Exception ex)
        {
            // Secure storage no respondio. La peticion saldra sin token y el
            // servidor la va a rechazar con 401, asi que se le avisa al vendedor.
            System.Diagnostics.Debug.WriteLine($"[AuthTokenHandler] No se pudo leer el token: {ex.Message}");
            // The flag is static, so this warning shows once per process across all handler
            // instances.
            if (!_avisoStorageDado)
            {
                _avisoStorageDado = true;
                await AvisarAsync("No se pudo leer la sesion guardada en este telefono. Salga y vuelva a entrar con su PIN.");
            }
        }

        // The request is sent even when no token could be read.
        var response = await base.SendAsync(request, cancellationToken);

        // The 401 response is still returned to the caller after the session is cleared.
        if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            await HandleUnauthorizedAsync();
        }

        return response;
    }

    private async Task HandleUnauthorizedAsync()
    {
        try
        {
            // Token expired or invalid - clear session and redirect to login
            SecureStorage.Remove("auth_token");
            // Clears every stored preference, not only session values.
            Preferences.Clear();

            await AvisarAsync("Su sesion vencio. Salga y vuelva a entrar con su PIN.");

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                // Falls back to an empty ContentPage when LoginPage cannot be resolved, so
                // navigation away from the expired session still happens.
                var loginPage = IPlatformApplication.Current?.Services?.GetService<LoginPage>()
                    ?? new ContentPage();

                App.NavigateToRootPage(new NavigationPage(loginPage));
            });
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"[AuthTokenHandler] HandleUnauthorizedAsync failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Muestra un aviso breve. Se deja todo dentro de un try porque un error aqui
    /// no debe tumbar la peticion.
    /// </summary>
    private async Task AvisarAsync(string texto)
    {
        try
        {
            await MainThread.InvokeOnMainThreadAsync(
                () => _messageService.ShowToastAsync(texto,
                    CommunityToolkit.Maui.Core.ToastDuration.Short));
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"[AuthTokenHandler] No se pudo mostrar el aviso: {ex.Message}");
        }
    }
}
