/*
 * Covers login, logout and session expiry on the shared app. Each test leaves the seller logged in
 * again for the tests that follow. CloseAlertsAsync and LogoutAsync are also used by other tests
 * to clear open alerts and to return to the code screen. One test builds fresh windows the way the
 * host does at start, to see whether the saved token expiry leads to the Shell or to the login
 * page.
 */
using System.Text.RegularExpressions;
using LoteriasApp.Services.Api;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace LoteriasApp.Tests;

[Collection("app")]
public class LoginTests(AppFixture app)
{
    // avisos que quedaron abiertos: se cierran con su ultimo boton
    internal static async Task CloseAlertsAsync(AppFixture app)
    {
        while (app.Screen.PendingAlert is { } a)
            await app.Do("answer " + Regex.Match(a, @"\[([^\]]+)\]$").Groups[1].Value);
    }

    internal static async Task LogoutAsync(AppFixture app)
    {
        await CloseAlertsAsync(app);
        // Already outside the Shell, so there is no session to close.
        if (Application.Current!.Windows[0].Page is not Shell) return;
        await app.Do("menu Cerrar Sesion");
        // Logout asks for confirmation, and answering Si must land on the code entry screen.
        Assert.Contains("Codigo de la Banca", await app.Do("answer Si"));
    }

    [Fact]
    public async Task Wrong_code_and_wrong_pin_are_refused_then_the_seller_logs_in_and_out()
    {
        await LogoutAsync(app);

        await app.Do("type Codigo de la banca = 999999");
        // 999999 has six digits but matches no banca, so it gets the not-valid message rather than
        // the length message below.
        Assert.Contains("Codigo de banca no valido", await app.Do("tap Verificar"));

        await app.Do("type Codigo de la banca = 123");
        Assert.Contains("6 digitos", await app.Do("tap Verificar"));

        await app.Do($"type Codigo de la banca = {AppFixture.BancaCode}");
        var screen = await app.Do("tap Verificar");
        Assert.Contains("Banca La Suerte", screen);
        Assert.Contains("{PIN", screen);

        await app.Do("type PIN = 9999");
        Assert.Contains("PIN incorrecto", await app.Do("tap Iniciar Sesion"));

        await app.Do($"type PIN = {AppFixture.Pin}");
        await app.Do("tap Iniciar Sesion");
        Assert.IsAssignableFrom<Shell>(Application.Current!.Windows[0].Page);

        // lo que App revisa al arrancar: la sesion guardada sigue valida
        var session = app.Services.GetRequiredService<IAuthSessionService>();
        // Both checks must hold: a stored session exists, and its token has not expired.
        Assert.True(await session.IsLoggedInAsync() && await session.IsTokenValidAsync());

        await LogoutAsync(app);
        Assert.False(await session.IsLoggedInAsync());
        // Logs back in so the following tests start inside the Shell.
        await app.LoginAsync();
    }

    // la ventana que el anfitrion abre al arrancar (App.CreateWindow), cuando deja el splash
    static async Task<Page?> StartPageAsync()
    {
        // CreateWindow gets no activation state, as at start-up, and the window may show a splash
        // page at first.
        var window = (Window)((IApplication)Application.Current!).CreateWindow(null);
        // Polls every 50 ms for up to 100 tries, about 5 seconds, until the page is the Shell or
        // the login NavigationPage. After that it returns whatever page is there.
        for (int i = 0; i < 100 && window.Page is not (Shell or NavigationPage); i++) await Task.Delay(50);
        return window.Page;
    }

    [Fact]
    public async Task The_start_opens_the_shell_while_the_saved_session_holds_in_dominican_time_and_the_login_once_it_expired()
    {
        await app.LoginAsync();
        // Saves the stored expiry and TZ so the finally block can restore both for later tests.
        var (guardada, tz) = (Preferences.Get("token_expiration", string.Empty), Environment.GetEnvironmentVariable("TZ"));
        Environment.SetEnvironmentVariable("TZ", "America/Santo_Domingo");
        // ClearCachedData makes TimeZoneInfo.Local pick up the new TZ value, and it is cleared
        // again after TZ is restored.
        TimeZoneInfo.ClearCachedData();
        try
        {
            // An expiry two hours ahead in UTC, written in round-trip "O" format, must open the
            // Shell.
            Preferences.Set("token_expiration", DateTime.UtcNow.AddHours(2).ToString("O"));
            Assert.IsAssignableFrom<Shell>(await StartPageAsync());

            // An expiry one minute in the past must fall back to the login NavigationPage.
            Preferences.Set("token_expiration", DateTime.UtcNow.AddMinutes(-1).ToString("O"));
            Assert.IsType<NavigationPage>(await StartPageAsync());
        }
        finally
        {
            Preferences.Set("token_expiration", guardada);
            Environment.SetEnvironmentVariable("TZ", tz);
            TimeZoneInfo.ClearCachedData();
        }
    }

    [Fact]
    public async Task An_expired_token_sends_the_seller_back_to_login()
    {
        await LogoutAsync(app);
        await app.LoginAsync();
        // Replaces the stored token with the text "vencido". The next page that loads must report
        // the expired session and show the code screen.
        await SecureStorage.SetAsync("auth_token", "vencido");

        var screen = await app.Do("menu Nueva Venta");
        Assert.Contains("Su sesion vencio", screen);
        Assert.Contains("Codigo de la Banca", screen);
        // The expiry alert stays open, so it is closed before logging in again.
        await CloseAlertsAsync(app);

        await app.LoginAsync();
    }
}
