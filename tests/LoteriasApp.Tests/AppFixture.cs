/*
 * Shares one running API, one temporary data folder and one app across every test class in the
 * "app" collection, so tests see each other's data and screen state. The constructor points the
 * app at the API and folder through environment variables, builds it with MauiProgram and shows
 * the first screen. LoginAsync brings whatever screen is open to the logged-in Shell, and Dispose
 * stops the API and removes the folder.
 */
extern alias api;
using api::LotteryApi;
using Microsoft.AspNetCore.Builder;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace LoteriasApp.Tests;

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture> { }

// The API replacement on a free 127.0.0.1 port, a temporary app data folder and the app as
// MauiProgram builds it, shown through the MAUI stand-in's text screen.
public sealed class AppFixture : IDisposable
{
    public const string BancaCode = "123456";
    public const string Pin = "1234";

    public string DataDir { get; } = Directory.CreateTempSubdirectory("lottoking-tests-").FullName;
    public string ApiUrl { get; }
    public WebApplication Api { get; }
    public MauiApp App { get; }
    public IServiceProvider Services => App.Services;
    public TextScreen Screen { get; }

    public AppFixture()
    {
        Environment.SetEnvironmentVariable("LOTTOKING_APP_DATA", DataDir);
        Environment.SetEnvironmentVariable("LOTTOKING_PRINTERS", Path.Combine(DataDir, "printers"));
        // Order matters here: the API URL is known only after Start binds a port, so it is
        // exported after this line but before the app is created.
        Api = ApiServer.Start("http://127.0.0.1:0");
        ApiUrl = Api.Urls.First().TrimEnd('/') + "/";
        Environment.SetEnvironmentVariable("LOTTOKING_API_URL", ApiUrl);
        App = MauiProgram.CreateMauiApp();
        Screen = TextScreen.Start(App);
        Screen.RunCommandAsync("show").GetAwaiter().GetResult();
    }

    public Task<string> Do(string command) => Screen.RunCommandAsync(command);

    public async Task LoginAsync()
    {
        // If the window already shows the Shell, the seller is logged in and nothing is typed.
        if (Application.Current?.Windows[0].Page is Shell)
            return;
        var screen = await Do("show");
        // A screen with Cambiar but no PIN field is sent back to the code step. Because screen is
        // not re-read after the tap, the code is then typed below. When the PIN field is already
        // shown, the code step is skipped.
        if (screen.Contains("Cambiar") && !screen.Contains("{PIN"))
            await Do("tap Cambiar");
        if (!screen.Contains("{PIN"))
        {
            await Do($"type Codigo de la banca = {BancaCode}");
            await Do("tap Verificar");
        }
        await Do($"type PIN = {Pin}");
        await Do("tap Iniciar Sesion");
        Assert.IsAssignableFrom<Shell>(Application.Current!.Windows[0].Page);
    }

    public void Dispose()
    {
        Api.StopAsync().GetAwaiter().GetResult();
        // An IOException while deleting is swallowed, so the folder is left behind instead of
        // failing the run.
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }
}
