/*
 * Checks the Mis Numeros page after a sale made through the service. The sold list shows the
 * number with its lottery and available amount, and the Restringidos and Retiros tabs replace that
 * list. A pull on Vendidos picks up a sale made while the page was already open.
 */
namespace LoteriasApp.Tests;

[Collection("app")]
public class MisNumerosTests(AppFixture app)
{
    [Fact]
    public async Task Shows_numbers_sold_restricted_and_cash_movements_and_refreshes()
    {
        await app.LoginAsync();
        await SaleTests.SellAsync(app, 7, "07", 10);

        var pantalla = await app.Do("menu Mis Numeros");
        // el 07 de quiniela tiene tope de 500 en todas las loterias
        Assert.Contains("07 Quiniela", pantalla);
        Assert.Contains("King Lottery Noche · 1 jugada", pantalla);
        Assert.Matches(@"Disponible: RD\$\d+", pantalla);
        Assert.Contains("numeros vendidos hoy", pantalla);

        pantalla = await app.Do("tap Restringidos");
        Assert.Contains("Nacional · bloqueado", pantalla);
        Assert.Contains("Todas · tope 500.00", pantalla);
        Assert.DoesNotContain("07 Quiniela", pantalla);

        pantalla = await app.Do("tap Retiros");
        Assert.DoesNotContain("Nacional · bloqueado", pantalla);

        // This sale happens after the page was shown, so only the pull further down makes 58
        // appear.
        await SaleTests.SellAsync(app, 7, "58", 5);
        await app.Do("tap Vendidos");
        pantalla = await app.Do("pull");
        Assert.Contains("58 Quiniela", pantalla);
    }
}
