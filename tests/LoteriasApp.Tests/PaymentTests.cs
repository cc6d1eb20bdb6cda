using LoteriasApp.Models.Api;
using LoteriasApp.Services.Api;
using Microsoft.Extensions.DependencyInjection;

namespace LoteriasApp.Tests;

[Collection("app")]
public class PaymentTests(AppFixture app)
{
    [Fact]
    public async Task A_winning_ticket_is_consulted_typed_and_scanned_paid_once_and_refused_the_second_time()
    {
        await app.LoginAsync();
        await app.Do("menu Pagar Ticket");

        // 1000004: tripleta 05-11-22 (acierta 1ra y 2da) 10 x 100 + quiniela 29 en 3ra 25 x 4
        await app.Do("tap Escanear QR");
        var screen = await app.Do("scan 1000004");
        Assert.Contains("Ticket 1000004", screen);
        // 10 x 100 + 25 x 4 = 1,000 + 100 = 1,100.
        Assert.Contains("RD$1,100.00", screen);

        // otro vendedor lo paga mientras esta en pantalla: el rechazo quita el ticket y su boton
        await app.Services.GetRequiredService<ITicketApiService>().PayTicketAsync(new AnulateTicketModel { Ticket = "1000004" });
        screen = await app.Do("tap Pagar RD$1,100.00");
        Assert.Contains("ya fue pagado", screen);
        Assert.DoesNotContain("Pagar RD$", screen);

        // 1000001: quiniela 25 en 1ra de Nacional, 50 x 60
        await app.Do("type Ingrese o escanee el codigo = 1000001");
        screen = await app.Do("tap Consultar Ticket");
        Assert.Contains("JUGADAS GANADORAS", screen);
        Assert.Contains("Nacional", screen);
        // 50 x 60 = 3,000.
        Assert.Contains("RD$3,000.00", screen);

        Assert.Contains("Ticket 1000001 pagado", await app.Do("tap Pagar RD$3,000.00"));

        // The same code again, after payment, must be refused and offer no pay button.
        await app.Do("type Ingrese o escanee el codigo = 1000001");
        screen = await app.Do("tap Consultar Ticket");
        Assert.Contains("ya fue pagado", screen);
        Assert.DoesNotContain("Pagar RD$", screen);
    }
}
