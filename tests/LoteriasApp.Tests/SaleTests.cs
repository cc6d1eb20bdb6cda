/*
 * Covers the sale page end to end. SellAsync sets up sales through the vendor service for other
 * test classes, and Taps replays a series of button taps. The main test points the settings row at
 * a file-backed printer and then works the page. It checks the refusal over the 07 limit, a play
 * added to two lotteries, printing and sharing, the delayed cleanup, and copying a printed ticket
 * by its code.
 */
using System.Text.RegularExpressions;
using LoteriasApp.Models;
using LoteriasApp.Models.Api;
using LoteriasApp.Services;
using LoteriasApp.Services.Api;
using Microsoft.Extensions.DependencyInjection;

namespace LoteriasApp.Tests;

[Collection("app")]
public class SaleTests(AppFixture app)
{
    // una venta hecha por el servicio de la app (para preparar otras pruebas); devuelve el codigo del ticket
    internal static async Task<string> SellAsync(AppFixture app, int lotteryId, string number, decimal amount)
    {
        // Sends a single item that carries the whole amount, so TotalAmount always equals that
        // item's PlayedAmount.
        var r = await app.Services.GetRequiredService<IVendorApiService>().SaveLotterySaleAsync(new LotterySales
        {
            TotalAmount = amount,
            LotterySaleItems = { new LotterySaleItem { LotteryLocalId = lotteryId, LotteryModeId = 1, PlayedNumbers = number, PlayedAmount = amount } }
        });
        // The service message becomes the failure text, so a refused setup sale reports why it was
        // refused.
        Assert.True(r!.status, r.msg);
        return r.ticketReturn!.Ticket;
    }

    /// <summary>
    /// Only the screen after the last tap is returned. With no arguments the result is an empty
    /// string.
    /// </summary>
    async Task<string> Taps(params string[] what)
    {
        var screen = "";
        foreach (var w in what) screen = await app.Do("tap " + w);
        return screen;
    }

    /// <summary>
    /// Gives an empty string when no saved-ticket message is on screen, which the NotEmpty asserts
    /// then catch.
    /// </summary>
    static string TicketCode(string screen) => Regex.Match(screen, @"Ticket guardado: (\d+)").Groups[1].Value;

    [Fact]
    public async Task A_seller_sells_on_two_lotteries_prints_shares_and_copies_a_ticket()
    {
        await app.LoginAsync();
        // A .printer file in the data folder with an address and a second line acts as the device.
        // The test later reads what was printed from Termica.out.
        var printers = Path.Combine(app.DataDir, "printers");
        Directory.CreateDirectory(printers);
        File.WriteAllLines(Path.Combine(printers, "Termica.printer"), ["00:11:22:33:44:55", "bonded"]);
        var db = DatabaseService.GetConnection();
        // Falls back to a new row when the table is empty, and InsertOrReplaceAsync writes it in
        // either case.
        var settings = await db.Table<Settings>().FirstOrDefaultAsync() ?? new Settings();
        settings.PrinterName = "Termica";
        settings.PrinterAddress = "00:11:22:33:44:55";
        await db.InsertOrReplaceAsync(settings);

        await app.Do("menu Inicio");
        await app.Do("menu Nueva Venta");
        // Saving with no plays must be refused before anything else is set up.
        Assert.Contains("No hay jugadas para guardar", await app.Do("tap Guardar y compartir"));

        // al azar da un numero de dos cifras con su modo; limpiar deja vacios numero y monto
        var screen = await Taps("Loterias", "NYPM", "KING", "Al azar", "Monto", "5");
        Assert.Matches(@"Numero\s+\d\d\s+» Monto\s+5\s+Quiniela", screen);
        Assert.Contains("» Numero   » Monto\n[1]", await app.Do("tap Limpiar"));

        // 07 tiene tope de 500 en todas las loterias
        await Taps("Numero", "0", "7", "Monto", "6", "0", "0");
        screen = await app.Do("tap Agregar");
        // An amount of 600 is over the 500 limit on 07, so the add is refused. The alert must be
        // answered before the page accepts more taps.
        Assert.Contains("solo tiene", screen);
        await app.Do("answer OK");

        // The two Borrar taps remove 0 and 7, leaving 23 with the amount of 600. The play is added
        // once for each of the two lotteries, which gives two matching rows.
        screen = await Taps("Numero", "Borrar", "Borrar", "2", "3", "Agregar");
        Assert.Contains("Jugada agregada (2 loterias)", screen);
        Assert.Equal(2, Regex.Matches(screen, @"23\s+Quiniela\s+600\.00").Count);

        screen = await app.Do("tap Guardar e imprimir");
        var impreso = TicketCode(screen);
        Assert.NotEmpty(impreso);
        Assert.Contains(impreso, File.ReadAllText(Path.Combine(printers, "Termica.out")));
        await app.Do("tap Listo");

        screen = await Taps("Loterias", "KING", "Numero", "5", "5", "Monto", "2", "0", "Agregar", "Guardar y compartir");
        var compartido = TicketCode(screen);
        Assert.NotEmpty(compartido);
        Assert.Contains(app.Screen.Shared, f => f.EndsWith(".pdf") && f.Contains(compartido) && File.Exists(f));
        // lo que se empieza mientras se ve el aviso no lo borra la limpieza de los ocho segundos
        await Taps("Numero", "7", "1");
        // Waits one second past the cleanup, then checks that 71 is still in the number field.
        await Task.Delay(TimeSpan.FromSeconds(9));
        Assert.Matches(@"\[Loterias\]   [A-Z]+[^\n]*\n\s*» Numero\s+71\s", await app.Do("show"));
        await app.Do("tap Listo");

        // The code of the printed ticket is used, so the copy must bring back both 23 rows.
        await app.Do("tap Copiar ticket");
        await app.Do($"type Codigo del ticket a copiar = {impreso}");
        screen = await app.Do("tap Copiar");
        Assert.Contains($"Se copiaron 2 jugadas del ticket {impreso}", screen);
        Assert.Equal(2, Regex.Matches(screen, @"23\s+Quiniela\s+600\.00").Count);
    }
}
