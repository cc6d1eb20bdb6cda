/*
 * Checks the Inicio page against the shared app fixture. It reads the day's figures from the
 * screen, makes one sale through the service, pulls to refresh and compares the totals before and
 * after. It then opens each shortcut button and checks the page title it leads to.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace LoteriasApp.Tests;

[Collection("app")]
public class MainTests(AppFixture app)
{
    // un monto de Inicio, en el formato de moneda del telefono
    static decimal Cifra(string screen, string tarjeta) =>
        decimal.Parse(Regex.Match(screen, tarjeta + @"\s+(\S+)").Groups[1].Value, NumberStyles.Currency, CultureInfo.CurrentCulture);

    [Fact]
    public async Task Inicio_shows_todays_figures_a_pull_adds_a_new_sale_and_its_buttons_open_the_pages()
    {
        await app.LoginAsync();
        await app.Do("menu Inicio");
        var antes = await app.Do("pull");
        Assert.Contains("Banca La Suerte", antes);
        Assert.Contains("juan", antes);
        Assert.Contains(DominicanTime.Today.ToString("dd/MM/yyyy"), antes);

        await SaleTests.SellAsync(app, 7, "45", 15);
        var despues = await app.Do("pull");
        // The check is relative to the figure read before the sale, so sales left by other tests
        // on the same fixture do not matter.
        Assert.Equal(Cifra(antes, "Ventas") + 15, Cifra(despues, "Ventas"));
        Assert.True(Cifra(despues, "Comisión") > Cifra(antes, "Comisión"));

        foreach (var (boton, titulo) in new[] { ("Vender", "Nueva Venta"), ("Pagar premio", "Pago de Ticket"), ("Cierre del día", "Cierre del Dia"), ("Historial", "Historial de Tickets") })
        {
            // Each tap leaves Inicio, so the loop goes back there before every button.
            await app.Do("menu Inicio");
            Assert.Contains($"== {titulo} ==", await app.Do("tap " + boton));
        }
    }
}
