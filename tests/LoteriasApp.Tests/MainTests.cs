using LoteriasApp.Models.Api;
using LoteriasApp.Services.Api;
using Microsoft.Extensions.DependencyInjection;

namespace LoteriasApp.Tests;

[Collection("app")]
public class MainTests(AppFixture app)
{
    [Fact]
    public async Task Inicio_shows_todays_figures_and_its_buttons_open_the_pages()
    {
        await app.LoginAsync();
        await SaleTests.SellAsync(app, 7, "45", 15);
        await LoginTests.LogoutAsync(app);
        await app.LoginAsync();

        var hoy = DominicanTime.Today.ToString("dd/MM/yyyy");
        var cuadre = await app.Services.GetRequiredService<ITicketApiService>()
            .GetCuadreResponseAsync(new CuadreModel { fecha_desde = hoy, fecha_hasta = hoy });

        var screen = await app.Do("menu Inicio");
        Assert.Contains("Banca La Suerte", screen);
        Assert.Contains("juan", screen);
        Assert.Contains(hoy, screen);
        Assert.True(cuadre!.Ventas >= 15);
        Assert.Contains($"{cuadre.Ventas:C}", screen);
        Assert.Contains($"{cuadre.Resultado:C}", screen);

        foreach (var (boton, titulo) in new[] { ("Vender", "Nueva Venta"), ("Pagar premio", "Pago de Ticket"), ("Cierre del día", "Cierre del Dia"), ("Historial", "Historial de Tickets") })
        {
            await app.Do("menu Inicio");
            Assert.Contains($"== {titulo} ==", await app.Do("tap " + boton));
        }
    }
}
