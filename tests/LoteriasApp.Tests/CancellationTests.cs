/*
 * Sells a ticket, cancels it on the Anular Ticket page and checks that the history marks it
 * ANULADO. The first tap, with no reason typed, must stop at the reason prompt. Only the second
 * tap, after the reason, cancels the ticket.
 */
namespace LoteriasApp.Tests;

[Collection("app")]
public class CancellationTests(AppFixture app)
{
    [Fact]
    public async Task A_ticket_of_today_is_cancelled_with_a_reason_and_the_history_shows_it()
    {
        await app.LoginAsync();
        var code = await SaleTests.SellAsync(app, 7, "68", 25);

        await app.Do("menu Anular Ticket");
        await app.Do($"type Ingrese o escanee el codigo = {code}");
        var screen = await app.Do("tap Anular Ticket");
        Assert.Contains("Escriba el motivo de la anulacion", screen);

        await app.Do("type Motivo de la anulacion = El cliente se equivoco de numero");
        Assert.Contains($"Ticket {code} anulado", await app.Do("tap Anular Ticket"));

        await app.Do("menu Historial de Tickets");
        await app.Do($"type Buscar por codigo de ticket = {code}");
        Assert.Contains("ANULADO", await app.Do("enter Buscar por codigo de ticket"));
    }
}
