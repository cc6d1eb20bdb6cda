/*
 * Checks that the cashier close refuses an end date before the start date. It then totals
 * yesterday's seeded sales and prints them to the printer paired by Preparar.ImpresoraAsync.
 */
namespace LoteriasApp.Tests;

[Collection("app")]
public class CashierCloseTests(AppFixture app)
{
    [Fact]
    public async Task A_range_with_sales_shows_its_totals_and_is_printed()
    {
        await app.LoginAsync();
        var impreso = await Preparar.ImpresoraAsync(app);
        await app.Do("menu Cuadre de Caja");

        // Start today and end yesterday: the range is refused, and no print button is offered.
        await app.Do($"date 1 = {Preparar.Dia(0)}");
        await app.Do($"date 2 = {Preparar.Dia(-1)}");
        var pantalla = await app.Do("tap Consultar");
        Assert.Contains("La fecha final no puede ser anterior a la inicial.", pantalla);
        Assert.DoesNotContain("[Imprimir]", pantalla);

        await app.Do($"date 1 = {Preparar.Dia(-1)}");
        pantalla = await app.Do("tap Consultar");
        // ayer: Nacional 50, Leidsa 10, Loteka 100; el anulado de King no cuenta; comision 10%
        Assert.Contains("Banca La Suerte", pantalla);
        // The sum is 50 + 10 + 100 = 160.00, and 10% of 160 gives the 16.00 commission.
        Assert.Matches(@"Ventas\s+160\.00", pantalla);
        Assert.Matches(@"Comisión\s+16\.00", pantalla);
        Assert.Contains("Loteka", pantalla);
        Assert.Contains("Leidsa", pantalla);
        Assert.DoesNotContain("King Lottery", pantalla);

        pantalla = await app.Do("tap Imprimir");
        Assert.Contains("Cuadre enviado a la impresora", pantalla);
        // impreso reads only the bytes written since ImpresoraAsync ran, so prints from earlier
        // tests are not matched.
        Assert.Contains("CUADRE DE CAJA", impreso());
        Assert.Matches(@"Loteka\s+100\.00", impreso());
    }
}
