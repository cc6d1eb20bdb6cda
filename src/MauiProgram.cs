/*
 * Builds the MAUI app and its dependency container: UI libraries, an icon font, one named HTTP
 * client whose requests pass through AuthTokenHandler, singleton services, and transient view
 * models and pages. After Build, the container is stored in AppServices so code that the container
 * does not create can still resolve services.
 */
using CommunityToolkit.Maui;
using LoteriasApp.Services;
using LoteriasApp.Services.Api;
using LoteriasApp.ViewModels;
using LoteriasApp.Views;
using Microsoft.Extensions.DependencyInjection;
using ZXing.Net.Maui.Controls;

namespace LoteriasApp;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .UseBarcodeReader()
            .ConfigureFonts(fonts => fonts.AddFont("fa-solid-900.ttf", "FontAwesomeSolid"));

        // An environment variable, when set, replaces ApiConfig.BaseUrl. It must be an absolute
        // URI, or the Uri constructor throws when the named client is first created, not at
        // startup.
        var baseUrl = Environment.GetEnvironmentVariable("LOTTOKING_API_URL") ?? ApiConfig.BaseUrl;
        // Handlers added with AddHttpMessageHandler must be transient, because IHttpClientFactory
        // builds a fresh handler pipeline for the clients it creates.
        builder.Services.AddTransient<AuthTokenHandler>();
        builder.Services.AddHttpClient("ZenraNixApi", client => client.BaseAddress = new Uri(baseUrl))
            .AddHttpMessageHandler<AuthTokenHandler>();

        // Services are singletons, so every view model shares one instance and any state it keeps
        // for the app's lifetime.
        builder.Services.AddSingleton<IMessageService, MessageService>();
        builder.Services.AddSingleton<IAuthSessionService, AuthSessionService>();
        builder.Services.AddSingleton<ILoginApiService, LoginApiService>();
        builder.Services.AddSingleton<IVendorApiService, VendorApiService>();
        builder.Services.AddSingleton<ITicketApiService, TicketApiService>();
        builder.Services.AddSingleton<IPrinterService, PrinterService>();
        builder.Services.AddSingleton<IPdfService, PdfService>();
        builder.Services.AddSingleton<ITicketEscPos, TicketEscPos>();

        // View models and pages are transient: each resolve gives a new instance with fresh state.
        builder.Services.AddTransient<LoginViewModel>();
        builder.Services.AddTransient<MainViewModel>();
        builder.Services.AddTransient<SaleViewModel>();
        builder.Services.AddTransient<PaymentViewModel>();
        builder.Services.AddTransient<TicketCancellationViewModel>();
        builder.Services.AddTransient<TicketsHistoryViewModel>();
        builder.Services.AddTransient<CashierCloseViewModel>();
        builder.Services.AddTransient<CloseDayViewModel>();
        builder.Services.AddTransient<MisNumerosViewModel>();
        builder.Services.AddTransient<LoteriasViewModel>();
        builder.Services.AddTransient<SettingsViewModel>();
        builder.Services.AddTransient<VersionViewModel>();

        builder.Services.AddTransient<LoginPage>();
        builder.Services.AddTransient<MainPage>();
        builder.Services.AddTransient<SalePage>();
        builder.Services.AddTransient<PaymentPage>();
        builder.Services.AddTransient<TicketCancellationPage>();
        builder.Services.AddTransient<TicketsHistoryPage>();
        builder.Services.AddTransient<CashierClosePage>();
        builder.Services.AddTransient<CloseDayPage>();
        builder.Services.AddTransient<MisNumerosPage>();
        builder.Services.AddTransient<LoteriasPage>();
        builder.Services.AddTransient<SettingsPage>();
        builder.Services.AddTransient<VersionPage>();

        var app = builder.Build();
        AppServices.Services = app.Services;
        return app;
    }
}

public static class AppServices
{
    /// <summary>
    /// Stays default! until CreateMauiApp has run, so reading it earlier yields null.
    /// </summary>
    public static IServiceProvider Services { get; set; } = default!;
}
