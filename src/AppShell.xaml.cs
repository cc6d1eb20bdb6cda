/*
 * Sets up the main shell: it starts app initialization without waiting for it, registers the
 * settings and sale routes, and binds to itself so XAML can use its version text and logout
 * command. Logout asks for confirmation and then clears the stored session when the service can be
 * found, ignoring any errors. It then replaces the root page with the login page wrapped in a
 * NavigationPage.
 */
using System.Windows.Input;
using LoteriasApp.Services.Api;
using LoteriasApp.Services;
using LoteriasApp.Views;
using Microsoft.Extensions.DependencyInjection;

namespace LoteriasApp;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
        // The constructor carries on before StartupService.InitAppAsync completes.
        InitAppData();

        Routing.RegisterRoute(nameof(SettingsPage), typeof(SettingsPage));
        Routing.RegisterRoute(nameof(SalePage), typeof(SalePage));

        // Binding to the shell itself lets XAML reach VersionApp, VersionAppLarga and
        // LogoutCommand.
        BindingContext = this;
    }

    // Versión corta (para mostrar en el Shell)
    public string VersionApp =>
        "v" + AppInfo.Current.VersionString;

    // Versión larga (para el pie del menú)
    public string VersionAppLarga =>
        "LottoKing v" + AppInfo.Current.VersionString;

    private async void InitAppData()
    {
        await StartupService.InitAppAsync();
    }
    private IAuthSessionService? GetAuthSession()
    {
        // Primero intentar el scope del shell, luego el de la aplicación
        return Handler?.MauiContext?.Services.GetService<IAuthSessionService>()
            ?? Application.Current?.Handler?.MauiContext?.Services.GetService<IAuthSessionService>();
    }

    private async void Logout()
    {
        var confirm = await DisplayAlert(
            "Cerrar Sesion",
            "Esta seguro que desea cerrar sesion?",
            "Si",
            "No");

        if (!confirm) return;

        // Limpiar sesion
        try
        {
            // Errors while resolving or clearing the session are swallowed, so navigation to login
            // still happens.
            var authSession = GetAuthSession();
            if (authSession != null)
                await authSession.ClearSessionAsync();
        }
        catch { }

        // Navegar al Login
        var loginPage = Handler?.MauiContext?.Services.GetService<LoginPage>() ?? new ContentPage();
        // If LoginPage is not registered, an empty ContentPage becomes the root instead.
        App.NavigateToRootPage(new NavigationPage(loginPage));
    }

    /// <summary>
    /// Each read of this property builds a new Command.
    /// </summary>
    public ICommand LogoutCommand => new Command(Logout);
}
