/*
 * Starts the app by applying the saved currency setting and then showing a green splash page with
 * the app name and a spinner. Without blocking window creation, it checks the stored session
 * through the injected auth service. If the user is logged in and the token is valid, the window
 * switches to the main shell; otherwise it shows the login page. Two static helpers set or read
 * the root page of the first window.
 */
using LoteriasApp.Helpers;
using LoteriasApp.Services.Api;
using LoteriasApp.Views;

namespace LoteriasApp;

public partial class App : Application
{
    public App()
    {
        // This runs before InitializeComponent, so the setting is in place before the XAML
        // resources load.
        Moneda.AplicarGuardada();
        InitializeComponent();
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        var splash = new ContentPage
        {
            BackgroundColor = Color.FromArgb("#388E3C"),
            Content = new VerticalStackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 20,
                Children =
                {
                    new Label
                    {
                        Text = "LottoKing",
                        FontSize = 36,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Colors.White,
                        HorizontalOptions = LayoutOptions.Center
                    },
                    new ActivityIndicator
                    {
                        IsRunning = true,
                        Color = Colors.White,
                        HeightRequest = 40
                    }
                }
            }
        };

        var window = new Window(splash);

        // Verificar sesión después de que la ventana esté activa
        CheckAuthAndNavigateAsync(window);

        // The window is returned with the splash still showing, because the session check is
        // started without being awaited. The check replaces window.Page later.
        return window;
    }

    /// <summary>
    /// Falls through to the login page if the auth service is not registered, the user is not
    /// logged in, the token is invalid, or any call throws.
    /// </summary>
    private async Task CheckAuthAndNavigateAsync(Window window)
    {
        // Pequeña espera para que la UI del splash se pinte
        await Task.Yield();

        try
        {
            var services = IPlatformApplication.Current?.Services;
            var authService = services?.GetService<IAuthSessionService>();
            if (authService != null)
            {
                var isLoggedIn = await authService.IsLoggedInAsync();
                if (isLoggedIn)
                {
                    var isValid = await authService.IsTokenValidAsync();
                    if (isValid)
                    {
                        // The page swap is dispatched to the main thread, since it runs after
                        // awaited calls.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            window.Page = new AppShell();
                        });
                        // Returning here skips the login fallback below.
                        return;
                    }
                }
            }
        }
        catch (Exception)
        {
            // Si falla la verificación (ej: sin red), ir al login
        }

        // Sin sesión o error → ir al login
        MainThread.BeginInvokeOnMainThread(() =>
        {
            var loginPage = IPlatformApplication.Current?.Services?.GetService<LoginPage>();
            // If LoginPage is not registered, an empty ContentPage is shown inside the
            // NavigationPage.
            window.Page = new NavigationPage(loginPage ?? new ContentPage());
        });
    }

    /// <summary>
    /// Only the first window is affected. The call does nothing when no window exists.
    /// </summary>
    public static void NavigateToRootPage(Page page)
    {
        if (Application.Current?.Windows.Count > 0)
            Application.Current.Windows[0].Page = page;
    }

    /// <summary>
    /// Returns null when the app has no windows.
    /// </summary>
    public static Page? GetCurrentPage()
    {
        if (Application.Current?.Windows.Count > 0)
            return Application.Current.Windows[0].Page;
        return null;
    }
}
